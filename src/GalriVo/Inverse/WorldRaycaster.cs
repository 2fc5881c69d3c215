/*
 * A GraphicRaycaster whose sortOrderPriority comes from a settable SortOrder field, so a canvas's
 * raycast priority can change at runtime; SetCanvasOrder finds a GameObject by name and sets that
 * field on its WorldRaycaster.
 */
using UnityEngine;

namespace GalriVo.Inverse
{
    public class WorldRaycaster : UnityEngine.UI.GraphicRaycaster
    {
        public int SortOrder;

        public override int sortOrderPriority
        {
            get
            {
                return SortOrder;
            }
        }

        /// <summary>
        /// Does nothing when the name is null or empty, no active GameObject has that name, or it
        /// has no WorldRaycaster.
        /// </summary>
        public static void SetCanvasOrder(string canvas, int order)
        {
            if (!string.IsNullOrEmpty(canvas))
            {
                GameObject go = GameObject.Find(canvas);

                if (go != null)
                {
                    WorldRaycaster worldRaycaster = go.GetComponent<WorldRaycaster>();
                    if (worldRaycaster != null)
                    {
                        worldRaycaster.SortOrder = order;
                    }
                }
            }
        }
    }

}

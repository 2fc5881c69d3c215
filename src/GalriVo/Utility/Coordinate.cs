using UnityEngine;

namespace GalriVo.Utility
{
    public static class Coordinate
    {
        /// <summary>
        /// The mouse position in the target's local space. UI canvases here draw in screen space,
        /// where a world position is a screen pixel position.
        /// </summary>
        public static Vector2 GetLocalPositionAtMousePosition(GameObject target)
        {
            return target.transform.InverseTransformPoint(Input.mousePosition);
        }
    }
}

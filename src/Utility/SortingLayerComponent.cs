/*
 * Assigns one sorting layer name to each active Renderer on this object and its children. It does
 * so at Start and again whenever LayerName is set.
 */
using UnityEngine;

namespace Utility
{
    /// <summary>
    /// Renderer 的 SortingLayer 設定工具
    /// </summary>
    public class SortingLayerComponent : MonoBehaviour
    {
        /// <summary>
        /// 要指定的 SortingLayer 名稱
        /// </summary>
        [SerializeField] private string m_LayerName = string.Empty;

        /// <summary>
        /// 指向及更新 SortingLayerName 欄位
        /// </summary>
        public string LayerName
        {
            get { return m_LayerName; }
            set
            {
                m_LayerName = value;
                // Setting the property reapplies the layer at once; assigning the field alone does
                // not.
                SetLayer();
            }
        }

        void Start()
        {
            SetLayer();
        }

        protected void SetLayer()
        {
            // A null or empty name leaves the renderers unchanged.
            if (!string.IsNullOrEmpty(LayerName))
            {
                // Renderers on inactive children are not included. Renderers added later are
                // updated only on the next set.
                Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < renderers.Length; ++i)
                {
                    renderers[i].sortingLayerName = LayerName;
                }
            }
        }
    }
}

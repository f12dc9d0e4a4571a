/*
 * Base component for item views; it holds the index the scroller last assigned and the
 * LayoutElement the scroller writes sizes into.
 */
using UnityEngine.UI;
using UnityEngine;

namespace WELRALIX.DynamicScroller
{
    public class DynamicScrollerCellView : MonoBehaviour
    {
        [HideInInspector]
        public int DataIndex;

        /// <summary>
        /// The runtime type name, so a pooled cell is reused only for a prefab of the same
        /// subclass.
        /// </summary>
        public string CellIdentifier
        {
            get { return GetType().ToString(); }
        }

        private LayoutElement _layoutElement;
        /// <summary>
        /// Finds a LayoutElement on first access, or adds one if there is none.
        /// </summary>
        public LayoutElement LayoutElement
        {
            get
            {
                if (_layoutElement == null)
                {
                    _layoutElement = gameObject.GetComponent<LayoutElement>();
                    if (_layoutElement == null)
                    {
                        _layoutElement = gameObject.AddComponent<LayoutElement>();
                    }
                }
                return _layoutElement;
            }
            set
            {
                _layoutElement = value;
            }
        }
    }
}

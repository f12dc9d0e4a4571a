/*
 * Builds one line of a DynamicScroller that shows several cells per line. Init reuses or adds a
 * layout group that matches the scroll direction, then asks the scroller's delegate for each cell
 * view and parents, orders and sizes it. The line's layout group lays the cells out from their
 * LayoutElement sizes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WELRALIX.DynamicScroller
{
    // One line of a DynamicScroller with CellPerLine > 1: holds the mini cells [beginIndex, beginIndex + count) side by side.
    public class DynamicScrollerLineView : MonoBehaviour
    {
        [HideInInspector]
        public int DataIndex;

        private LayoutElement _layoutElement;
        /// <summary>
        /// The line's own LayoutElement, created if absent, which a parent layout reads for the
        /// line's size.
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
        }

        public void Init(DynamicScroller scroller, int beginIndex, int count, Vector2 cellSize, Vector2 cellSpacing)
        {
            // lines of a vertical scroller are rows, lines of a horizontal scroller are columns
            bool isRow = scroller.ScrollerType == DynamicScrollerType.Vertical;
            HorizontalOrVerticalLayoutGroup layout = GetComponent<HorizontalOrVerticalLayoutGroup>();
            // An existing group of either kind is reused as it is.
            if (layout == null)
            {
                layout = isRow ? gameObject.AddComponent<HorizontalLayoutGroup>() : gameObject.AddComponent<VerticalLayoutGroup>();
            }
            // Spacing along the line: x for rows, y for columns.
            layout.spacing = isRow ? cellSpacing.x : cellSpacing.y;
            // The group sizes children from their LayoutElement values but does not stretch them.
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = layout.childForceExpandHeight = false;

            for (int i = 0; i < count; i++)
            {
                // Cells are requested by absolute data index, so beginIndex 6 with count 3
                // requests 6, 7 and 8.
                var cell = scroller.Delegate.GetCellView(scroller, beginIndex + i);
                cell.DataIndex = beginIndex + i;
                cell.name = "_Cell" + (beginIndex + i);
                cell.transform.SetParent(transform, false);
                // The sibling index gives the cell's place in the line, which the layout group
                // follows.
                cell.transform.SetSiblingIndex(i);
                cell.transform.localPosition = isRow ? new Vector3(i * (cellSize.x + cellSpacing.x), 0, 0) : new Vector3(0, -i * (cellSize.y + cellSpacing.y), 0);
                // Min and preferred are both fixed, so every cell keeps cellSize whatever its
                // content.
                cell.LayoutElement.minWidth = cell.LayoutElement.preferredWidth = cellSize.x;
                cell.LayoutElement.minHeight = cell.LayoutElement.preferredHeight = cellSize.y;
            }
        }
    }
}

/*
 * Supplies a DynamicScroller with its cell count, a size for each data index, and the cell view
 * for each index.
 */
namespace WELRALIX.DynamicScroller
{
    public interface IDynamicScrollerDelegate
    {
        int GetCellCount(DynamicScroller scroller);

        float GetCellSize(DynamicScroller scroller, int dataIndex);

        DynamicScrollerCellView GetCellView(DynamicScroller scroller, int dataIndex);
    }
}

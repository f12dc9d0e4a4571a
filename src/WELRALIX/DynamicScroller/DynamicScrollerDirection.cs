/*
 * Layout settings for a dynamic scroller: cell alignment, scroll axis and edge direction. All are
 * numbered from 1, so none of their members equals the default 0.
 */
namespace WELRALIX.DynamicScroller
{
    public enum DynamicScrollerCellAlignment
    {
        Normal=1,
        Center=2
    }

    public enum DynamicScrollerType
    {
        Horizontal=1,
        Vertical=2
    }

    public enum DynamicScrollerDirection
    {
        Left = 1,
        Right=2,
        Top=3,
        Bottom=4
    }
}

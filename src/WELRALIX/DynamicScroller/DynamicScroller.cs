/*
 * Implements a virtualized scroll list on a Unity ScrollRect, where only items near the visible
 * window get GameObjects. Two LayoutElement padders, one before and one after those items, stand
 * in for the off-screen space, so the layout group keeps the content at its full scroll length. A
 * delegate supplies the item count, item sizes and cell views. ReloadData measures the lengths;
 * scroll events and tweens only raise a dirty flag, and Update rebuilds the visible range on the
 * next frame. With several cells per line, items are grouped into line views, and the first item's
 * size is used as every line's size. Cells and lines are pooled by deactivating them and are found
 * again by DataIndex.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace WELRALIX.DynamicScroller
{
    /// <summary>
    /// Chooses the scrolling axis: Init enables only that axis on the ScrollRect and picks a
    /// horizontal or vertical layout group to match.
    /// </summary>
    public enum DynamicScrollerType
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Only Top and Right make CalScrollOffset return zero, and the jump methods then use
    /// easeInBack. Top is the value held before the first scroll event arrives.
    /// </summary>
    public enum DynamicScrollerDirection
    {
        Left = 1,
        Right = 2,
        Down = 4,
        Up = 3,
        Top = 0
    }

    /// <summary>
    /// Used only when CellPerLine is above one. Center replaces Spacing between mini cells with the
    /// spacing that spreads them over the whole cross axis; Normal keeps Spacing.
    /// </summary>
    public enum DynamicScrollerCellAlignment
    {
        Normal,
        Center
    }

    /// <summary>
    /// These attributes guarantee that the scroller, scrollerBG and scrollerMask getters find their
    /// components on this GameObject.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Mask))]
    public class DynamicScroller : MonoBehaviour
    {
        /// <summary>
        /// First index of the visible range. It is an item index when CellPerLine is one and a line
        /// index otherwise.
        /// </summary>
        [HideInInspector]
        public int BeginIndex = 0;
        /// <summary>
        /// Exclusive end of the visible range, in the same units as BeginIndex.
        /// </summary>
        [HideInInspector]
        public int EndIndex = 0;

        /// <summary>
        /// Dirty flag set by ReloadData, by scroll events that change the first index and by every
        /// tween step. Update does nothing until it is set and clears it after laying out.
        /// </summary>
        private bool reloadData = false;
        /// <summary>
        /// Number of lines, rounded up. For example, 10 items at 3 per line give 3 full lines plus
        /// 1 for the remainder, so 4. It is set only in multi-cell mode.
        /// </summary>
        private int totalLine = 0;
        /// <summary>
        /// Length of this object's own rect along the scroll axis, taken as an absolute value.
        /// </summary>
        private float viewPort;
        /// <summary>
        /// Full content length. The jump methods treat a value of zero or less as not yet loaded
        /// and call ReloadData first.
        /// </summary>
        private float totalSize;

        /// <summary>
        /// Size of each item inside a line; it is passed to every line view in GetLineView.
        /// </summary>
        private Vector2 miniCellSize;
        private Vector2 miniCellSpacing;

        /// <summary>
        /// Lines kept alive at once: the lines that fit in the viewport plus additionCell.
        /// </summary>
        private int miniCellCountInViewPort;

        /// <summary>
        /// Extra items or lines beyond the viewport that stay built, so the edges are already
        /// filled while scrolling.
        /// </summary>
        private int additionCell = 2;

        /// <summary>
        /// Length covered by the built cells or lines. The second padder takes whatever container
        /// length remains after this and the first padder.
        /// </summary>
        private float activeCellSize;

        private DynamicScrollerDirection scrollDir = DynamicScrollerDirection.Top;
        /// <summary>
        /// Shift added to the container position when choosing the first visible index.
        /// CalScrollOffset sets it from the last scroll direction.
        /// </summary>
        private float offsetScroll = 0;

        /// <summary>
        /// SquareMiniCell and the three fields below only shape mini cells in ReloadData when
        /// CellPerLine is above one.
        /// </summary>
        [HideInInspector]
        public bool SquareMiniCell = true;
        [HideInInspector]
        public bool IsUseCustomMiniCellSize;
        [HideInInspector]
        public DynamicScrollerCellAlignment MiniCellAligtment = DynamicScrollerCellAlignment.Center;
        [HideInInspector]
        public float CustomMiniCellSize;

        public DynamicScrollerType ScrollerType = DynamicScrollerType.Horizontal;

        /// <summary>
        /// Padding and Spacing are copied into the layout group only once, in Init. Spacing is also
        /// added after every item in all the length calculations.
        /// </summary>
        public RectOffset Padding;
        /// <summary>
        /// A value of one takes the per-item path in Update; any larger value goes through line
        /// views and UpdateMultiCell.
        /// </summary>
        public int CellPerLine = 3;
        public float Spacing;

        private IDynamicScrollerDelegate _delegate;
        /// <summary>
        /// When this is null, ReloadData, Update, scroll events and both jump methods return early,
        /// so it must be set before ReloadData can do anything.
        /// </summary>
        public IDynamicScrollerDelegate Delegate
        {
            get { return _delegate; }
            set { _delegate = value; }
        }

        private ScrollRect _scroller;
        private ScrollRect scroller
        {
            get
            {
                if (_scroller == null)
                {
                    _scroller = GetComponent<ScrollRect>();
                }
                return GetComponent<ScrollRect>();
            }
        }

        private Image _scrollerBG;
        /// <summary>
        /// On first access it sets the Image's alpha to zero.
        /// </summary>
        private Image scrollerBG
        {
            get
            {
                if (_scrollerBG == null)
                {
                    _scrollerBG = GetComponent<Image>();
                    var col = _scrollerBG.color;
                    col.a = 0;
                    _scrollerBG.color = col;
                }
                return _scrollerBG;
            }
        }

        private Mask _scrollerMask;
        /// <summary>
        /// Every access sets showMaskGraphic to false.
        /// </summary>
        private Mask scrollerMask
        {
            get
            {
                if (_scrollerMask == null)
                {
                    _scrollerMask = GetComponent<Mask>();
                }
                _scrollerMask.showMaskGraphic = false;
                return _scrollerMask;
            }
        }

        private RectTransform _container;
        /// <summary>
        /// Reuses a child named "_Container" if there is one, otherwise creates it. A newly created
        /// GameObject has a plain Transform, so the cast yields null and AddComponent swaps in a
        /// RectTransform.
        /// </summary>
        private RectTransform container
        {
            get
            {
                if (_container == null)
                {
                    var containerTransform = scroller.transform.Find("_Container");
                    if (containerTransform == null)
                    {
                        containerTransform = new GameObject("_Container").transform;
                    }
                    containerTransform.SetParent(scroller.transform, false);
                    _container = containerTransform as RectTransform;
                    if (_container == null)
                    {
                        _container = containerTransform.gameObject.AddComponent<RectTransform>();
                    }
                }
                return _container;
            }
        }

        private List<DynamicScrollerCellView> _tempCells;
        /// <summary>
        /// Every cell view that GetCellView has ever instantiated, active or not; it serves as the
        /// pool.
        /// </summary>
        private List<DynamicScrollerCellView> TempCells
        {
            get
            {
                if (_tempCells == null)
                {
                    _tempCells = new List<DynamicScrollerCellView>();
                }
                return _tempCells;
            }
            set 
            {
                _tempCells = value;
            }
        }

        private List<DynamicScrollerLineView> _tempLines;
        /// <summary>
        /// Every line view that GetLineView has created, active or not.
        /// </summary>
        private List<DynamicScrollerLineView> TempLines
        {
            get
            {
                if (_tempLines == null)
                {
                    _tempLines = new List<DynamicScrollerLineView>();
                }
                return _tempLines;
            }
            set
            {
                _tempLines = value;
            }
        }

        private List<DynamicScrollerCellView> _activeCells;
        /// <summary>
        /// Rebuilt from the active members of TempCells on every get, so the same list object is
        /// cleared and refilled each time it is read. Any value passed to the setter is replaced on
        /// the next read.
        /// </summary>
        public List<DynamicScrollerCellView> ActiveCells
        {
            get
            {
                if(_activeCells == null)
                {
                    _activeCells = new List<DynamicScrollerCellView>();
                }
                _activeCells.Clear();
                _activeCells.AddRange(TempCells.FindAll(x => x.gameObject.activeSelf));
                return _activeCells;
            }
            set {
                _activeCells = value;
            }
        }

        private List<DynamicScrollerCellView> _reuseCells;
        /// <summary>
        /// Cells that Update kept because their DataIndex is still in range. GetCellView looks here
        /// first, so an index that stays visible keeps its view.
        /// </summary>
        public List<DynamicScrollerCellView> ReuseCells
        {
            get
            {
                if(_reuseCells == null)
                {
                    _reuseCells = new List<DynamicScrollerCellView>();
                }
                return _reuseCells;
            }
            set
            {
                _reuseCells = value;
            }
        }

        private List<DynamicScrollerLineView> _reuseLines;
        /// <summary>
        /// Lines that UpdateMultiCell kept in range; GetLineView takes from here first.
        /// </summary>
        public List<DynamicScrollerLineView> ReuseLines
        {
            get
            {
                if (_reuseLines == null)
                {
                    _reuseLines = new List<DynamicScrollerLineView>();
                }
                return _reuseLines;
            }
            set
            {
                _reuseLines = value;
            }
        }

        /// <summary>
        /// Empty layout children placed before and after the built items; their preferred length
        /// fills in for the items that are not built.
        /// </summary>
        private LayoutElement firstPadder;
        private LayoutElement secondPadder;

        /// <summary>
        /// Scroll distance from the start, as a positive number. Horizontal content moves toward
        /// negative x, so that value is negated; vertical content moves toward positive y.
        /// </summary>
        public float ContainerPos
        {
            get
            {
                return ScrollerType == DynamicScrollerType.Horizontal ? -container.anchoredPosition.x : container.anchoredPosition.y;
            }
        }

        void Awake()
        {
            Init();
        }

        /// <summary>
        /// ScrollerType, Padding and Spacing are read here, at Awake, so changing them later does
        /// not reconfigure the layout group.
        /// </summary>
        void Init()
        {
            scroller.horizontal = ScrollerType == DynamicScrollerType.Horizontal;
            scroller.vertical = ScrollerType == DynamicScrollerType.Vertical;

            if (ScrollerType == DynamicScrollerType.Horizontal)
            {
                var horizontalLayoutGroup = container.gameObject.AddComponent<HorizontalLayoutGroup>();
                horizontalLayoutGroup.spacing = Spacing;
                horizontalLayoutGroup.padding = Padding;
                horizontalLayoutGroup.childForceExpandHeight = true;
                horizontalLayoutGroup.childForceExpandWidth = false;
                horizontalLayoutGroup.childControlHeight = true;
                horizontalLayoutGroup.childControlWidth = true;

                // Anchors the container to the left edge at full height with its pivot at the
                // bottom-left, so a growing width extends to the right.
                container.anchorMin = new Vector2(0, 0);
                container.anchorMax = new Vector2(0, 1);
                container.offsetMin = new Vector2(container.offsetMin.x, 0);
                container.offsetMax = new Vector2(container.offsetMax.x, 0);
                container.pivot = Vector2.zero;
            }
            else
            {
                var verticalLayoutGroup = container.gameObject.AddComponent<VerticalLayoutGroup>();
                verticalLayoutGroup.childForceExpandHeight = false;
                verticalLayoutGroup.childForceExpandWidth = true;
                verticalLayoutGroup.childControlHeight = true;
                verticalLayoutGroup.childControlWidth = true;
                verticalLayoutGroup.spacing = Spacing;
                verticalLayoutGroup.padding = Padding;

                // Anchors the container to the top at full width with its pivot at the top-right,
                // so a growing height extends downward.
                container.anchorMin = new Vector2(0, 1);
                container.anchorMax = new Vector2(1, 1);
                container.offsetMin = new Vector2(0, container.offsetMin.y);
                container.offsetMax = new Vector2(0, container.offsetMax.y);
                container.pivot = Vector2.one;
            }

            // _scroller is already filled because the scroller getter ran at the top of Init.
            // Removing listeners first keeps OnScrollerValueChange registered only once.
            _scroller.onValueChanged.RemoveAllListeners();
            _scroller.onValueChanged.AddListener(OnScrollerValueChange);
            _scroller.content = container;

            // The padders are created once and put at the two ends of the container's children.
            if (firstPadder == null)
            {
                var padder = new GameObject("FirstPadder");
                padder.transform.SetParent(container, false);
                firstPadder = padder.AddComponent<LayoutElement>();
                firstPadder.transform.SetAsFirstSibling();
            }

            if (secondPadder == null)
            {
                var padder = new GameObject("SecondPadder");
                padder.transform.SetParent(container, false);
                secondPadder = padder.AddComponent<LayoutElement>();
                secondPadder.transform.SetAsLastSibling();
            }

        }

        /// <summary>
        /// Looks for a view in three steps: first a kept cell with the same DataIndex, so the
        /// visible item keeps its view; then an inactive pooled cell whose CellIdentifier matches
        /// the prefab; otherwise it instantiates the prefab under the container and adds it to the
        /// pool.
        /// </summary>
        public DynamicScrollerCellView GetCellView(DynamicScrollerCellView prefab, int dataIndex)
        {
            DynamicScrollerCellView cellView = ReuseCells.Find(x => x.DataIndex == dataIndex);

            if (cellView == null)
            {
                cellView = TempCells.Find(x => !x.gameObject.activeSelf && x.CellIdentifier == prefab.CellIdentifier);
            }
            else
            {
                ReuseCells.Remove(cellView);
            }

            if (cellView == null)
            {
                cellView = Instantiate(prefab);
                cellView.transform.SetParent(container, false);
                TempCells.Add(cellView);
            }

            cellView.DataIndex = dataIndex;
            cellView.gameObject.SetActive(true);
            return cellView;
        }

        private DynamicScrollerLineView GetLineView(int lineIndex)
        {
            DynamicScrollerLineView lineView = ReuseLines.Find(x => x.DataIndex == lineIndex);
            if (lineView == null)
            {
                lineView = TempLines.Find(x => !x.gameObject.activeSelf);
            }
            else
            {
                ReuseLines.Remove(lineView);
            }

            if (lineView == null)
            {
                var line = new GameObject("_Line" + TempLines.Count);
                line.transform.SetParent(container, false);
                lineView = line.AddComponent<DynamicScrollerLineView>();
                TempLines.Add(lineView);
            }

            var beginIndex = lineIndex * CellPerLine;
            var endIndex = beginIndex + CellPerLine;
            endIndex = endIndex > Delegate.GetCellCount(this) ? Delegate.GetCellCount(this) : endIndex;

            lineView.Init(this, beginIndex, endIndex - beginIndex, miniCellSize, miniCellSpacing);
            lineView.gameObject.SetActive(true);

            lineView.DataIndex = lineIndex;

            return lineView;
        }

        /// <summary>
        /// Runs on every ScrollRect change. It records the direction from the sign of the velocity,
        /// finds the first item or line whose accumulated end passes ContainerPos, and raises
        /// reloadData only when that index differs from BeginIndex.
        /// </summary>
        private void OnScrollerValueChange(Vector2 vec)
        {
            if (this.Delegate == null) return;

            if (ScrollerType == DynamicScrollerType.Horizontal)
            {
                scrollDir = scroller.velocity.x > 0 ? DynamicScrollerDirection.Right : DynamicScrollerDirection.Left;
            }
            else
            {
                scrollDir = scroller.velocity.y > 0 ? DynamicScrollerDirection.Up : DynamicScrollerDirection.Down;
            }

            var cellCount = (float)Delegate.GetCellCount(this);
            if (CellPerLine > 1)
            {
                var lineCount = cellCount / CellPerLine;
                if (cellCount % CellPerLine > 0)
                {
                    lineCount++;
                }
                cellCount = lineCount;
            }

            var containerPos = ContainerPos;

            var index = 0;
            var totalPos = 0f;
            for (int i = 0; i < cellCount; ++i)
            {
                // In multi-cell mode, i is a line index here, and it is passed to GetCellSize as
                // such.
                var cellSize = Delegate.GetCellSize(this, i);
                totalPos += cellSize + Spacing;
                if (totalPos > containerPos)
                {
                    index = i;
                    break;
                }
            }

            // The offset is recomputed on every event so that the next Update uses the newly
            // recorded direction.
            CalScrollOffset();

            if (index != BeginIndex)
            {
                reloadData = true;
            }
        }

        /// <summary>
        /// Measures only. It sets the content length, the viewport, the mini cell geometry and the
        /// active line count, then raises reloadData; Update creates the cells on the next frame.
        /// </summary>
        public void ReloadData(bool isResetPosition = true)
        {
            if (this.Delegate == null) return;

            if (isResetPosition)
            {
                container.anchoredPosition = Vector2.zero;
            }

            var rect = GetComponent<RectTransform>();

            var cellCount = Delegate.GetCellCount(this);
            // In multi-cell mode, the first item's size becomes the uniform size of every line.
            var cellSize = Delegate.GetCellSize(this, 0);
            if (CellPerLine == 1)
            {
                this.totalSize = 0;
                for (int i = 0; i < cellCount; ++i)
                {
                    cellSize = Delegate.GetCellSize(this, i);
                    totalSize += cellSize + Spacing;
                }
            }
            else
            {
                totalLine = cellCount / CellPerLine;
                
                if (cellCount % CellPerLine > 0)
                {
                    totalLine++;
                }

                // For example, 4 lines of size 100 with Spacing 10 give 440.
                totalSize = totalLine * (cellSize + Spacing);

                var miniCellBaseSize = CustomMiniCellSize;
                if (ScrollerType == DynamicScrollerType.Horizontal)
                {
                    if (!IsUseCustomMiniCellSize)
                    {
                        // The cast happens before the division, so the division is integer
                        // division. For example, height 330, Spacing 10 and 3 per line give (330 -
                        // 40) / 3 = 96.
                        miniCellBaseSize = (int)(rect.rect.height - Spacing * (CellPerLine + 1)) / CellPerLine;
                    }

                    if (SquareMiniCell)
                    {
                        // A square mini cell is capped at the line's own size so that it fits
                        // along the scroll axis.
                        miniCellBaseSize = miniCellBaseSize < cellSize ? miniCellBaseSize : cellSize;
                        miniCellSize = new Vector2(miniCellBaseSize, miniCellBaseSize);
                    }
                    else
                    {
                        miniCellSize = new Vector2(cellSize, miniCellBaseSize);
                    }

                    miniCellSpacing.x = 0;
                    miniCellSpacing.y = Spacing;

                    if (MiniCellAligtment == DynamicScrollerCellAlignment.Center)
                    {
                        // Spreads the unused cross-axis length over the gaps. Continuing the
                        // example: (330 - 3 * 96) / 2 = 21.
                        miniCellSpacing.y = (rect.rect.height - (CellPerLine * miniCellBaseSize)) / (CellPerLine - 1);
                    }
                }
                else
                {
                    if (!IsUseCustomMiniCellSize)
                    {
                        miniCellBaseSize = (int)(rect.rect.width - Spacing * (CellPerLine + 1)) / CellPerLine;
                    }

                    if (SquareMiniCell)
                    {
                        miniCellBaseSize = miniCellBaseSize < cellSize ? miniCellBaseSize : cellSize;
                        miniCellSize = new Vector2(miniCellBaseSize, miniCellBaseSize);
                    }
                    else
                    {
                        miniCellSize = new Vector2(miniCellBaseSize, cellSize);
                    }

                    miniCellSpacing.x = Spacing;

                    if (MiniCellAligtment == DynamicScrollerCellAlignment.Center)
                    {
                        miniCellSpacing.x = (rect.rect.width - (CellPerLine * miniCellBaseSize)) / (CellPerLine - 1);
                    }

                    miniCellSpacing.y = 0;
                }
            }

            // Sizes the container to the full content length along the scroll axis and keeps its
            // other dimension.
            if (ScrollerType == DynamicScrollerType.Vertical)
            {
                container.sizeDelta = new Vector2(container.sizeDelta.x, totalSize);
                viewPort = Mathf.Abs(rect.rect.height);
            }
            else
            {
                container.sizeDelta = new Vector2(totalSize, container.sizeDelta.y);
                viewPort = Mathf.Abs(rect.rect.width);
            }

            if (CellPerLine > 1)
            {
                // For example, viewPort 500, line size 100 and Spacing 10 give ceil(4.55) = 5,
                // plus 2, so 7 lines, and activeCellSize is 7 * 110 = 770.
                this.miniCellCountInViewPort = Mathf.CeilToInt(viewPort / (cellSize + Spacing)) + additionCell;

                activeCellSize = miniCellCountInViewPort * (cellSize + Spacing);
            }

            CalScrollOffset();

            reloadData = true;
        }


        /// <summary>
        /// Per-item path. Sizes are summed until the total passes the shifted container position,
        /// which gives BeginIndex. The running total then restarts and grows until it passes
        /// viewPort; EndIndex is that index plus additionCell.
        /// </summary>
        void Update()
        {
            if (!reloadData || Delegate == null)
            {
                return;
            }

            if (CellPerLine > 1)
            {
                UpdateMultiCell();
                return;
            }

            var cellCount = Delegate.GetCellCount(this);
            var containerPos = ContainerPos;

            var totalPos = 0f;
            // If no item passes the position, this value stays as the first padder's length.
            var firstPadderSize = containerPos;
            BeginIndex = -1;
            activeCellSize = 0;
            EndIndex = cellCount;
            for (int i = 0; i < cellCount; ++i)
            {
                var cellSize = Delegate.GetCellSize(this, i);
                totalPos += cellSize + Spacing;

                if (BeginIndex < 0 && totalPos > containerPos + offsetScroll)
                {
                    BeginIndex = i;
                    // Length of all items before BeginIndex. The total restarts so that the rest
                    // of the loop measures from the first visible item.
                    firstPadderSize = totalPos - (cellSize + Spacing);
                    totalPos = 0;

                    activeCellSize += (cellSize + Spacing);
                }
                else if (BeginIndex >= 0 && totalPos > viewPort)
                {
                    EndIndex = i + additionCell;
                    activeCellSize += (cellSize + Spacing);

                    // The extra additionCell items are measured with the sizes of items 0 to
                    // additionCell - 1.
                    for (int j = 0; j < additionCell; j++)
                    {
                        if (j < cellCount)
                        {
                            activeCellSize += Delegate.GetCellSize(this, j) + Spacing;
                        }
                    }
                    break;
                }
                else if (BeginIndex >= 0)
                {
                    activeCellSize += (cellSize + Spacing);
                }
            }

            // If nothing passed the position, the range starts at 0. EndIndex never goes past the
            // item count.
            BeginIndex = BeginIndex < 0 ? 0 : BeginIndex;
            EndIndex = EndIndex >= cellCount ? cellCount : EndIndex;

            // Counts down once for each cell hidden below.
            var containDataIndexCount = EndIndex - BeginIndex;

            var activeCells = ActiveCells; // find all active cell, it will not includes cells with gameObject.SetActive(false)
            ReuseCells.Clear();
            foreach (var cell in activeCells) // clear all invalid cell
            {
                if (cell.DataIndex >= BeginIndex && cell.DataIndex < EndIndex)
                {
                    ReuseCells.Add(cell);
                }
                else
                {
                    cell.gameObject.SetActive(false);
                    containDataIndexCount--;
                    // Once as many cells have been hidden as the range holds, each further hidden
                    // cell is destroyed and its name is cleared.
                    if (containDataIndexCount <= 0)
                    {
                        DestroyObject(cell.gameObject);
                        cell.name = string.Empty;
                    }
                }
            }
            // Destroy takes effect later in the frame, so the null test alone would miss those
            // cells; the emptied name marks them so they drop out of both lists now.
            activeCells.RemoveAll(x => x == null || string.IsNullOrEmpty(x.name));
            TempCells.RemoveAll(x => x == null || string.IsNullOrEmpty(x.name));

            // The cell's length along the scroll axis comes from its LayoutElement; the layout
            // group's force-expand settings fill the cross axis. Moving each cell to last in index
            // order keeps the children sorted.
            for (int i = BeginIndex; i < EndIndex; ++i) // add active cells range [beginIndex, endIndex)
            {
                var cell = Delegate.GetCellView(this, i);
                cell.DataIndex = i;
                if (ScrollerType == DynamicScrollerType.Horizontal)
                {
                    cell.LayoutElement.minHeight = 0;
                    cell.LayoutElement.minWidth = Delegate.GetCellSize(this, i);
                    cell.LayoutElement.preferredWidth = cell.LayoutElement.minWidth;
                    cell.LayoutElement.preferredHeight = 0;
                }
                else
                {
                    cell.LayoutElement.minWidth = 0;
                    cell.LayoutElement.minHeight = Delegate.GetCellSize(this, i);
                    cell.LayoutElement.preferredHeight = cell.LayoutElement.minHeight;
                    cell.LayoutElement.preferredWidth = 0;
                }
                cell.transform.SetAsLastSibling();
                cell.name = "_Cell" + i;
            }

            // The second padder fills the rest of the content. For example, container 1100, active
            // 550 and first padder 300 give 250.
            if (ScrollerType == DynamicScrollerType.Vertical)
            {
                firstPadder.preferredWidth = 0;
                firstPadder.preferredHeight = firstPadderSize;

                secondPadder.preferredWidth = 0;
                secondPadder.preferredHeight = container.rect.size.y - activeCellSize - firstPadderSize;
            }
            else
            {
                firstPadder.preferredWidth = firstPadderSize;
                firstPadder.preferredHeight = 0;

                secondPadder.preferredWidth = container.rect.size.x - activeCellSize - firstPadderSize;
                secondPadder.preferredHeight = 0;
            }

            // The padders go back to the two ends after the cells were appended behind them.
            firstPadder.transform.SetAsFirstSibling();
            secondPadder.transform.SetAsLastSibling();

            reloadData = false;
        }
        /// <summary>
        /// Multi-cell path. Lines all share one pitch, so BeginIndex is a direct division. For
        /// example, position 350 with a pitch of 110 gives 3, and with 7 active lines EndIndex
        /// becomes 10, clamped to totalLine.
        /// </summary>
        private void UpdateMultiCell()
        {

            var cellCount = Delegate.GetCellCount(this);
            var cellSize = Delegate.GetCellSize(this, 0);
            var containerPos = ContainerPos + offsetScroll;

            BeginIndex = (int)(containerPos / (cellSize + Spacing));
            BeginIndex = BeginIndex < 0 ? 0 : BeginIndex;

            EndIndex = BeginIndex + miniCellCountInViewPort;
            EndIndex = EndIndex >= totalLine ? totalLine : EndIndex;

            var activeCells = ActiveCells;
            ReuseCells.Clear();

            // Converts the line range to an item range, which decides which individual cells stay
            // active.
            var minCellIndex = BeginIndex * CellPerLine;
            var maxCellIndex = EndIndex * CellPerLine;
            maxCellIndex = maxCellIndex < cellCount ? maxCellIndex : cellCount - 1;
            minCellIndex = minCellIndex > cellCount ? cellCount : minCellIndex;

            foreach (var cell in activeCells) // clear all invalid cell
            {
                if (cell.DataIndex >= minCellIndex && cell.DataIndex < maxCellIndex)
                {
                    ReuseCells.Add(cell);
                }
                else
                {
                    cell.gameObject.SetActive(false);
                }
            }

            ReuseLines.Clear();
            // A line is kept only if its index is in range and it is still active; every other
            // line is deactivated so GetLineView can reuse it.
            foreach (var line in TempLines) // clear all invalid lines
            {
                if (line.DataIndex >= BeginIndex && line.DataIndex < EndIndex && line.gameObject.activeSelf)
                {
                    ReuseLines.Add(line);
                }
                else
                {
                    line.gameObject.SetActive(false);
                }
            }

            for (int i = BeginIndex; i < EndIndex; i++)
            {
                var line = GetLineView(i);
                line.DataIndex = i;
                if (ScrollerType == DynamicScrollerType.Horizontal)
                {
                    line.LayoutElement.minHeight = 0;
                    line.LayoutElement.minWidth = Delegate.GetCellSize(this, i);
                    line.LayoutElement.preferredWidth = line.LayoutElement.minWidth;
                    line.LayoutElement.preferredHeight = 0;
                }
                else
                {
                    line.LayoutElement.minWidth = 0;
                    line.LayoutElement.minHeight = Delegate.GetCellSize(this, i);
                    line.LayoutElement.preferredHeight = line.LayoutElement.minHeight;
                    line.LayoutElement.preferredWidth = 0;
                }
                line.transform.SetAsLastSibling();
                line.name = "_Line" + i;
            }

            // Exact length of the lines before BeginIndex, because every line has the same pitch.
            var firstPadderSize = BeginIndex * (cellSize + Spacing);
            if (ScrollerType == DynamicScrollerType.Vertical)
            {
                firstPadder.preferredWidth = 0;
                firstPadder.preferredHeight = firstPadderSize;

                secondPadder.preferredWidth = 0;
                secondPadder.preferredHeight = container.rect.size.y - activeCellSize - firstPadderSize;
            }
            else
            {
                firstPadder.preferredWidth = firstPadderSize;
                firstPadder.preferredHeight = 0;

                secondPadder.preferredWidth = container.rect.size.x - activeCellSize - firstPadderSize;
                secondPadder.preferredHeight = 0;
            }
            firstPadder.transform.SetAsFirstSibling();
            secondPadder.transform.SetAsLastSibling();

            reloadData = false;
        }

        /// <summary>
        /// Scrolls so the item's leading edge lands offsetFromBegin of the viewport into view. If
        /// the target is more than three viewports away, the container first jumps to within three
        /// viewports, and only that last stretch is tweened.
        /// </summary>
        public void JumpToDataIndex(int dataIndex, float offsetFromBegin = 0.5f, Action onCompleteAction = null, float jumpDuration = 0.5f)
        {
            if (this.Delegate == null)
            {
                return;
            }

            if (totalSize <= 0)
            {
                ReloadData(true);
            }

            var cellCount = Delegate.GetCellCount(this);
            if (dataIndex > cellCount || dataIndex < 0)
            {
                return;
            }

            var cellSize = Delegate.GetCellSize(this, dataIndex);
            var diffSize = 0f;
            if (CellPerLine == 1)
            {
                for (int i = 0; i < dataIndex; ++i)
                {
                    diffSize += Delegate.GetCellSize(this, i) + Spacing;
                }
            }
            else
            {
                var lineIndex = dataIndex / CellPerLine;
                diffSize = lineIndex * (cellSize + Spacing);
            }

            // For example, viewPort 600 at 0.5 gives 300. A target of 1000 becomes 700, while a
            // target of 200 stays at 200 because it is not greater than the offset.
            var offset = offsetFromBegin * viewPort;
            if (diffSize > offset)
            {
                diffSize -= offset;
            }

            var containerAnchorPos = ScrollerType == DynamicScrollerType.Horizontal ? container.anchoredPosition.x : container.anchoredPosition.y;
            if (ScrollerType == DynamicScrollerType.Horizontal)
            {
                // Horizontal content moves toward negative x, so the target is mirrored.
                diffSize *= -1;
            }

            // Top or Right give easeInBack; Left or Down give easeOutBack.
            LeanTweenType type = scrollDir == DynamicScrollerDirection.Top || scrollDir == DynamicScrollerDirection.Right ? LeanTweenType.easeInBack : LeanTweenType.easeOutBack;

            // For example, viewPort 500 gives 1500. From 0 with a target of 4000, the container
            // jumps to 2500 and tweens the remaining 1500.
            var subValue = 3 * viewPort;
            if (diffSize > containerAnchorPos && diffSize - containerAnchorPos > subValue)
            {
                containerAnchorPos = diffSize - subValue;
            }
            else if (diffSize < containerAnchorPos && containerAnchorPos - diffSize > subValue)
            {
                containerAnchorPos = diffSize + subValue;
            }

            SetContainerAnchorPos(containerAnchorPos);
            CalScrollOffset();
            // When the position already equals the target, the callback fires at once and no tween
            // starts.
            if (containerAnchorPos == diffSize)
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction();
                }
                return;
            }

            if (jumpDuration == 0)
            {
                SetContainerAnchorPos(diffSize);
                if (onCompleteAction != null)
                {
                    onCompleteAction();
                }
                return;
            }

            // Each tween step moves the container and raises reloadData, so Update rebuilds the
            // visible range while the tween runs.
            LeanTween.value(containerAnchorPos, diffSize, jumpDuration).setEase(type).setDestroyOnComplete(true).setOnComplete(onCompleteAction).setOnUpdate((float value) =>
            {
                SetContainerAnchorPos(value);
                reloadData = true;
            });
        }

        private void SetContainerLocalPos(float value)
        {
            var pos = container.localPosition;
            if (ScrollerType == DynamicScrollerType.Horizontal)
            {
                pos.x = value;
            }
            else
            {
                pos.y = value;
            }
            container.localPosition = pos;
        }

        /// <summary>
        /// Changes only the scroll-axis component of anchoredPosition and keeps the other.
        /// </summary>
        private void SetContainerAnchorPos(float value)
        {
            var pos = container.anchoredPosition;
            if (ScrollerType == DynamicScrollerType.Horizontal)
            {
                pos.x = value;
            }
            else
            {
                pos.y = value;
            }
            container.anchoredPosition = pos;
        }

        /// <summary>
        /// Searches only active cells, so it returns null for an item that is not currently built.
        /// </summary>
        public DynamicScrollerCellView GetCellView(int dataIndex)
        {
            return ActiveCells.Find(x => x.DataIndex == dataIndex);
        }

        /// <summary>
        /// Tweens straight to the item's leading edge with the caller's ease. It adds no viewport
        /// offset and does no far-jump shortcut.
        /// </summary>
        public void JumpToDataIndexEased(int dataIndex, float jumpDuration, LeanTweenType type, System.Action onCompleteAction = null)
        {
            if (this.Delegate == null)
            {
                return;
            }

            if (totalSize <= 0)
            {
                ReloadData(true);
            }

            // When the content is shorter than the viewport there is nothing to scroll, so only
            // the callback runs. An index out of range, checked below, returns without calling it.
            if ((ScrollerType == DynamicScrollerType.Horizontal ? _container.rect.size.x : _container.rect.size.y) < viewPort) 
            {
                if (onCompleteAction != null)
                {
                    onCompleteAction();
                }
                return;
            }

            var cellCount = Delegate.GetCellCount(this);
            if (dataIndex > cellCount || dataIndex < 0)
            {
                return;
            }

            var cellSize = Delegate.GetCellSize(this, dataIndex);
            var diffSize = 0f;
            if (CellPerLine == 1)
            {
                for (int i = 0; i < dataIndex; ++i)
                {
                    diffSize += Delegate.GetCellSize(this, i) + Spacing;
                }
            }
            else
            {
                var lineIndex = dataIndex / CellPerLine;
                diffSize = lineIndex * (cellSize + Spacing);
            }

            if (ScrollerType == DynamicScrollerType.Horizontal)
            {
                diffSize *= -1;
            }

            var containerAnchorPos = ScrollerType == DynamicScrollerType.Horizontal ? container.anchoredPosition.x : container.anchoredPosition.y;

            LeanTween.value(containerAnchorPos, diffSize, jumpDuration).setEase(type).setOnComplete(onCompleteAction).setOnUpdate((float value) =>
            {
                SetContainerAnchorPos(value);
                reloadData = true;
            });
        }

        /// <summary>
        /// When the last direction is not Top or Right, the lookup position shifts back. In
        /// multi-cell mode the shift is half of the active length beyond the viewport, for example
        /// -(770 - 500) / 2 = -135. In per-item mode it is half the first item's size.
        /// </summary>
        private void CalScrollOffset()
        {
            if (CellPerLine > 1)
            {
                offsetScroll = scrollDir == DynamicScrollerDirection.Top || scrollDir == DynamicScrollerDirection.Right ? 0 : -(activeCellSize - viewPort) / 2;
            }
            else
            {
                offsetScroll = scrollDir == DynamicScrollerDirection.Top || scrollDir == DynamicScrollerDirection.Right ? 0 : -Delegate.GetCellSize(this, 0) / 2;
            }
        }

        /// <summary>
        /// Turns the ScrollRect component on or off; the container position and the built cells
        /// stay as they are.
        /// </summary>
        public void EnableScrollRect(bool enable)
        {
            scroller.enabled = enable;
        }
    }
}

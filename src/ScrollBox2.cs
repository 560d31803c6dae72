/*
 * Shows a virtualized, pooled list of data objects inside a Unity ScrollRect and creates views
 * only for entries whose layout rectangle overlaps the viewport. Each data object is wrapped in a
 * DataSourceInternal that holds its computed position. CalculatePositionsAndContentSize assigns
 * those positions from the layout type and filter, and it resizes the content box.
 * UpdateAndClearIndices then rebuilds the visible index set and releases views that left it, and
 * UpdateVisiblePositions or DoScroll bind pooled views to newly visible entries. Scrolling reaches
 * OnScroll, which turns the normalized scroll position into a content offset before visibility is
 * refreshed. While an animated sort runs, m_Sorting makes most mutators and scroll handling return
 * early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Callers add data objects derived from ScrollBox2DataSource together with a prefab. That prefab
/// must carry a component of the type returned by ListItemType(), and that type must declare a
/// public Setup method taking the data's exact runtime type, because the method is found by
/// reflection.
/// </summary>
public class ScrollBox2 : MonoBehaviour
{
    /// <summary>
    /// Receives the data of the visible entry whose top-left position lies nearest the viewport
    /// centre; it is raised at the end of each DoScroll.
    /// </summary>
    public delegate void OnScrollDelegate(ScrollBox2DataSource centerItemData);

    /// <summary>
    /// Vertical and Horizontal place items in a single column or row, while Grid wraps to a new row
    /// after every m_Columns items.
    /// </summary>
    public enum LayoutType
    {
        Vertical,
        Horizontal,
        Grid
    }

    /// <summary>
    /// Only Grid layouts read this; Vertical and Horizontal layouts force their own axis, as the
    /// scrollDirection property and EnableScrolling show.
    /// </summary>
    public enum Direction
    {
        Vertical,
        Horizontal,
        Both
    }

    /// <summary>
    /// To assist with creation of ScrollBoxes, these are the accessible member variables
    /// </summary>
    [SerializeField] private LayoutType m_LayoutType = LayoutType.Vertical;
    [SerializeField] private Direction m_ScrollDirection = Direction.Vertical;
    /// <summary>
    /// Inset between the content box edges and the outer items; when the list is empty, its
    /// horizontal and vertical sums are the whole content box size. FormerlySerializedAs keeps
    /// values saved under the older field names.
    /// </summary>
    [SerializeField, FormerlySerializedAs("contentInsets"), FormerlySerializedAs("m_ContentInsets")] private RectOffset m_Padding = new RectOffset();
    /// <summary>
    /// Fixed cell size given to every item. Each new view is resized to it and all layout math uses
    /// it, so prefabs of any native size still occupy exactly this cell.
    /// </summary>
    [SerializeField] private Vector2 m_ContentSize = Vector2.one * 100;
    /// <summary>
    /// Gap between neighbouring cells; it is added only between items, never after the last one.
    /// </summary>
    [SerializeField, FormerlySerializedAs("m_Spacing2")] private Vector2 m_Spacing = Vector2.zero;
    /// <summary>
    /// Items per row in Grid layout; it is used as a divisor and modulus, so it must be at least
    /// one.
    /// </summary>
    [SerializeField] private int m_Columns = 2;
    /// <summary>
    /// Length of the animated sort in seconds. At zero or below, the step rate becomes 1000 per
    /// second, so the sort finishes after one frame at normal frame rates.
    /// </summary>
    [SerializeField] private float m_AnimatedSortTime = 0.35f;
    /// <summary>
    /// Maps the linear sort progress to the interpolation factor between old and new positions.
    /// </summary>
    [SerializeField] private AnimationCurve m_AnimatedSortCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [SerializeField, FormerlySerializedAs("useMask")] private bool m_UseMask = false;

    /// <summary>
    /// Every entry in display order, including entries the filter hides; every index used in this
    /// class refers to this list.
    /// </summary>
    private List<DataSourceInternal> m_Data = new List<DataSourceInternal>();
    /// <summary>
    /// Indices into m_Data whose cell overlapped the viewport at the last check; these entries are
    /// the ones that own a pooled view.
    /// </summary>
    private HashSet<int> m_VisibleIndices = new HashSet<int>();
    /// <summary>
    /// Pools of views keyed by the data's runtime type, not by the list item type; a pooled view is
    /// free when its dataSource is null.
    /// </summary>
    private Dictionary<Type, List<ListItemInternal>> m_ScrollBoxItems = new Dictionary<Type, List<ListItemInternal>>();
    /// <summary>
    /// Prefab for each data type. Every add or insert overwrites it, so the last prefab passed for
    /// a type is used for all views of that type created later.
    /// </summary>
    private Dictionary<Type, GameObject> m_Prefabs = new Dictionary<Type, GameObject>();

    /// <summary>
    /// Seconds each animated item takes to shrink from double scale to normal while fading from
    /// transparent to opaque.
    /// </summary>
    private float m_SlamDownAnimationDuration = 0.18f;
    /// <summary>
    /// Delay budget per item in a batch; a batch of 10 items spreads its start times over 0.4
    /// seconds.
    /// </summary>
    private float m_DurationToFillPerElement = 0.04f;
    /// <summary>
    /// Exponent applied to an item's 0-to-1 place in its batch before scaling by the delay budget.
    /// With 0.8, an item halfway through the batch gets about 0.574 of the total delay rather than
    /// 0.5.
    /// </summary>
    private float m_AnimationSpreadCurve = 0.8f;

    /// <summary>
    /// When set, an entry for which this returns false gets no position, takes no layout slot and
    /// is never shown.
    /// </summary>
    private System.Func<ScrollBox2DataSource, bool> m_FilterFunction;

    private Mask m_Mask;

    //the offset of the viewport into the content area
    private Vector2 m_ContentOffset;

    //the size of the content in the scrollview, based on the amount of items in the list and the viewport size
    private Vector2 m_ContentBoxSize;

    private Vector2 m_LastScrollPosition;
    /// <summary>
    /// Viewport rect seen on the last check; Update compares the current rect with it to detect a
    /// resize.
    /// </summary>
    private Rect m_LastViewportSize;

    private ScrollRect m_ScrollRect;
    private RectTransform m_ContentBox;
    private RectTransform m_RectTransform;
    private bool m_Initialized;
    /// <summary>
    /// True for the whole animated sort. While it is set, Update, OnScroll, the sorts, ApplyFilter
    /// and most add, insert and remove methods return early.
    /// </summary>
    private bool m_Sorting;

    /// <summary>
    /// Size of the most recent add or insert batch; Update uses it to stagger the intro animation
    /// of animated items.
    /// </summary>
    private int m_LastCountAdded;

    public event ScrollBox2.OnScrollDelegate onScroll;
    public Vector2 contentSize { get { return m_ContentSize; } }
    public Vector2 contentBoxSize { get { return m_ContentBoxSize; } }
    public LayoutType layoutType { get { return m_LayoutType; } }
    /// <summary>
    /// Vertical and Horizontal layouts report their own axis regardless of m_ScrollDirection, which
    /// only Grid honours.
    /// </summary>
    public Direction scrollDirection { get { return m_LayoutType == LayoutType.Vertical ? Direction.Vertical : m_LayoutType == LayoutType.Horizontal ? Direction.Horizontal : m_ScrollDirection; } }
    public Vector2 spacing { get { return m_Spacing; } }
    public ScrollRect scrollRect { get { return m_ScrollRect; } }

    #region Monobehaviour

    private void Awake()
    {
        // Initialization runs here because Unity calls Awake before OnEnable, and OnEnable needs
        // m_ScrollRect to be set.
        Initialize();
    }

    void Update()
    {
        // During an animated sort the coroutine owns item positions, so both resize handling and
        // the intro animation pause.
        if (m_Sorting)
        {
            return;
        }

        // A resize changes which cells overlap the viewport, so visibility is recomputed. Content
        // size does not depend on the viewport and is not recalculated here.
        if (m_LastViewportSize != m_RectTransform.rect)
        {
            m_LastViewportSize = m_RectTransform.rect;
            UpdateAndClearIndices();
            UpdateVisiblePositions();
        }

        // Walks every pooled view rather than the visible set, and animates only views still bound
        // to an entry flagged animated.
        foreach (var scrollListItem in m_ScrollBoxItems.Values)
        {
            foreach (var listItemInternal in scrollListItem)
            {
                if (listItemInternal.dataSource == null)
                {
                    continue;
                }

                var dataSourceInternal = listItemInternal.dataSource;

                if (dataSourceInternal.animated == false)
                {
                    continue;
                }

                // The entry's current index places it within the last batch, which m_Data holds at
                // its end when the batch was appended.
                int index = m_Data.IndexOf(dataSourceInternal);

                // Spreads the fade-in start of items in the last batch from 0 to 1 by their index.
                // The index is taken relative to the start of the last batch appended to m_Data
                // and clamped, so the value stays within 0 to 1.
                float position = m_LastCountAdded > 1 ? Mathf.Clamp01((float)(index - (m_Data.Count - m_LastCountAdded)) / (float)(m_LastCountAdded - 1)) : 0f;
                
                // Example: a batch of 5 gives 0.2 seconds in total. The item at place 2 of 0 to 4
                // has position 0.5; pow(0.5, 0.8) is about 0.574, so it starts about 0.115 seconds
                // after timeAdded.
                float durationToFillInSeconds = m_DurationToFillPerElement * m_LastCountAdded;
                float scaledDurationOverPosition = Mathf.Pow(position, m_AnimationSpreadCurve) * durationToFillInSeconds;
                
                float start = dataSourceInternal.timeAdded + scaledDurationOverPosition;
                // Progress is clamped to 0 before the staggered start, so a waiting item stays at
                // double scale and full transparency until its turn.
                float current = Mathf.Clamp01((Time.time - start) / m_SlamDownAnimationDuration);
                
                float scale = Mathf.Lerp(2f, 1, current);
                
                listItemInternal.rectTransform.localScale = Vector3.one * scale;
                float opacity = (Mathf.Lerp(0f, 1f, current));
                
                // Alpha is set through ApplyRecursively on each CanvasRenderer it reaches, so
                // child graphics fade together with the root.
                listItemInternal.rectTransform.ApplyRecursively(t =>
                {
                    var canvasRenderer = t.GetComponent<CanvasRenderer>();

                    if (canvasRenderer != null)
                    {
                        canvasRenderer.SetAlpha(opacity);
                    }
                });

                // Clamp01 returns exactly 1 once the duration has passed, so the flag clears with
                // the view left at scale 1 and full opacity, and later frames skip it.
                if (current == 1)
                {
                    dataSourceInternal.animated = false;
                }
            }
        }
    }

    private void OnEnable()
    {
        // The listener is attached only while the component is enabled, so scroll offsets are not
        // tracked while it is disabled.
        m_ScrollRect.onValueChanged.AddListener(OnScroll);
    }

    private void OnDisable()
    {
        m_ScrollRect.onValueChanged.RemoveListener(OnScroll);
    }

    #endregion


    #region User Interactions

    /// <summary>
    /// Relies on Awake having run Initialize, because the content box must exist for the resize;
    /// data must not be null, since its type is read directly.
    /// </summary>
    public void AddItem<T>(T data, GameObject prefab, bool animated = false) where T : ScrollBox2DataSource
    {
        var d = new DataSourceInternal()
        {
            externalData = data,
            timeAdded = Time.time,
            animated = animated
        };
        m_Data.Add(d);
        m_Prefabs[data.GetType()] = prefab;
        // A batch of one gives the item stagger position 0 in Update, so a single animated item
        // starts at once.
        m_LastCountAdded = 1;

        // This is the refresh sequence shared by the mutators: recompute positions and content
        // size, rebuild the visible set while releasing views that left it, then bind views to
        // newly visible entries and move the ones already bound.
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    public void AddItems<T>(List<T> data, GameObject prefab, bool animated = false) where T : ScrollBox2DataSource
    {
        // Initialize is called here so items can be added before Awake has run.
        Initialize();
        if (data == null || data.Count == 0)
        {
            return;
        }
        if (m_Sorting)
        {
            return;
        }

        // All entries in the batch share one timestamp, so only the stagger in Update spaces out
        // their animation.
        float time = Time.time;

        for (int i = 0; i < data.Count; i++)
        {
            var d = new DataSourceInternal();
            d.externalData = data[i];
            d.timeAdded = time;
            d.animated = animated;
            m_Data.Add(d);
        }

        // The prefab is registered under the first element's runtime type only, so every element
        // is expected to share that type.
        m_Prefabs[data[0].GetType()] = prefab;
        m_LastCountAdded = data.Count;

        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    public void Insert<T>(int index, T data, GameObject prefab, bool animated = false) where T : ScrollBox2DataSource
    {
        if (data == null)
        {
            return;
        }
        if (m_Sorting)
        {
            return;
        }
        // An index equal to Count is accepted and appends at the end.
        if (index < 0 || index > m_Data.Count)
        {
            Debug.LogErrorFormat("Index out of range when trying to insert. Index: {0}, Count: {1}", index, m_Data.Count);
            return;
        }

        var d = new DataSourceInternal()
        {
            externalData = data,
            timeAdded = Time.time,
            animated = animated
        };

        // Visible indices at or after the insertion point shift up by one so each still names the
        // same entry; otherwise UpdateAndClearIndices would release the wrong views. Example:
        // visible {3, 4} with an insert at 4 becomes {3, 5}.
        m_VisibleIndices = new HashSet<int>(m_VisibleIndices.Select(v => v >= index ? v + 1 : v));
        m_Data.Insert(index, d);
        m_Prefabs[data.GetType()] = prefab;
        m_LastCountAdded = 1;

        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    public void InsertRange<T>(int index, IEnumerable<T> data, GameObject prefab, bool animated = false) where T : ScrollBox2DataSource
    {
        if (data == null)
        {
            return;
        }
        if (m_Sorting)
        {
            return;
        }

        if (index < 0 || index > m_Data.Count)
        {
            Debug.LogErrorFormat("Index out of range when trying to insert. Index: {0}, Count: {1}", index, m_Data.Count);
            return;
        }



        // The sequence is enumerated once to build the entries and count them, and each element's
        // own runtime type gets the prefab.
        var inserts = new List<DataSourceInternal>();
        var count = 0;
        foreach (var item in data)
        {
            var i = new DataSourceInternal()
            {
                externalData = item,
                timeAdded = Time.time,
                animated = animated
            };
            inserts.Add(i);
            m_Prefabs[item.GetType()] = prefab;
            count++;
        }

        // Shifts by the whole inserted count; for example, visible {2, 6} with 3 items inserted at
        // 5 becomes {2, 9}.
        m_VisibleIndices = new HashSet<int>(m_VisibleIndices.Select(v => v >= index ? v + count : v));
        m_Data.InsertRange(index, inserts);
        m_LastCountAdded = count;

        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    /// <summary>
    /// Removes only the first entry whose data matches. When nothing matches, the index is -1,
    /// which RemoveAt ignores.
    /// </summary>
    public void Remove(Predicate<ScrollBox2DataSource> predicate)
    {
        if (predicate == null)
        {
            return;
        }
        if (m_Sorting)
        {
            return;
        }

        int index = m_Data.FindIndex(match => predicate(match.externalData));
        RemoveAt(index);
    }

    public void RemoveAt(int index)
    {
        if (m_Sorting)
        {
            return;
        }
        if (m_Data != null && index >= 0 && index < m_Data.Count)
        {
            // CleanUp deactivates the bound view and frees it for reuse before the entry leaves
            // the list.
            m_Data[index].CleanUp();
            m_Data.RemoveAt(index);
            // The removed index is dropped from the visible set and later indices shift down by
            // one, so UpdateAndClearIndices below compares against the current entries.
            m_VisibleIndices = new HashSet<int>(m_VisibleIndices.Where(v => v != index).Select(v => v > index ? v - 1 : v));

            CalculatePositionsAndContentSize();
            UpdateAndClearIndices();
            UpdateVisiblePositions();
        }
    }

    public void RemoveMultiple(IEnumerable<ScrollBox2DataSource> data)
    {
        if (m_Sorting)
        {
            return;
        }
        // Each datum is matched by reference and removed immediately, and visible indices are
        // adjusted after each removal so later matches stay aligned. Unmatched data is skipped,
        // and the layout is refreshed once at the end.
        foreach (var datum in data)
        {
            int index = m_Data.FindIndex(match => match.externalData == datum);
            if (index >= 0)
            {
                m_Data[index].CleanUp();
                m_Data.RemoveAt(index);
                m_VisibleIndices = new HashSet<int>(m_VisibleIndices.Where(v => v != index).Select(v => v > index ? v - 1 : v));
            }
        }

        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    /// <summary>
    /// Remove any Items in the scroll container and clean them up
    /// </summary>
    public void Clear()
    {
        // Initialize runs first so the content box exists for the final resize.
        Initialize();

        for (int i = 0; i < m_Data.Count; i++)
        {
            m_Data[i].CleanUp();
        }

        m_Data.Clear();
        // The pooled views are destroyed with their lists, so none is left in the hierarchy.
        foreach (var items in m_ScrollBoxItems.Values)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    Destroy(item.rectTransform.gameObject);
                }
                items.Clear();
            }
        }
        // With the pools gone, GetAvailableListItem instantiates fresh views for the next entries
        // added.
        m_ScrollBoxItems.Clear();
        m_VisibleIndices.Clear();

        // With no entries the content box shrinks to the padding size; the visible set is already
        // empty, so no visibility refresh is needed.
        CalculatePositionsAndContentSize();
    }

    /// <summary>
    /// Sort the items in the ScrollContainer
    /// </summary>
    /// <param name="comparison"></param>
    public void Sort(Comparison<ScrollBox2DataSource> comparison)
    {
        if (m_Sorting)
        {
            return;
        }

        // List.Sort is not stable, so entries the comparison ranks equal may change their relative
        // order.
        m_Data.Sort((x, y) => comparison(x.externalData, y.externalData));
        CalculatePositionsAndContentSize();
        // All views are released and the visible set is emptied, so DoScroll rebinds every visible
        // entry with data that matches its new slot.
        CleanUpAllListItems();
        UpdateVisible();
    }

    public void SortAnimated(Comparison<ScrollBox2DataSource> comparison, Action onComplete)
    {
        if (m_Sorting)
        {
            return;
        }

        // StartCoroutine runs the coroutine up to its first yield immediately, so m_Sorting is
        // already true when this returns.
        StartCoroutine(AnimatedSortCoroutine(comparison, onComplete));
    }

    public void ApplyFilter(Func<ScrollBox2DataSource, bool> filter)
    {
        if (m_Sorting)
        {
            return;
        }
        // Passing null shows everything. Positions are reassigned so the kept entries close ranks,
        // and hidden entries get null positions and drop out of the visible set, which releases
        // their views.
        m_FilterFunction = filter;
        CalculatePositionsAndContentSize();
        UpdateAndClearIndices();
        UpdateVisiblePositions();
    }

    public void ClearFilter()
    {
        ApplyFilter(null);
    }

    public void ScrollToIndex(int index)
    {
        if (m_Data == null || m_Data.Count < index)
        {
            Debug.LogError($"Attempting to scroll to a ScrollBox2 index of data that doesn't exist, or index {index} is out of range");
            return;
        } 
        if (m_Sorting)
        {
            return;
        }

        // The target entry's own position already accounts for the filter, so m_Data is indexed
        // with index itself; an entry the filter hides has no position to scroll to.
        if (!m_Data[index].position.HasValue)
        {
            return;
        }
        
        switch (m_LayoutType)
        {
            case LayoutType.Vertical:
            {
                // The content height minus the target's top offset and one item height is the
                // distance from the item's bottom edge to the bottom of the content.
                var altContentBoxSize = m_ContentBoxSize.y - m_Data[index].position.Value.y;
                altContentBoxSize -= m_ContentSize.y;
                var distFromBottom = Mathf.Abs(m_ScrollRect.content.GetDistanceFromBottom());
                var distFromCentre = distFromBottom + m_RectTransform.rect.height * 0.5f;
                // The difference between the two distances is divided by the scrollable range,
                // content height minus viewport height, to express it in normalized units. For
                // example, a content height of 1000, a viewport of 400 and a difference of 120
                // give 0.2.
                var diff = distFromCentre - altContentBoxSize;
                var normalizedChange = diff / (m_ContentBoxSize.y - m_RectTransform.rect.height);
                // The change is subtracted from the current position and clamped to 0..1, so the
                // scroll cannot go past either end of the content.
                m_ScrollRect.verticalNormalizedPosition = Mathf.Clamp01(m_ScrollRect.verticalNormalizedPosition - normalizedChange);
                break;
            }
            case LayoutType.Horizontal:
            case LayoutType.Grid:
            default:
                Debug.LogWarningFormat("ScrollToIndex not yet implemented for layout type {0}", m_LayoutType);
                break;
        }

        UpdateVisible();
    }

    #endregion

    #region Access Data

    /// <summary>
    /// Get the ScrollContainer data at the index
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public T GetData<T>(int index) where T : ScrollBox2DataSource
    {
        if (m_Data != null && index >= 0 && index < m_Data.Count)
        {
            try
            {
                // A wrong T makes the cast throw, and the empty catch turns that into default(T),
                // which is null for reference types.
                return (T)m_Data[index].externalData;
            }
            catch
            {
            }
        }
        return default(T);
    }

    /// <summary>
    /// Get the scroll container list item at the index
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public T GetListItem<T>(int index) where T : ScrollBox2ListItem
    {
        if (m_Data != null && index >= 0 && index < m_Data.Count)
        {
            try
            {
                // An entry without a bound view has a null listItem, and that exception is
                // swallowed too, so only entries that currently own a view return one.
                return (T)m_Data[index].listItem.externalListItem;
            }
            catch
            {
            }
        }
        return default(T);
    }

    public int GetCount()
    {
        return m_Data != null ? m_Data.Count : 0;
    }

    /// <summary>
    /// Find the first list item that fulfills a predicate
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public T FindListItem<T>(Predicate<T> predicate) where T : ScrollBox2ListItem
    {
        // Only entries that currently own a view can match, since GetListItem returns null for the
        // others.
        for (int i = 0; i < m_Data.Count; i++)
        {
            T item = GetListItem<T>(i);
            if (item != null && predicate.Invoke(item))
            {
                return item;
            }
        }
        return default(T);
    }

    /// <summary>
    /// Find the first scroll container data that matches a predicate
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public T Find<T>(Predicate<T> predicate) where T : ScrollBox2DataSource
    {
        // FindIndex<T> only returns indices whose data cast to T succeeded, so the cast below
        // cannot fail.
        int index = this.FindIndex(predicate);
        if (index != -1)
        {
            return (T)m_Data[index].externalData;
        }
        return default(T);
    }

    public ScrollBox2DataSource Find(Predicate<ScrollBox2DataSource> predicate)
    {
        int index = FindIndex(predicate);
        if (index != -1)
        {
            return m_Data[index].externalData;
        }
        return null;
    }

    /// <summary>
    /// Find the first scroll container data index that matches a predicate
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public int FindIndex<T>(Predicate<T> predicate) where T : ScrollBox2DataSource
    {
        // Both cast failures and exceptions thrown by the predicate are swallowed and count as
        // non-matches.
        for (int i = 0; i < m_Data.Count; i++)
        {
            try
            {
                T val = (T)m_Data[i].externalData;
                if (predicate.Invoke(val))
                {
                    return i;
                }
            }
            catch { }
        }
        return -1;
    }

    /// <summary>
    /// Unlike the generic overload, this one lets exceptions from the predicate propagate.
    /// </summary>
    public int FindIndex(Predicate<ScrollBox2DataSource> predicate)
    {
        for (int i = 0; i < m_Data.Count; i++)
        {
            if (predicate.Invoke(m_Data[i].externalData))
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Find the last scroll container list item that matches a predicate
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public T FindLast<T>(Predicate<T> predicate) where T : ScrollBox2ListItem
    {
        // Searches views rather than data, starting from the end, so the last entry with a
        // matching bound view wins.
        int index = this.FindLastIndex(predicate);
        if (index != -1)
        {
            return (T)m_Data[index].listItem.externalListItem;
        }
        return default(T);
    }

    public ScrollBox2DataSource FindLast(Predicate<ScrollBox2DataSource> predicate)
    {
        int index = FindLastIndex(predicate);
        if (index != -1)
        {
            return m_Data[index].externalData;
        }
        return null;
    }

    /// <summary>
    /// Find the last scroll container index that matches a predicate
    /// </summary>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public int FindLastIndex<T>(Predicate<T> predicate) where T : ScrollBox2ListItem
    {
        // Scanning downward from the end makes the highest matching index the one returned.
        for (int i = m_Data.Count - 1; i >= 0; i--)
        {
            try
            {
                // Entries without a list item, or whose list item is not of type T, are skipped
                // silently by the empty catch.
                T val = (T)m_Data[i].listItem.externalListItem;
                if (predicate.Invoke(val))
                {
                    return i;
                }
            }
            catch { }
        }
        return -1;
    }

    public int FindLastIndex(Predicate<ScrollBox2DataSource> predicate)
    {
        for (int i = m_Data.Count - 1; i >= 0; i--)
        {
            if (predicate.Invoke(m_Data[i].externalData))
            {
                return i;
            }
        }
        return -1;
    }

    public List<ScrollBox2DataSource> FindAll(Predicate<ScrollBox2DataSource> predicate)
    {
        var result = new List<ScrollBox2DataSource>();
        for (int i = 0; i < m_Data.Count; i++)
        {
            if (predicate.Invoke(m_Data[i].externalData))
            {
                result.Add(m_Data[i].externalData);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns, in list order, only entries whose bound view is of type T and satisfies the
    /// predicate.
    /// </summary>
    public List<T> FindAll<T>(Predicate<T> predicate) where T : ScrollBox2ListItem
    {
        var result = new List<T>();
        for (int i = 0; i < m_Data.Count; i++)
        {
            try
            {
                T listItem = (T)m_Data[i].listItem.externalListItem;
                if (predicate.Invoke(listItem))
                {
                    result.Add(listItem);
                }
            }
            catch { }
        }
        return result;
    }

    /// <summary>
    /// Visits only entries in the current visible set. HashSet order is unspecified, so the order
    /// of the calls is too, and exceptions from the action are swallowed.
    /// </summary>
    public void PerformActionOnEachVisibleData<T>(Action<T> action) where T : ScrollBox2ListItem
    {
        if (action == null)
        {
            return;
        }
        foreach (var i in m_VisibleIndices)
        {
            try
            {
                T listItem = (T)m_Data[i].listItem.externalListItem;
                action.Invoke(listItem);
            }
            catch
            { }
        }
    }

    public void PerformActionOnData<T>(ScrollBox2DataSource source, Action<T> action) where T : ScrollBox2ListItem
    {
        // The entry is matched by reference. An entry without a view gets no call, and a cast or
        // action exception is swallowed.
        var item = m_Data.Find(match => match.externalData == source);
        if (item != null)
        {
            try
            {
                if (item.listItem != null && item.listItem.externalListItem != null)
                {
                    T listItem = (T)item.listItem.externalListItem;
                    action.Invoke(listItem);
                }
            }
            catch
            { }
        }
    }

    #endregion

    #region Private

    private void Initialize()
    {
        if (m_Initialized)
        {
            //Initialize may be called awake or by the user, and may be called several times, so don't reinitialise if it's already done.
            return;
        }

        //setup viewport, 
        m_RectTransform = GetComponent<RectTransform>();
        // Recording the rect now keeps the first Update from treating the initial viewport as a
        // resize.
        m_LastViewportSize = m_RectTransform.rect;

        if (m_RectTransform.gameObject.GetComponent<Image>() == null)
        {
            //if the viewport doesn't have an image, the mask won't work, so make sure that it has one
            m_RectTransform.gameObject.AddComponent<Image>();
        }

        if (m_UseMask)
        {
            m_Mask = m_RectTransform.gameObject.GetComponent<Mask>();

            if (m_Mask == null)
            {
                m_Mask = m_RectTransform.gameObject.AddComponent<Mask>();
            }
            m_Mask.showMaskGraphic = false;
        }
        else
        {
            // Without a mask, the Image stays but becomes fully transparent, so it still covers
            // the viewport area without being seen.
            GetComponent<Image>().color = new Color(1, 1, 1, 0);
        }

        m_ScrollRect = m_RectTransform.gameObject.GetComponent<ScrollRect>();

        if (m_ScrollRect == null)
        {
            m_ScrollRect = m_RectTransform.gameObject.AddComponent<ScrollRect>();
        }

        // The ScrollBox's own rect is the viewport, which is why OnScroll, DoScroll and
        // GetVisibleIndices all measure the visible area from m_RectTransform.rect.
        m_ScrollRect.viewport = m_RectTransform;

        // A content already assigned to the ScrollRect is reused; otherwise a new one is created
        // and assigned.
        if (m_ScrollRect.content == null)
        {
            var go = new GameObject("ContentBox");
            m_ContentBox = go.AddComponent<RectTransform>();
            m_ScrollRect.content = m_ContentBox;
        }
        else
        {
            m_ContentBox = m_ScrollRect.content;
        }

        // Whichever content is used gets reparented and anchored top-left, so positions measured
        // downward from the top-left corner map to anchoredPosition with y negated.
        m_ContentBox.SetParent(m_RectTransform);
        SetupAnchorPoints(m_ContentBox);
        m_ContentBox.localPosition = Vector3.zero;
        m_ContentBox.anchoredPosition = Vector2.zero;
        m_ContentBox.localScale = new Vector3(1, 1, 1);
        m_ContentBox.localEulerAngles = Vector3.zero;

        EnableScrolling();

        if (m_Padding == null)
        {
            m_Padding = new RectOffset(0, 0, 0, 0);
        }

        //compute contentbox size with padding
        m_ContentBoxSize = new Vector2(m_Padding.horizontal, m_Padding.vertical);
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ContentBoxSize.x);
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ContentBoxSize.y);

        m_Initialized = true;
    }

    //set rect transform to be anchored in the upper-left hand corner
    private void SetupAnchorPoints(RectTransform rectTransform, bool centerPivot = false)
    {
        rectTransform.localPosition = Vector3.zero;
        rectTransform.localRotation = Quaternion.identity;
        rectTransform.anchorMax = new Vector2(0, 1);
        rectTransform.anchorMin = new Vector2(0, 1);
        // The content box keeps a top-left pivot, while list items get a centred pivot, which is
        // why item positions add half of m_ContentSize before they are assigned.
        rectTransform.pivot = (centerPivot) ? new Vector2(0.5f, 0.5f) : new Vector2(0, 1);

        rectTransform.localScale = Vector3.one; // Necessary to ensure the list items don't get scaled, as long as the viewport and contentbox aren't scaled
    }

    private void DisableScrolling()
    {
        m_ScrollRect.vertical = false;
        m_ScrollRect.horizontal = false;
        // Velocity is zeroed so leftover inertia does not move the content while the animated sort
        // runs.
        m_ScrollRect.velocity = Vector2.zero;
    }

    private void EnableScrolling()
    {
        switch (m_LayoutType)
        {
            case LayoutType.Vertical:
                m_ScrollRect.vertical = true;
                m_ScrollRect.horizontal = false;
                break;
            case LayoutType.Horizontal:
                m_ScrollRect.vertical = false;
                m_ScrollRect.horizontal = true;
                break;
            case LayoutType.Grid:
                m_ScrollRect.vertical = m_ScrollDirection == Direction.Vertical || m_ScrollDirection == Direction.Both;
                m_ScrollRect.horizontal = m_ScrollDirection == Direction.Horizontal || m_ScrollDirection == Direction.Both;
                break;
        }
    }

    private void CleanUpAllListItems()
    {
        m_VisibleIndices.Clear();
        for (int i = 0; i < m_Data.Count; i++)
        {
            m_Data[i].CleanUp();
        }
    }

    #region Position Calculations

    private void CalculatePositionsAndContentSize()
    {
        int filteredCount = 0;
        for (int i = 0; i < m_Data.Count; i++)
        {
            // filteredCount is the entry's slot among the kept entries. With 5 entries and entry 1
            // filtered out, entry 2 gets slot 1, right after entry 0.
            if (m_FilterFunction == null || m_FilterFunction(m_Data[i].externalData))
            {
                m_Data[i].position = GetDataSourcePosition(filteredCount);
                filteredCount++;
            }
            else
            {
                //update the data source to have no position so that it won't be rendered
                m_Data[i].position = null;
            }
        }

        switch (m_LayoutType)
        {
            case LayoutType.Vertical:
                {
                    // Example: top and bottom padding of 10 each, item height 100, spacing 5 and 3
                    // items give 20 + 300 + 10 = 330. The width is the padding plus one item
                    // width, or only the padding when nothing is shown.
                    float contentBoxWidth = m_Padding.horizontal + (filteredCount > 0 ? m_ContentSize.x : 0);
                    float contentBoxHeight = m_Padding.vertical + (m_ContentSize.y * filteredCount) + (m_Spacing.y * Mathf.Max(0, filteredCount - 1));

                    m_ContentBoxSize = new Vector2(contentBoxWidth, contentBoxHeight);
                    break;
                }
            case LayoutType.Horizontal:
                {
                    float contentBoxWidth = m_Padding.horizontal + (m_ContentSize.x * filteredCount) + (m_Spacing.x * Mathf.Max(0, filteredCount - 1));
                    float contentBoxHeight = m_Padding.vertical + (filteredCount > 0 ? m_ContentSize.y : 0);
                    m_ContentBoxSize = new Vector2(contentBoxWidth, contentBoxHeight);
                    break;
                }
            case LayoutType.Grid:
                {
                    // Example with 2 columns and 5 items: columns is 2 and rows is (5 - 1) / 2 + 1
                    // = 3. A single item clamps columns to 1, so the width covers one cell.
                    int columns = Mathf.Min(filteredCount, m_Columns);
                    int rows = (filteredCount == 0) ? 0 : (filteredCount - 1) / m_Columns + 1;

                    float contentBoxWidth = m_Padding.horizontal + (m_ContentSize.x * columns) + (m_Spacing.x * Mathf.Max(0, columns - 1));
                    float contentBoxHeight = m_Padding.vertical + (m_ContentSize.y * rows) + (m_Spacing.y * Mathf.Max(0, rows - 1));

                    m_ContentBoxSize = new Vector2(contentBoxWidth, contentBoxHeight);
                    break;
                }
        }

        // Because the box is anchored top-left, it grows to the right and downward from the
        // viewport's top-left corner.
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ContentBoxSize.y);
        m_ContentBox.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ContentBoxSize.x);
    }

    private Vector2 GetDataSourcePosition(int index)
    {
        switch (m_LayoutType)
        {
            case LayoutType.Vertical:
                {
                    float x = m_Padding.left;
                    // Slot i starts below i items and i gaps. With top padding 10, height 100 and
                    // spacing 5, slot 2 sits at y = 10 + 200 + 10 = 220, measured downward.
                    float y = m_Padding.top + m_ContentSize.y * index + m_Spacing.y * index;
                    return new Vector2(x, y);
                }
            case LayoutType.Horizontal:
                {
                    float x = m_Padding.left + m_ContentSize.x * index + m_Spacing.x * index;
                    float y = m_Padding.top;
                    return new Vector2(x, y);
                }
            case LayoutType.Grid:
                {
                    // Slots fill left to right and then wrap; with 3 columns, slot 7 lands in
                    // column 1 of row 2.
                    int xIndex = index % m_Columns;
                    int yIndex = index / m_Columns;

                    float x = m_Padding.left + m_ContentSize.x * xIndex + m_Spacing.x * xIndex;
                    float y = m_Padding.top + m_ContentSize.y * yIndex + m_Spacing.y * yIndex;

                    return new Vector2(x, y);
                }

            default:
                return Vector2.zero;
        }
    }

    private void UpdateVisible()
    {
        // Unlike UpdateVisiblePositions, this path also reports the centre entry through onScroll,
        // but it does not reposition views that are already bound.
        UpdateAndClearIndices();
        DoScroll();
    }

    private void UpdateVisiblePositions()
    {
        // Entries without a view are bound from the pool, while bound ones are only moved, which
        // matters after a layout change has shifted their slots.
        foreach (var i in m_VisibleIndices)
        {
            var datum = m_Data[i];
            if (datum.listItem == null)
            {
                SetupInternalDataSource(datum);
            }
            else
            {
                UpdateInternalDataSourcePosition(datum);
            }
        }
    }

    #endregion

    private void DoScroll()
    {
        DataSourceInternal centerDatum = null;
        //get the actual viewport offset into the content box, since the ScrollRect's Viewport is equal to its rect
        var center = new Rect(m_ContentOffset.x, m_ContentOffset.y, m_RectTransform.rect.width, m_RectTransform.rect.height).center;
        foreach (var i in m_VisibleIndices)
        {
            var datum = m_Data[i];
            if (datum.listItem == null)
            {
                SetupInternalDataSource(datum);
            }

            // The first entry seen is kept and replaced only by one strictly closer. Distances
            // compare each entry's top-left position, not its centre, with the viewport centre,
            // both in content coordinates with y pointing downward.
            if (centerDatum != null)
            {
                var thisDistFromCentre = (datum.position - center).Value.sqrMagnitude;
                var lastDistFromCentre = (centerDatum.position - center).Value.sqrMagnitude;
                if (!(thisDistFromCentre < lastDistFromCentre))
                {
                    continue;
                }
            }
            centerDatum = datum;
        }

        // No event fires when nothing is visible.
        if (centerDatum != null && onScroll != null)
        {
            onScroll(centerDatum.externalData);
        }
    }

    private void SetupInternalDataSource(DataSourceInternal datum)
    {
        //setup the ListItem with the data
        var dataSourceType = datum.externalData.GetType();
        // The pool is keyed by the data type, while the component fetched from each view is of the
        // ListItemType type.
        datum.listItem = GetAvailableListItem(dataSourceType, datum.externalData.ListItemType());
        datum.listItem.dataSource = datum;

        // Reflection looks for a public Setup overload whose single parameter is exactly the
        // data's runtime type, so the list item type must declare one.
        var methodInfo = datum.externalData.ListItemType().GetMethod("Setup", new Type[] { datum.externalData.GetType() });
        methodInfo.Invoke(datum.listItem.externalListItem, new object[] { datum.externalData });

        // The view is positioned before it is activated, so a reused view is already at its new
        // slot when it turns on.
        UpdateInternalDataSourcePosition(datum);

        if (!datum.listItem.rectTransform.gameObject.activeSelf)
        {
            datum.listItem.rectTransform.gameObject.SetActive(true);
        }
    }

    private void UpdateInternalDataSourcePosition(DataSourceInternal datum)
    {
        if (datum.position != null)
        {
            // Converts a top-left position with y pointing down into a centred-pivot anchored
            // position with y pointing up. Position (10, 220) with a cell of 300 by 100 becomes
            // (160, -270).
            datum.listItem.rectTransform.anchoredPosition = new Vector2(datum.position.Value.x + m_ContentSize.x * 0.5f, -(datum.position.Value.y + m_ContentSize.y * 0.5f));
        }
    }

    //add in any new indices and clear out old ones
    private void UpdateAndClearIndices()
    {
        // The previous set is copied before it is replaced, so entries that dropped out can be
        // released; the bounds check skips old indices past the end of m_Data.
        var lastIndices = new HashSet<int>(m_VisibleIndices);
        m_VisibleIndices = new HashSet<int>(GetVisibleIndices());
        foreach (int i in lastIndices)
        {
            //items that are visible that shouldn't be, so clean up
            if (!m_VisibleIndices.Contains(i) && i >= 0 && i < m_Data.Count)
            {
                m_Data[i].CleanUp();
            }
        }
    }

    private ListItemInternal GetAvailableListItem(Type type, Type listItemType)
    {
        List<ListItemInternal> listItems = null;

        if (!m_ScrollBoxItems.TryGetValue(type, out listItems))
        {
            listItems = new List<ListItemInternal>();
            m_ScrollBoxItems.Add(type, listItems);
        }

        ListItemInternal availableListItem = null;
        for (int j = 0; j < listItems.Count; j++)
        {
            // The first view whose dataSource was cleared by CleanUp is reused; if there is none,
            // a new view is instantiated and added to the pool.
            if (listItems[j].dataSource == null)
            {
                availableListItem = listItems[j];
                break;
            }
        }

        if (availableListItem == null)
        {
            availableListItem = CreateListItem(type, listItemType);
            listItems.Add(availableListItem);
        }

        return availableListItem;
    }

    private ListItemInternal CreateListItem(Type type, Type listItemType)
    {
        var availableListItem = new ListItemInternal();

        // Requires a prefab registered for this data type. The instance is sized to m_ContentSize
        // before it is reparented under the content box.
        var inst = GameObject.Instantiate(m_Prefabs[type]);
        availableListItem.rectTransform = inst.GetComponent<RectTransform>();
        availableListItem.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_ContentSize.x);
        availableListItem.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_ContentSize.y);
        availableListItem.rectTransform.SetParent(m_ContentBox.transform);
        SetupAnchorPoints(availableListItem.rectTransform, true);
        // GetComponent(Type) yields null when the prefab lacks the list item component, and the
        // view then has no externalListItem.
        availableListItem.externalListItem = inst.GetComponent(listItemType);

        return availableListItem;
    }
    
    private IEnumerable<int> GetVisibleIndices()
    {
        if (m_Data == null)
        {
            yield break;
        }

        // The viewport expressed in content coordinates: its origin is m_ContentOffset and y
        // points downward, the same frame used for item positions.
        Rect viewport = new Rect(m_ContentOffset.x, m_ContentOffset.y, m_RectTransform.rect.width, m_RectTransform.rect.height);

        for (int i = 0; i < m_Data.Count; i++)
        {
            if (m_Data[i].position == null)
            {
                continue;
            }

            Rect itemRect = new Rect(m_Data[i].position.Value, m_ContentSize);
            // Cells whose edges only touch the viewport count as visible, because the tests below
            // use strict comparisons.
            if (RectsIntersect(viewport, itemRect))
            {
                yield return i;
            }
        }
    }

    private int GetFilteredCount()
    {
        if (m_Data == null)
        {
            return 0;
        }
        if (m_FilterFunction == null)
        {
            return m_Data.Count;
        }
        else
        {
            var count = 0;
            for (int i = 0; i < m_Data.Count; i++)
            {
                if (m_FilterFunction(m_Data[i].externalData))
                {
                    count++;
                }
            }
            return count;
        }
    }

    #region Utility Methods

    private bool RectsIntersect(Rect r1, Rect r2)
    {
        // Two rectangles overlap unless one lies entirely past the other on either axis.
        return !(
            (r2.xMin > r1.xMax) ||
            (r2.xMax < r1.xMin) ||
            (r2.yMin > r1.yMax) ||
            (r2.yMax < r1.yMin)
        );
    }

    #endregion
    /// <summary>
    /// Sort the items, animating the visible ones into their new positions
    /// </summary>
    IEnumerator AnimatedSortCoroutine(Comparison<ScrollBox2DataSource> comparison, Action onComplete)
    {
        m_Sorting = true;

        DisableScrolling();

        // Start positions are captured before sorting for every positioned entry, keyed by the
        // entry object so they survive the reorder.
        Dictionary<DataSourceInternal, Vector2> startPositions = new Dictionary<DataSourceInternal, Vector2>(m_Data.Count);
        for (int i = 0; i < m_Data.Count; i++)
        {
            if (m_Data[i].position != null)
            {
                startPositions[m_Data[i]] = m_Data[i].position.Value;
            }
        }

        // The animated set is the union of entries visible before the sort and after it, so items
        // slide both out of view and into view.
        HashSet<DataSourceInternal> movingItems = new HashSet<DataSourceInternal>();
        foreach (int i in m_VisibleIndices)
        {
            movingItems.Add(m_Data[i]);
        }

        m_Data.Sort((x, y) => comparison(x.externalData, y.externalData));
        CalculatePositionsAndContentSize();

        // The visible set is replaced directly without releasing any views; entries that leave the
        // view keep theirs until the animation ends.
        m_VisibleIndices = new HashSet<int>(GetVisibleIndices());

        foreach (var i in m_VisibleIndices)
        {
            movingItems.Add(m_Data[i]);
        }

        foreach (var item in movingItems)
        {
            if (item.listItem == null)
                SetupInternalDataSource(item);
        }

        // Progress rate per second; 0.35 seconds gives about 2.857, so lerp reaches 1 after
        // roughly 0.35 seconds of frames.
        float delta = m_AnimatedSortTime > 0 ? 1 / m_AnimatedSortTime : 1000;
        float lerp = 0;
        while (lerp < 1)
        {
            lerp += delta * Time.deltaTime;
            // The last step can push lerp past 1, and the curve is evaluated at that value before
            // the loop exits.
            float eval = m_AnimatedSortCurve.Evaluate(lerp);
            foreach (var item in movingItems)
            {
                //lerp from startpos to position
                Vector2 start = startPositions[item];
                Vector2 target = item.position.Value;

                Vector2 lerped = Vector2.Lerp(start, target, eval);
                // Uses the same conversion as UpdateInternalDataSourcePosition, from a top-left
                // position with y down to a centred anchored position.
                item.listItem.rectTransform.anchoredPosition = new Vector2(lerped.x + m_ContentSize.x * 0.5f, -(lerped.y + m_ContentSize.y * 0.5f));
            }
            yield return null;
        }

        //items that are no longer visible, will need to be cleaned up
        foreach (var item in movingItems)
        {
            // Indices are looked up again in the sorted list, and moving entries outside the new
            // visible set give their views back to the pool.
            int index = m_Data.IndexOf(item);
            if (!m_VisibleIndices.Contains(index))
            {
                item.CleanUp();
            }
        }

        m_Sorting = false;
        // Scrolling is re-enabled for the layout type before onComplete runs, so the callback sees
        // a list that can scroll again.
        EnableScrolling();

        if (onComplete != null)
            onComplete();
    }

    #endregion

    #region Event Callbacks

    private void OnScroll(Vector2 position)
    {
        if (m_Sorting)
        {
            return;
        }

        // ScrollRect reports each axis from 0 to 1, and multiplying by the scrollable range,
        // content minus viewport, gives the offset in pixels.
        float newX = (m_ContentBoxSize.x - m_RectTransform.rect.size.x) * position.x;

        // A vertical value of 1 means the top, so it is inverted to measure downward like item
        // positions. With content 1000 high, a viewport of 400 and a position of 0.25, the offset
        // y is 600 × 0.75 = 450.
        float newY = (m_ContentBoxSize.y - m_RectTransform.rect.size.y) * (1 - position.y);

        m_ContentOffset = new Vector2(newX, newY);
        UpdateVisible();
    }
    #endregion
}

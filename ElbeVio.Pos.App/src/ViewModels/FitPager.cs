using System.Collections.Generic;
using System.Linq;
using ElbeVio.Pos.App.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>What a fitted grid needs from its pager: the layout to draw and where to report its viewport.</summary>
public interface IFitPager
{
    GridFitLayout Layout { get; }
    GridFitSpec Spec { get; }
    void SetViewport(double width, double height);
}

/// <summary>Page state for a view whose grid must fit its viewport in one piece, without scrolling.
/// The spec gives each table's cell budget; this decides how many rows one window can show and
/// which window is on display. The ViewModel keeps the whole list; the view binds only the page.
/// </summary>
public abstract partial class FitPager : ObservableObject, IFitPager
{
    /// <summary>The area the pager sizes against until the view reports its own.</summary>
    public const double DefaultViewportWidth = 880;
    public const double DefaultViewportHeight = 540;

    private GridFitSpec _spec;

    protected FitPager(GridFitSpec spec)
    {
        _spec = spec;
        // The count is zero here because the derived list is not ready while the base constructor
        // runs.
        Layout = GridFit.Compute(_width, _height, 0, spec);
    }

    /// <summary>The sizing knobs this pager currently sizes against.</summary>
    public GridFitSpec Spec => _spec;

    /// <summary>The area the pager sizes against (last reported, or <see cref="DefaultViewportWidth"/>
    /// × <see cref="DefaultViewportHeight"/> until the view reports its own).</summary>
    private double _width = DefaultViewportWidth;
    private double _height = DefaultViewportHeight;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(PreviousPageCommand), nameof(NextPageCommand)), NotifyPropertyChangedFor(nameof(PageCount), nameof(HasPages), nameof(PageText), nameof(PageLabel), nameof(CanGoPrevious), nameof(CanGoNext))]
    public partial GridFitLayout Layout { get; private set; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(PreviousPageCommand), nameof(NextPageCommand)), NotifyPropertyChangedFor(nameof(PageText), nameof(PageLabel), nameof(CanGoPrevious), nameof(CanGoNext))]
    public partial int PageIndex { get; private set; }

    public int PageCount => System.Math.Max(1, Layout.PageCount);
    public bool HasPages => PageCount > 1;
    public string PageText => $"{PageIndex + 1} / {PageCount}";
    public string PageLabel => $"Página {PageIndex + 1} de {PageCount}";
    public bool CanGoPrevious => PageIndex > 0;
    public bool CanGoNext => PageIndex < PageCount - 1;

    /// <summary>Whether the view has reported a valid viewport yet.</summary>
    public bool HasViewport { get; private set; }

    /// <summary>The area the layout was last sized against.</summary>
    public double ViewportWidth => _width;
    public double ViewportHeight => _height;

    /// <summary>Fires when a valid viewport report changed the bounds the pager sizes against.</summary>
    public event System.EventHandler? ViewportChanged;

    /// <summary>Off keeps every row on one window that takes the height it needs.</summary>
    public bool PagingEnabled
    {
        get => _pagingEnabled;
        set
        {
            if (_pagingEnabled == value) return;
            _pagingEnabled = value;
            Recompute(keepFirst: true);
        }
    }
    private bool _pagingEnabled = true;

    public abstract int Count { get; }
    protected abstract void ApplyPage();

    [RelayCommand(CanExecute = nameof(CanGoPrevious))] private void PreviousPage() => GoToPage(PageIndex - 1);
    [RelayCommand(CanExecute = nameof(CanGoNext))] private void NextPage() => GoToPage(PageIndex + 1);

    /// <summary>Show one page (clamped). Returns whether anything changed.</summary>
    public bool GoToPage(int page)
    {
        // The target is clamped to the valid range, so out-of-range requests land on the first or
        // last page.
        int target = System.Math.Clamp(page, 0, PageCount - 1);
        // When nothing moves, ApplyPage and OnPageChanged are skipped.
        if (target == PageIndex) return false;
        PageIndex = target;
        ApplyPage();
        OnPageChanged();
        return true;
    }

    /// <summary>The view tells us what area the windows get, and again whenever that area changes.
    /// Degenerate sizes are ignored and the current bounds are kept.</summary>
    public void SetViewport(double width, double height)
    {
        // Zero, negative, NaN or infinite sizes are dropped so the layout never sizes against a
        // degenerate area.
        if (width <= 0 || height <= 0
            || double.IsNaN(width) || double.IsNaN(height)
            || double.IsInfinity(width) || double.IsInfinity(height)) return;
        // Changes under one unit in both directions are treated as the same viewport, so small
        // layout jitter causes no repage and no ViewportChanged.
        if (HasViewport && System.Math.Abs(width - _width) < 1 && System.Math.Abs(height - _height) < 1) return;

        (_width, _height) = (width, height);
        HasViewport = true;
        Recompute(keepFirst: true);
        ViewportChanged?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>Swap the sizing knobs; an unchanged spec costs nothing.</summary>
    public void SetSpec(GridFitSpec spec)
    {
        if (spec == _spec) return;
        _spec = spec;
        Recompute(keepFirst: true);
    }

    /// <summary>Re-size and repage, staying with the first shown row (after a list/window change or data refresh).</summary>
    protected void Recompute(bool keepFirst)
    {
        // The first row of the current page is the anchor, so after a resize the page that still
        // shows that row is chosen. Example: page 3 with 10 rows per page anchors row 30; at 12
        // rows per page that row is on page 2.
        int firstRow = keepFirst ? PageIndex * System.Math.Max(1, Layout.PageSize) : 0;
        Layout = ComputeLayout();
        // Clamping keeps the index valid when the list shrank or the new layout has fewer pages.
        PageIndex = System.Math.Clamp(GridFit.PageOf(firstRow, Layout.PageSize), 0, PageCount - 1);
        ApplyPage();
    }

    /// <summary>Called after navigation moved to another page.</summary>
    protected virtual void OnPageChanged() { }

    /// <summary>Re-size and repage, then show the given page (clamped).</summary>
    protected void RecomputeAt(int page)
    {
        Layout = ComputeLayout();
        PageIndex = System.Math.Clamp(page, 0, PageCount - 1);
        ApplyPage();
    }

    private GridFitLayout ComputeLayout()
    {
        GridFitLayout layout = GridFit.Compute(_width, _height, Count, _spec);
        // With paging on, or when every row already fits, the viewport-sized layout is kept as it
        // is.
        if (_pagingEnabled || !layout.IsPaged) return layout;

        // Paging is off: one window that takes every row, with unbounded height.
        GridFitLayout joined = GridFit.Compute(_width, double.PositiveInfinity, Count, _spec);
        // The whole list becomes one page, so PageCount is 1 and navigation stays disabled.
        return joined with { PageSize = Count, PageCount = 1 };
    }
}

/// <summary>A FitPager bound to a concrete view: keeps the whole list and the current page's items.
/// </summary>
public sealed class FitPager<T> : FitPager where T : class
{
    /// <summary>The rows of the window on display; a repage replaces them in one change.</summary>
    public BulkObservableCollection<T> Items { get; } = new();

    private readonly Dictionary<string, int> _remembered = new(System.StringComparer.Ordinal);
    private IReadOnlyList<T> _source = System.Array.Empty<T>();
    private string _key = string.Empty;
    private bool _rememberKey = true;

    public FitPager(GridFitSpec spec) : base(spec) { }

    /// <summary>The whole list, as last shown.</summary>
    public IReadOnlyList<T> Source => _source;

    public override int Count => _source.Count;
    public string Key => _key;

    /// <summary>Replace the whole list; <paramref name="key"/> names which list (a view showing different
    /// lists keeps a page per key). Returning to a key retakes the page it was left on. <paramref name="remember"/>
    /// off neither restores a remembered page nor remembers this list's page when leaving it.</summary>
    public void Show(IReadOnlyList<T> items, string key, bool remember = true)
    {
        System.ArgumentNullException.ThrowIfNull(items);
        // A null key is treated as the empty key, which is never stored in the remembered pages.
        key ??= string.Empty;
        bool continuing = System.StringComparer.Ordinal.Equals(key, _key);
        // The page of the list being left is saved only when that list was shown with remember on
        // and has a non-empty key.
        if (!continuing && _rememberKey && _key.Length > 0) _remembered[_key] = PageIndex;

        // The same key keeps the current page, a remembered key retakes its stored page, and
        // anything else starts at page zero.
        int first = continuing
            ? PageIndex
            : remember && _remembered.TryGetValue(key, out int rememberedFirst) ? rememberedFirst : 0;

        // A List is kept as it stands and any other list is copied, so later indexed reads do not
        // enumerate the source again.
        _source = items as List<T> ?? items.ToList();
        _key = key;
        _rememberKey = remember;
        // RecomputeAt clamps the page, so a remembered page beyond the new list's end falls back
        // to the last page.
        RecomputeAt(first);
    }

    /// <summary>Forget what page a list was left on.</summary>
    public void Forget(string key) => _remembered.Remove(key ?? string.Empty);

    /// <summary>The page showing <paramref name="item"/> became the current one (false if it is no
    /// longer in the list).</summary>
    public bool Reveal(T item)
    {
        for (int index = 0; index < _source.Count; index++)
        {
            // The match is by reference, so an equal but different instance is not found.
            if (!ReferenceEquals(_source[index], item)) continue;
            GoToPage(GridFit.PageOf(index, Layout.PageSize));
            return true;
        }
        return false;
    }

    protected override void ApplyPage()
    {
        // A page size of zero is treated as one so the page arithmetic stays defined.
        int perWindow = System.Math.Max(1, Layout.PageSize);
        // The start is capped at the list length, so an empty list gives a count of zero and no
        // out-of-range read.
        int first = System.Math.Min(PageIndex * perWindow, _source.Count);
        int count = System.Math.Min(perWindow, _source.Count - first);

        // When the page still holds the same instances in the same order, Items is left untouched
        // so the view sees no change.
        if (count == Items.Count)
        {
            bool unchanged = true;
            for (int i = 0; i < count; i++)
            {
                if (!ReferenceEquals(Items[i], _source[first + i])) { unchanged = false; break; }
            }
            if (unchanged) return;
        }

        var page = new List<T>(count);
        for (int i = 0; i < count; i++) page.Add(_source[first + i]);
        Items.ReplaceAll(page);
    }
}

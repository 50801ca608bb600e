using System;
using Avalonia;
using Avalonia.Controls;

namespace ElbeVio.Pos.App.Controls;

/// <summary>
/// Per-grid sizing policy for <see cref="GridFit"/>. The "natural" aspect model: every tile is a
/// header band of height <see cref="BaseHeight"/> plus an image area whose height is derived from the
/// width and <see cref="Aspect"/> (aspect = image-height / image-width; 0 means a compact pill, so
/// height is just <see cref="BaseHeight"/>).
/// </summary>
public readonly record struct GridFitSpec(
    double PreferredWidth,
    double MinWidth,
    double BaseHeight,
    double Aspect,
    double MinHeight,
    int MaxColumns,
    double Spacing,
    int MinColumns = 1,
    double PagerHeight = GridFit.DefaultPagerHeight,
    int MaxFitColumns = 0,
    double MaxStretch = 1.0)
{
    /// <summary>The tile height at a given width under the natural aspect model.</summary>
    public double NaturalHeight(double width) =>
        BaseHeight + (Aspect > 0 && !double.IsInfinity(width) ? Math.Round(width * Aspect) : 0);
}

/// <summary>The result of fitting a panel's items. Immutable so implementations can cache it.</summary>
public readonly record struct GridFitLayout(
    int Columns,
    int Rows,
    double ItemWidth,
    double ItemHeight,
    int PageSize,
    int PageCount,
    GridFitMode Mode)
{
    /// <summary>
    /// A single page is not paged, so unpaged layouts always carry PageCount 1.
    /// </summary>
    public bool IsPaged => PageCount > 1;

    public double ContentHeight(double spacing) =>
        Rows > 0 ? Rows * ItemHeight + (Rows - 1) * spacing : 0;
}

/// <summary>
/// The strategy behind the tile grids in the POS.
///
/// <b>Preferred.</b> The column count comes from <c>AdaptiveGrid.ColumnsFor</c>, each tile gets an
/// equal share of the width and its height follows from the spec's aspect model. If all rows fit the
/// available height, that layout is used as is.
///
/// <b>Fitted.</b> Otherwise column counts up to the fit cap are tried; tiles shrink (never below the
/// spec's width and height floors) so that every item fits at once.
///
/// <b>Paged.</b> When no whole grid fits, the pager strip is set aside at the bottom, the page size is
/// derived from how many minimum-size tiles fit in what remains, and each page is fitted on its own.
/// </summary>
public static class GridFit
{
    /// <summary>Height reserved at the bottom for the page indicator.</summary>
    public const double DefaultPagerHeight = 64;

    /// <summary>The most columns a fitted or paged grid may open unless the spec sets its own cap.</summary>
    public const int ColumnCap = 16;

    /// <summary>
    /// Returns the <b>full-grid</b> layout — every one of <paramref name="count"/> items fits at once, in
    /// <see cref="GridFitMode.Preferred"/> or <see cref="GridFitMode.Fitted"/> mode — or, when that can't
    /// hold without dropping below the size floors, a <see cref="GridFitMode.Paged"/> layout.
    /// </summary>
    public static GridFitLayout Compute(double width, double height, int count, GridFitSpec spec)
    {
        // Negative counts are treated as no items.
        count = Math.Max(0, count);
        var spacing = Math.Max(0, spec.Spacing);
        var columns = AdaptiveGrid.ColumnsFor(width, spec.PreferredWidth, spacing, spec.MaxColumns, spec.MinColumns);
        var itemWidth = ItemWidth(width, columns, spacing, spec.PreferredWidth);
        var itemHeight = spec.NaturalHeight(itemWidth);

        // With no usable size, only the preferred layout is returned, unpaged, so an unmeasured
        // panel still reports columns and rows.
        if (!IsUsable(width) || !IsUsable(height))
            return new GridFitLayout(columns, Rows(count, columns), itemWidth, itemHeight, count, 1, GridFitMode.Preferred);

        var rows = Rows(count, columns);
        var contentHeight = rows * itemHeight + (rows - 1) * spacing;

        // Everything fits at the preferred size: nothing more to do.
        if (count == 0 || contentHeight <= height + 0.5)
            return new GridFitLayout(columns, rows, itemWidth, itemHeight, count, 1, GridFitMode.Preferred);

        // Look for a whole grid that fits the height with smaller tiles; page only if none does.
        var fitted = Fit(width, height, count, spec, columns, false);
        if (fitted is { } full)
        {
            // Fit returns PageSize = count already; PageCount and Mode are set here again for the
            // full-grid result.
            return full with { PageSize = count, PageCount = 1, Mode = GridFitMode.Fitted };
        }

        var pagerReserve = Math.Max(0, spec.PagerHeight);
        // Never below MinHeight, so at least one row of minimum tiles is assumed even when the
        // pager takes most of the height.
        var availableHeight = Math.Max(spec.MinHeight, height - pagerReserve);
        var maxColumns = MaxFitColumns(width, spec, columns);
        // Whole rows of minimum-height tiles that fit below the pager strip, where n rows need
        // n×MinHeight + (n−1)×spacing; the added spacing cancels that extra gap. Example: 436
        // available, MinHeight 100, spacing 8 gives floor(444 / 108) = 4 rows.
        var maxFullRows = Math.Max(1, (int)Math.Floor((availableHeight + spacing) / (spec.MinHeight + spacing)));
        var pageCapacity = Math.Max(1, maxColumns * maxFullRows);
        var pageCount = (count + pageCapacity - 1) / pageCapacity;
        // Spreads the items evenly over the pages instead of filling each page to capacity.
        // Example: 50 items with a capacity of 24 give 3 pages of 17, not 24, 24 and 2.
        var pageSize = (count + pageCount - 1) / pageCount;
        // Each page is fitted with stretch on, so a short page may grow its tiles past the natural
        // height by up to MaxStretch.
        fitted = Fit(width, availableHeight, pageSize, spec, columns, true);
        // When no column count fits the page, the grid falls back to minimum-size tiles at the
        // widest column count, so it still draws.
        return (fitted ?? new GridFitLayout(maxColumns, maxFullRows, ItemWidth(width, maxColumns, spacing, spec.MinWidth), spec.MinHeight, pageSize, pageCount, GridFitMode.Paged))
            with { PageSize = pageSize, PageCount = pageCount, Mode = GridFitMode.Paged };
    }

    /// <summary>
    /// Default spec for a tile grid: the minimum width and height are the preferred ones scaled by
    /// <paramref name="shrink"/>, but never below <paramref name="minWidthFloor"/> /
    /// <paramref name="minHeightFloor"/> and never above the preferred size.
    /// </summary>
    public static GridFitSpec ForTiles(
        double preferredWidth,
        double baseHeight,
        double aspect,
        int maxColumns,
        double spacing,
        double minWidthFloor,
        double minHeightFloor,
        int minColumns = 1,
        double shrink = 0.72,
        double maxStretch = 1.25)
    {
        // Example: preferred 200 with shrink 0.72 gives 144 when the floor is below that. The Min
        // keeps MinWidth at or below the preferred width even when the floor is larger.
        var minWidth = Math.Min(preferredWidth, Math.Max(minWidthFloor, Math.Round(preferredWidth * shrink)));
        var preferredHeight = baseHeight + (aspect > 0 ? Math.Round(preferredWidth * aspect) : 0);
        var minHeight = Math.Min(preferredHeight, Math.Max(minHeightFloor, Math.Round(preferredHeight * shrink)));

        // With an aspect, a tile at the minimum width must still reach the minimum height;
        // widen the width floor when it doesn't.
        if (aspect > 0 && baseHeight + Math.Round(minWidth * aspect) < minHeight)
            minWidth = Math.Min(preferredWidth, Math.Ceiling((minHeight - baseHeight) / aspect));

        return new GridFitSpec(preferredWidth, minWidth, baseHeight, aspect, minHeight, maxColumns, spacing, minColumns, DefaultPagerHeight, 0, maxStretch);
    }

    /// <summary>
    /// The page (0-based) an item index falls on when a paged grid has pages of
    /// <paramref name="pageSize"/>. A non-positive page size means "not paged": everything is page 0.
    /// </summary>
    public static int PageOf(int index, int pageSize) =>
        pageSize > 0 ? Math.Max(0, index) / pageSize : 0;

    /// <summary>
    /// Tries column counts from MinColumns up to the fit cap. For each count C the tile width is
    /// (width − spacing × (C − 1)) ÷ C, the rows are ceil(n ÷ C) and the tile height is the smaller of
    /// the height share per row and the natural height (times MaxStretch when <paramref name="stretch"/>
    /// is set), rounded down. Grids whose tiles fall below the width or height floor are skipped. Among
    /// the rest the one with the largest scale against the preferred tile wins, with ties going to the
    /// aspect ratio nearest the preferred one, then to the fewest empty cells.
    /// </summary>
    private static GridFitLayout? Fit(double width, double height, int count, GridFitSpec spec, int preferredColumns, bool stretch)
    {
        var spacing = Math.Max(0, spec.Spacing);
        var targetWidth = Math.Max(1, spec.PreferredWidth);
        var preferredHeight = Math.Max(1, spec.NaturalHeight(targetWidth));
        var tileAspect = targetWidth / preferredHeight;

        GridFitLayout? best = null;
        var bestScore = double.MinValue;
        var bestAspectError = double.MaxValue;
        var bestWaste = int.MaxValue;

        var maxColumns = MaxFitColumns(width, spec, preferredColumns);
        var minColumns = Math.Max(1, spec.MinColumns);
        for (var columns = minColumns; columns <= maxColumns; columns++)
        {
            var itemWidth = (width - spacing * (columns - 1)) / columns;
            // Breaks only after the first count, so MinColumns is always tried even when its tiles
            // are already narrower than MinWidth; those tiles may still be kept when their height
            // passes the floor.
            if (itemWidth < spec.MinWidth - 0.01 && columns > minColumns)
                break; // more columns only narrow the tiles further

            var rows = (count + columns - 1) / columns;
            var itemHeight = Math.Floor(Math.Min(
                (height - spacing * (rows - 1)) / rows,
                spec.NaturalHeight(itemWidth) * (stretch ? Math.Max(1, spec.MaxStretch) : 1)));
            if (itemHeight < spec.MinHeight - 0.01)
                continue;

            var scale = Math.Round(Math.Min(
                itemWidth / targetWidth,
                itemHeight / preferredHeight), 3);
            // The score is rounded to 3 places, so near-equal scales tie and this ratio error
            // decides. Errors within 0.05 of each other count as equal and fall through to the
            // empty-cell count.
            var aspectError = Math.Abs(itemWidth / itemHeight - tileAspect);
            var waste = columns * rows - count;
            if (scale > bestScore ||
                (scale == bestScore && (
                    aspectError < bestAspectError - 0.05 ||
                    (Math.Abs(aspectError - bestAspectError) <= 0.05 && waste < bestWaste))))
            {
                best = new GridFitLayout(columns, rows, itemWidth, itemHeight, count, 1, GridFitMode.Fitted);
                bestScore = scale;
                bestAspectError = aspectError;
                bestWaste = waste;
            }
        }

        return best;
    }

    /// <summary>
    /// The most columns a fitted or paged grid may open: as many MinWidth tiles as the width affords,
    /// capped at the spec's MaxFitColumns (or <see cref="ColumnCap"/> when unset). Never below
    /// MinColumns, and not below the preferred columns unless the cap demands it.
    /// </summary>
    private static int MaxFitColumns(double width, GridFitSpec spec, int preferredColumns)
    {
        var spacing = Math.Max(0, spec.Spacing);
        // How many MinWidth tiles fit in the width with spacing between them. Example: 1000 wide,
        // MinWidth 150, spacing 10 gives floor(1010 / 160) = 6.
        var affordable = (int)Math.Floor((width + spacing) / (Math.Max(1, spec.MinWidth) + spacing));
        var cap = spec.MaxFitColumns > 0 ? spec.MaxFitColumns : ColumnCap;
        // Preferred columns can lift the count above what the width affords, but the cap always
        // wins. MinColumns then overrides both.
        return Math.Max(Math.Max(1, spec.MinColumns), Math.Min(Math.Max(affordable, preferredColumns), cap));
    }

    private static int Rows(int count, int columns) =>
        columns > 0 ? (count + columns - 1) / columns : 0;

    private static double ItemWidth(double width, int columns, double spacing, double fallback)
    {
        if (!IsUsable(width))
            return fallback;

        // Example: 1000 wide, 4 columns, spacing 10 gives (1000 − 30) / 4 = 242.5 per tile.
        var available = width - spacing * (columns - 1);
        return Math.Max(0, available / columns);
    }

    /// <summary>
    /// Zero, negative, infinite and NaN sizes all count as unmeasured.
    /// </summary>
    private static bool IsUsable(double value) => value > 0 && !double.IsInfinity(value) && !double.IsNaN(value);
}

/// <summary>How a <see cref="GridFitLayout"/> was reached (see <see cref="GridFit"/>).</summary>
public enum GridFitMode { Preferred, Fitted, Paged }

/// <summary>The preferred column count of a tile grid.</summary>
public static class AdaptiveGrid
{
    /// <summary>
    /// As many columns of <paramref name="preferredWidth"/> as the width holds with
    /// <paramref name="spacing"/> between them, kept between <paramref name="minColumns"/> and
    /// <paramref name="maxColumns"/> (0 or less: no upper limit). An unmeasured width gives the minimum.
    /// </summary>
    public static int ColumnsFor(double width, double preferredWidth, double spacing, int maxColumns, int minColumns)
    {
        var min = Math.Max(1, minColumns);
        if (!(width > 0) || double.IsInfinity(width)) return min;
        var columns = (int)Math.Floor((width + spacing) / (Math.Max(1, preferredWidth) + spacing));
        if (maxColumns > 0) columns = Math.Min(columns, maxColumns);
        return Math.Max(min, columns);
    }
}

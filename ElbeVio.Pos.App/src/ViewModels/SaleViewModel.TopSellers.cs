/*
 * Builds the top-seller ranking and the virtual category pills of the sale screen, and provides
 * text-comparison helpers. LoadTopSellersAsync fills _topSellerRank from recent sales, keeps only
 * products still in the catalog, and tops the list up with promoted best sellers. VirtualPills
 * reads that rank to decide whether the top-sellers pill appears, so the rank must be loaded
 * first. RefreshTopSellersAsync reloads the rank and re-filters products only when the order
 * actually changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElbeVio.Pos.App.Navigation;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.Core;
using ElbeVio.Pos.Core.Contract;
using ElbeVio.Pos.Core.Permissions;
using ElbeVio.Pos.Core.Sales;
using ElbeVio.Pos.Data.Cash;
using ElbeVio.Pos.Printing;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace ElbeVio.Pos.App.ViewModels;

/// <summary>ViewModel de la pantalla principal de venta (TPV).</summary>
public sealed partial class SaleViewModel : ViewModelBase, INavigationAware, ISectionPage
{
    /// <summary>
    /// The "All" pill is always first. The Offers and TopSellers pills are added only when some
    /// catalog product in one of the given categories qualifies.
    /// </summary>
    private List<CategoryItemViewModel> VirtualPills(IReadOnlyList<CategoryItemViewModel> categories)
    {
        var pills = new List<CategoryItemViewModel>
        {
            CategoryItemViewModel.All(SelectCategory),
        };
        // With no catalog loaded, only the "All" pill can be offered.
        if (_catalog is null)
        {
            return pills;
        }

        var visible = categories.Select(c => c.Id).ToHashSet(StringComparer.Ordinal);
        var available = _catalog.Products.Where(p => visible.Contains(p.CategoryId)).ToList();
        if (available.Any(IsOfferProduct))
        {
            pills.Add(CategoryItemViewModel.Offers(SelectCategory));
        }

        // An empty or not-yet-loaded rank hides the top-sellers pill.
        if (available.Any(p => _topSellerRank.ContainsKey(p.Id)))
        {
            pills.Add(CategoryItemViewModel.TopSellers(SelectCategory));
        }

        return pills;
    }

    private async Task LoadTopSellersAsync()
    {
        var ids = new List<string>();
        if (_ranking is not null)
        {
            try
            {
                var since = PosTime.LocalNow(_clock).AddDays(-TopSellersDays);
                var ranked = await _ranking.TopProductsAsync(since, TopSellersMax);
                ids.AddRange(ranked.Select(r => r.ProductId));
            }
            catch (Exception ex) when (ex is PosException or InvalidOperationException or SqliteException)
            {
                // If the ranking fails, ids stays empty, so the rank is built from promoted
                // products alone. Exception types not listed here propagate.
                _log.LogWarning(ex, "No se pudo calcular el ranking de mas vendidos");
            }
        }

        if (_catalog is not null)
        {
            var active = _catalog.Products.Select(p => p.Id).ToHashSet(StringComparer.Ordinal);
            // Drops ranked ids that are no longer in the catalog and keeps the sales order.
            ids = ids.Where(active.Contains).ToList();
            // Fills the remaining slots with best-seller products in SortOrder. For example, with
            // a maximum of 10 and 7 ranked ids, at most 3 promoted products are added, and ids
            // already present are skipped.
            foreach (var promoted in _catalog.Products.Where(p => p.IsBestSeller).OrderBy(p => p.SortOrder))
            {
                if (ids.Count >= TopSellersMax)
                {
                    break;
                }

                if (!ids.Contains(promoted.Id, StringComparer.Ordinal))
                {
                    ids.Add(promoted.Id);
                }
            }
        }

        var rank = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var id in ids)
        {
            // Rank is the position in the list. A duplicate keeps its first rank and the numbering
            // stays contiguous, so [a,b,a,c] gives a:0, b:1, c:2.
            rank.TryAdd(id, rank.Count);
        }

        _topSellerRank = rank;
    }

    private async Task RefreshTopSellersAsync()
    {
        // Serialises the rank order, such as "a,b,c", so that it can be compared after the reload.
        var before = string.Join(',', _topSellerRank.OrderBy(kv => kv.Value).Select(kv => kv.Key));
        await LoadTopSellersAsync();
        var after = string.Join(',', _topSellerRank.OrderBy(kv => kv.Value).Select(kv => kv.Key));
        // Re-filters only when the top-sellers pill is selected and no search is active, because
        // otherwise the visible list does not depend on the rank.
        if (before != after && SelectedCategory is { IsTopSellers: true } && !HasSearch)
        {
            RefreshProducts();
        }
    }

    partial void OnAccountChanged(OpenOrder value) => RebuildAccountLines();

    partial void OnSearchTextChanged(string value)
    {
        RefreshProducts();
        NotifyCatalogLevel();
    }

    /// <summary>Compara dos textos ignorando espacios exteriores y tratando vacío como nulo.</summary>
    internal static bool HasTextChanged(string? a, string? b)
    {
        // Trims both texts and treats blank as null, so " x " equals "x" and "" equals null. The
        // comparison is case-sensitive.
        return !string.Equals(
            string.IsNullOrWhiteSpace(a) ? null : a.Trim(),
            string.IsNullOrWhiteSpace(b) ? null : b.Trim(),
            StringComparison.Ordinal);
    }

    /// <summary>Devuelve el cambio del campo de texto, o nulo si no ha cambiado.</summary>
    internal static FieldChange<string>? TextFieldChange(string? old, string? now)
    {
        var before = string.IsNullOrWhiteSpace(old) ? null : old.Trim();
        var after = string.IsNullOrWhiteSpace(now) ? null : now.Trim();
        // The change carries the trimmed new value, which is null when the field was cleared.
        if (!string.Equals(before, after, StringComparison.Ordinal))
        {
            return new FieldChange<string>(after);
        }

        return null;
    }
}

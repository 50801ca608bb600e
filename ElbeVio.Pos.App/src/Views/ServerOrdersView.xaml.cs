/*
 * Shows four card grids bound to the view model's Restaurant, Call, Bill and Cleaned row
 * collections. OnViewActivated picks up the view model, then applies the stored layout preferences
 * and fills each grid. PopulateGrid keeps the bound collection in the grid's Tag so a later call
 * can unsubscribe from it. Changes to any collection, or a grid's size, lead to card rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using ElbeVio.Pos.App.Controls;
using ElbeVio.Pos.App.Domain;
using ElbeVio.Pos.App.Services;
using ElbeVio.Pos.App.Settings;
using ElbeVio.Pos.App.Themes;
using ElbeVio.Pos.App.ViewModels;
using ElbeVio.Pos.Client.Sync.Models;
using ElbeVio.Pos.Client.Persistence;
using ElbeVio.Pos.Client.Sqlite.Entities;
using Avalonia.Controls.Primitives;
using Avalonia.Threading;

namespace ElbeVio.Pos.App.Views
{
	public partial class ServerOrdersView : UserControl
	{
		/// <summary>
		/// Assigned in OnViewActivated, so the grid and tap handlers depend on that call having run
		/// first.
		/// </summary>
		private IPosViewModel _vm = null!;

		public ServerOrdersView()
		{
			InitializeComponent();
		}

		public void OnViewActivated()
		{
			_vm = DataContext as IPosViewModel ?? new DesignTimePosViewModel();
			ApplyLayoutPrefs();
			RebuildGrids();
		}

		public void ForceRefreshLayout()
		{
			ApplyLayoutPrefs();
			RebuildGrids();

			HeaderRestaurant.NotifyLayoutChanged();
			HeaderCall.NotifyLayoutChanged();
			HeaderBill.NotifyLayoutChanged();
			HeaderCleaned.NotifyLayoutChanged();
		}

		/// <summary>
		/// Walks outward from the pressed element, and the first SavedCardRow whose DataContext is
		/// an OrderRowVM runs the tap command and marks the event handled.
		/// </summary>
		void OnGridCaptureBubble(object? sender, PointerPressedEventArgs e)
		{
			var src = e.Source as Visual;
			if (src?.GetVisualAncestors() is not IEnumerable<Visual> ancestors) return;
			foreach (var ancestor in ancestors)
			{
				if (ancestor is SavedCardRow card && card.DataContext is OrderRowVM row)
				{
					_vm.TapTableCardCommand.Execute(row);
					e.Handled = true;
					return;
				}
			}
		}

		private void ApplyLayoutPrefs()
		{
			var prefs = LayoutPrefsService.Current;
			var rows = prefs.RowCount;
			var colsPerum = prefs.ColsPerum;
			var colsCockta = prefs.ColsCockta;

			void Set(FitGrid grid, int rows, int cols)
			{
				grid.RowCount = rows;
				// Prefs asking for more columns than FitGrid.MaxColumns are capped at MaxColumns.
				grid.ColumnCount = Math.Min(cols, FitGrid.MaxColumns);
			}

			// All four grids share one row count; Restaurant and Cleaned take ColsPerum, while
			// Call and Bill take ColsCockta.
			Set(GridRestaurant, rows, colsPerum);
			Set(GridCall,       rows, colsCockta);
			Set(GridBill,       rows, colsCockta);
			Set(GridCleaned,    rows, colsPerum);

			RefreshLayoutMetrics();
		}

		private void RefreshLayoutMetrics() { }

		private void RebuildGrids()
		{
			PopulateGrid(GridRestaurant, _vm.Restaurant.Rows);
			PopulateGrid(GridCall,       _vm.Call.Rows);
			PopulateGrid(GridBill,       _vm.Bill.Rows);
			PopulateGrid(GridCleaned,    _vm.Cleaned.Rows);
		}

		private void PopulateGrid(FitGrid grid, System.Collections.Generic.IEnumerable<OrderRowVM> rows)
		{
			// Detaches the handler from the collection bound earlier, so repeated populates never
			// stack subscriptions.
			if (grid.Tag is INotifyCollectionChanged oldRows)
				oldRows.CollectionChanged -= OnRowsChanged;

			// A plain sequence is copied into a new ObservableCollection, so later changes to the
			// source do not reach the grid.
			IEnumerable<OrderRowVM> observable = rows is INotifyCollectionChanged
				? rows
				: new ObservableCollection<OrderRowVM>(rows);

			grid.Tag = observable;
			grid.ItemsSource = observable;

			EnsureCardTemplate(grid);

			// Removing before adding keeps exactly one size handler however often the grid is
			// populated.
			grid.SizeChanged -= OnGridSizeChanged;
			grid.SizeChanged += OnGridSizeChanged;

			if (observable is INotifyCollectionChanged notifying)
				notifying.CollectionChanged += OnRowsChanged;
		}

		void OnGridSizeChanged(object? sender, SizeChangedEventArgs e)
		{
			if (sender is FitGrid grid)
				grid.RebuildCards();
		}

		private void EnsureCardTemplate(FitGrid grid)
		{
			var headerText = grid.Name switch
			{
				"GridRestaurant" => "レストラン",
				"GridCall"       => "コール",
				"GridBill"       => "会計",
				"GridCleaned"    => "会計済",
				_                => string.Empty,
			};
			var header = ThemeService.Current.TextOnAccent;

			// Header text and brush are captured now, so a theme change shows only after this runs
			// again.
			grid.CardTemplate = new FuncDataTemplate<OrderRowVM?>((row, _) =>
				new ServerCardView(row!, headerText, header));
		}

		void OnRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			// Queued on the UI thread, and a change in any one collection rebuilds all four grids.
			Dispatcher.UIThread.Post(() =>
			{
				foreach (var grid in new[] { GridRestaurant, GridCall, GridBill, GridCleaned })
					grid.RebuildCards();
			});
		}

		private static FitGrid CreatePagedGrid()
		{
			var grid = new FitGrid
			{
				Background = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0x00FFFFFFu),
			};
			grid.Bind(FitGrid.PagerProperty, new Binding("Pager"));
			return grid;
		}
	}
}

/*
 * Edits conditions over the query's aggregated items and builds HAVING text from them. Two
 * parallel aggregation menus are built, one behind a button and one as a submenu. When either
 * opens, its entries are filtered to the aggregations the SQL dialect supports for the selected
 * item's column type, and the current aggregation is checked. Clicking an entry sets that
 * aggregation on the selected item. TryGenerateHaving writes the edited tree into gbo() and
 * briefly switches its condition type to Visual so gbu() can render it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Queries;

namespace App.Views
{
	internal sealed class AggregationConditionEditor : ConditionEditorBase
	{
		private dje_z6K26CNSTRE3KBH3GXYGR5TSEUBPA_ejd aggregationButton;

		private ContextMenu aggregationContextMenu;

		private MenuItem aggregationMenuItem;

		public AggregationConditionEditor()
		{
			// The value loader and its cancel counterpart are handed over before the menus are
			// built.
			rxs(new Func<ConditionToken, bool, Task<Dataset>>(GetConditionValuesAsync2));
			rxu(CancelConditionValues);
			InitializeAggregationMenus();
		}

		public override bool IsAggregationAvailable()
		{
			// Requires a non-empty gbm whose HasAggregations is true.
			return !CollectionUtil.IsListNullOrEmpty(gbm) && gbm.HasAggregations;
		}

		public override bool HasItems()
		{
			return !CollectionUtil.IsListNullOrEmpty(gbm);
		}

		public override bool IsAggregatedItem(QueryBuilderItem e)
		{
			return e != null && e.HasAggregation;
		}

		public override void RefreshAfterAdd()
		{
			// Both the base refresh and gbx() run only when rxv() returns true.
			if (rxv())
			{
				base.RefreshAfterAdd();
				gbx();
			}
		}

		public override void RefreshAfterRemove()
		{
			if (rxw())
			{
				base.RefreshAfterRemove();
				gbx();
			}
		}

		public override void SelectMatchingColumn(QueryBuilderItem e)
		{
			// With no Root in the tree yet, only the given item's column goes to rvt.pgr, and the
			// aggregated list below is never built.
			if (rwz().Root == null && e != null)
			{
				ConditionColumn pga = e.ToConditionColumn(updateFunctionTypes: true);
				rvt.pgr(pga);
				return;
			}
			// Only aggregated items are offered as columns here, unlike BuildColumnLookup, which
			// takes every item.
			List<ConditionColumn> list = gbm
				.Where((QueryBuilderItem e2) => e2.HasAggregation)
				.Select((QueryBuilderItem e2) => e2.ToConditionColumn(updateFunctionTypes: true)).ToList();
			if (e != null)
			{
				// A match needs both the name and the expression flag. For example, an Expression
				// item named Total matches only a column Total whose IsExpression is true.
				// SingleOrDefault throws if two columns match both.
				ConditionColumn conditionColumn = list.SingleOrDefault((ConditionColumn _e) => _e.Name == e.Name && _e.IsExpression == (e.Type == SqlSelectItemType.Expression));
				if (conditionColumn != null)
				{
					conditionColumn.IsSelected = true;
				}
			}
			else if (CollectionHelper.beb<ConditionColumn>(list))
			{
				list[0].IsSelected = true;
			}
			rvt.pgp(list);
		}

		public override ConditionColumn __n100b5edfd5cd57fa29656cff(QueryBuilderItem e)
		{
			return e.ToConditionColumn(updateFunctionTypes: true);
		}

		public override void SetConditionValue(QueryBuilderItem e, string s, bool v)
		{
			rvt.pho(e.ToConditionColumn(updateFunctionTypes: true), s, v);
		}

		public override async Task<Dataset> GetConditionValuesAsync2(ConditionToken e, bool s)
		{
			// Returns null when either gbu() or gbo() is null.
			if (gbu() != null && gbo() != null)
			{
				try
				{
					return await gbu().GetConditionValuesAsync(gbo(), e, s, true, gbq().Parameters, rwl());
				}
				catch (OperationCanceledException)
				{
				}
			}
			// Also reached after a cancellation, which is swallowed, so callers see null rather
			// than an exception.
			return null;
		}

		public override void CancelConditionValues()
		{
			gbu().CancelGetConditionValues();
		}

		public bool TryGenerateHaving(out string e)
		{
			// e stays empty on every false path, including a throw from GenerateHaving.
			e = string.Empty;
			if (gbu() == null || gbo() == null)
			{
				return false;
			}
			try
			{
				// The caller's condition type is saved and forced to Visual so generation uses the
				// tree assigned next. The finally block restores it even on a throw, but
				// HavingConditionTree keeps the new tree.
				QueryConditionType havingConditionType = gbo().HavingConditionType;
				gbo().HavingConditionType = QueryConditionType.Visual;
				try
				{
					gbo().HavingConditionTree = rwz();
					e = gbu().GenerateHaving(gbo(), gbq().Parameters, rwl(), includeNewLines: false);
				}
				finally
				{
					gbo().HavingConditionType = havingConditionType;
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		protected override Dictionary<Tuple<string, bool>, ConditionColumn> BuildColumnLookup()
		{
			// Keys pair Name with an is-expression flag, so a column and an expression of the same
			// name coexist. A repeated pair makes Add throw.
			Dictionary<Tuple<string, bool>, ConditionColumn> dictionary = new Dictionary<Tuple<string, bool>, ConditionColumn>();
			if (!CollectionUtil.IsListNullOrEmpty(gbm))
			{
				foreach (QueryBuilderItem builderItem in gbm)
				{
					ConditionColumn item = builderItem.ToConditionColumn(updateFunctionTypes: true);
					dictionary.Add(new Tuple<string, bool>(builderItem.Name, builderItem.Type == SqlSelectItemType.Expression), item);
				}
			}
			return dictionary;
		}

		public override ConditionColumn ConvertDragObject(IConditionColumnDragObject e)
		{
			// Throws InvalidCastException if the drag object is not a QueryBuilderItem.
			return ((QueryBuilderItem)e).ToConditionColumn(updateFunctionTypes: true);
		}

		private void InitializeAggregationMenus()
		{
			aggregationContextMenu = new ContextMenu();
			// The context menu and the submenu share one open handler, so both are refreshed the
			// same way.
			aggregationContextMenu.Opened += OnAggregationMenuOpened;
			aggregationMenuItem = ControlFactory.dce(ResourceStrings.bcp(1620480780), null, null, null);
			aggregationMenuItem.SubmenuOpened += OnAggregationMenuOpened;
			AddAggregationMenuItem(ResourceStrings.bcp(1620480828), SqlAggregationType.None);
			// The separator after None is added to both menus, matching the order
			// AddAggregationMenuItem keeps.
			aggregationContextMenu.Items.Add(new Separator());
			aggregationMenuItem.Items.Add(new Separator());
			AddAggregationMenuItem(ResourceStrings.bcp(1620329825), SqlAggregationType.Count);
			AddAggregationMenuItem(ResourceStrings.bcp(1620360507), SqlAggregationType.Sum);
			AddAggregationMenuItem(ResourceStrings.bcp(1620483282), SqlAggregationType.Min);
			AddAggregationMenuItem(ResourceStrings.bcp(1620483271), SqlAggregationType.Max);
			AddAggregationMenuItem(ResourceStrings.bcp(1620483325), SqlAggregationType.Average);
			AddAggregationMenuItem(ResourceStrings.bcp(1620483307), SqlAggregationType.CountDistinct);
			aggregationButton = new dje_z6K26CNSTRE3KBH3GXYGR5TSEUBPA_ejd
			{
				Text = ResourceStrings.bcp(1620480780),
				Image = ImageResources.inb(ResourceStrings.bcp(1620483301)),
				dje_zA2UZ8LX8_ejd = aggregationContextMenu,
				Height = 25.0,
				dje_zHCCV5E2G4PZTJYQ_ejd = 16.0,
				dje_zTEBHLFUJQMWP9T2_ejd = 16.0,
				dje_zXMJDZHED97LXAUQ_ejd = 2,
				dje_zRH3UUS3R_ejd = 2
			};
			rwy(aggregationButton, 1);
			rwv(aggregationMenuItem, newGroup: true);
		}

		private void AddAggregationMenuItem(string e, SqlAggregationType s)
		{
			// Two distinct MenuItem objects are needed because a WPF element can sit in only one
			// items collection. Both come from the same text and s, since later handlers read the
			// type back from each item's Tag.
			MenuItem menuItem = ControlFactory.dce(e, OnAggregationMenuItemClick, s, null);
			aggregationContextMenu.Items.Add(menuItem);
			MenuItem menuItem2 = ControlFactory.dce(e, OnAggregationMenuItemClick, s, null);
			aggregationMenuItem.Items.Add(menuItem2);
		}

		private void OnAggregationMenuOpened(object e, RoutedEventArgs s)
		{
			// Without a dialect, entries keep their earlier visibility and check marks.
			if (gbu() != null && gbu().SqlDialect != null)
			{
				QueryBuilderItem queryBuilderItem = GetSelectedQueryBuilderItem();
				SqlAggregationType[] supportedAggregations = gbu().SqlDialect.GetSupportedAggregations(queryBuilderItem.ColumnType);
				UpdateAggregationItems(aggregationContextMenu.Items, supportedAggregations, queryBuilderItem.Aggregation);
				UpdateAggregationItems(aggregationMenuItem.Items, supportedAggregations, queryBuilderItem.Aggregation);
			}
		}

		private void UpdateAggregationItems(ItemCollection e, SqlAggregationType[] s, SqlAggregationType v)
		{
			// OfType skips the separators.
			foreach (MenuItem item in e.OfType<MenuItem>())
			{
				SqlAggregationType val = (SqlAggregationType)item.Tag;
				// None is never hidden, so removing an aggregation is always offered. For example,
				// with supported {Count, Sum}, Min, Max, Average and CountDistinct are hidden.
				if (val != SqlAggregationType.None)
				{
					WpfUtil.SetVisibility(s.Contains(val), item);
				}
				item.IsChecked = v == val;
			}
		}

		private bool IsSelectedItemIncluded()
		{
			return GetSelectedQueryBuilderItem() != null && GetSelectedQueryBuilderItem().IsIncluded;
		}

		private QueryBuilderItem GetSelectedQueryBuilderItem()
		{
			// Returns null when gbm, rvt.pgm() or its Column is missing.
			if (gbm == null || rvt.pgm() == null || rvt.pgm().Column == null)
			{
				return null;
			}
			// The lookup method follows the expression flag, mirroring the name-and-flag key used
			// elsewhere.
			if (!rvt.pgm().Column.IsExpression)
			{
				return gbm.hot(rvt.pgm().Column.Name);
			}
			return gbm.hou(rvt.pgm().Column.Name);
		}

		private void OnAggregationMenuItemClick(object e, RoutedEventArgs s)
		{
			// Clicks do nothing unless a selected item exists and is included.
			if (IsSelectedItemIncluded())
			{
				QueryBuilderItem queryBuilderItem = GetSelectedQueryBuilderItem();
				if (queryBuilderItem != null)
				{
					SqlAggregationType aggregation = (SqlAggregationType)((MenuItem)e).Tag;
					queryBuilderItem.Aggregation = aggregation;
				}
			}
		}

		public override void __n51513a51dedc85a613042c51()
		{
			base.__n51513a51dedc85a613042c51();
			// Runs after the base update. The button and submenu are enabled only for an included
			// selected item.
			WpfUtil.EnableControls(IsSelectedItemIncluded(), aggregationButton, aggregationMenuItem);
		}
	}
}

/*
 * A user control that keeps an editable list of catalog state rules as CatalogRuleItem objects in
 * an observable collection. LoadRules turns CatalogStateRule objects into items and looks up each
 * meaning key in a dictionary of meanings to get a display name and color. RefreshMeanings repeats
 * that lookup when the meanings change. The add, edit, delete and list-edit handlers change the
 * collection through dialogs, rebind the list and raise RulesChanged. GetRules converts the items
 * back and keeps only predicate, value and meaning key, so display name and color are never
 * carried into the rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Morph.Wpf.Common.Controls;
using System.Windows.Media;

using Morph.Wpf.Common.Utils;
using Morph.CSContracts.ExtendedTypes;
using Morph.CSContracts;
using Morph.CSContracts.Exceptions;
using Morph.Server.Sdk.Helper;
using Morph.CSContracts.ErrorHandling;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Util;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Results;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Web;

namespace Views
{
	internal sealed class CatalogStateRulesEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
	{

		#region Private Members


		/// <summary>
		/// The last meanings dictionary received. LoadRules keeps the previous one when passed
		/// null, while RefreshMeanings replaces it even with null.
		/// </summary>
		private System.Collections.Generic.IReadOnlyDictionary<string, global::Morph.CSContracts.Catalog.CatalogStateMeaning> stateMeanings;

		#endregion Private Members


		#region Rule Items


		/// <summary>
		/// Serves as the ItemsSource of RulesItemsControl and is also passed to
		/// ListEditorDialog.iaa.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<CatalogRuleItem> ruleItems = new System.Collections.ObjectModel.ObservableCollection<CatalogRuleItem>();

		#endregion Rule Items


		#region Constructors
		public CatalogStateRulesEditor()
		{
			this.InitializeComponent();
		}
		
		#endregion Constructors


		#region Private Buttons Functions
		/// <summary>
		/// The dialog is opened with no existing item. The result of sfd is added only when
		/// ShowDialog returns true and sfd is non-null. A null dialog result counts as false, and
		/// cancelling leaves both the list and RulesChanged untouched.
		/// </summary>
		private void dje_zNQKG8PLYT2EX2H422ZTEC_ejd(object b, System.Windows.RoutedEventArgs d)
		{
			CatalogRuleDialog c = new CatalogRuleDialog(null);
			if (c.ShowDialog().GetValueOrDefault() && c.sfd() != null)
			{
				this.ruleItems.Add(c.sfd());
				this.RefreshList();
				this.OnRulesChanged(new System.EventArgs());
			}
		}

		/// <summary>
		/// The clicked button's Tag holds the item to edit. The dialog's result replaces the item
		/// at the same index, so the order is kept. If IndexOf gives -1, or the dialog is
		/// cancelled, nothing changes.
		/// </summary>
		private void dje_z39KP9F74DGKCH2ZH4FHTX_ejd(object b, System.Windows.RoutedEventArgs d)
		{
			global::System.Windows.Controls.Button c = b as global::System.Windows.Controls.Button;
			if ((object)c != null)
			{
				CatalogRuleItem ruleItem = c.Tag as CatalogRuleItem;
				if (ruleItem != null)
				{
					int num = this.ruleItems.IndexOf(ruleItem);
					if (num >= 0)
					{
						CatalogRuleDialog d2 = new CatalogRuleDialog(ruleItem);
						if (d2.ShowDialog().GetValueOrDefault() && d2.sfd() != null)
						{
							this.ruleItems[num] = d2.sfd();
							this.RefreshList();
							this.OnRulesChanged(new System.EventArgs());
						}
					}
				}
			}
		}

		/// <summary>
		/// The item is taken from the button's Tag and removed without asking. RulesChanged is
		/// raised even when Remove finds nothing, because its result is not checked.
		/// </summary>
		private void dje_zFWJ36BACJ7WUV4LZ4FTDD_ejd(object b, System.Windows.RoutedEventArgs d)
		{
			global::System.Windows.Controls.Button c = b as global::System.Windows.Controls.Button;
			if ((object)c != null)
			{
				CatalogRuleItem ruleItem = c.Tag as CatalogRuleItem;
				if (ruleItem != null)
				{
					this.ruleItems.Remove(ruleItem);
					this.RefreshList();
					this.OnRulesChanged(new System.EventArgs());
				}
			}
		}

		/// <summary>
		/// RulesChanged is raised only when iaa returns true.
		/// </summary>
		private void dje_zVLCTNF5LXYH66MQ_ejd(object b, System.Windows.RoutedEventArgs d)
		{
			if (ListEditorDialog<CatalogRuleItem>.iaa(this.ruleItems, LocalizedText.htr(-1439005845), null, LocalizedText.htr(-1439005831), null, null, global::System.Windows.Window.GetWindow(this)))
			{
				this.OnRulesChanged(new System.EventArgs());
			}
		}

		#endregion Private Buttons Functions


		#region Private Functions
		/// <summary>
		/// Setting ItemsSource to null and then back makes the ItemsControl rebuild its items.
		/// ObservableCollection reports only additions, removals and replacements, so changes to an
		/// item's own properties, as in RefreshMeanings, would otherwise not show.
		/// </summary>
		private void RefreshList()
		{
			this.RulesItemsControl.ItemsSource = null;
			this.RulesItemsControl.ItemsSource = this.ruleItems;
			this.UpdateVisibility();
		}

		/// <summary>
		/// With zero items the rules panel is hidden and the empty grid is shown. The move button
		/// is enabled only from two items up, so a single rule leaves it disabled.
		/// </summary>
		private void UpdateVisibility()
		{
			bool flag = this.ruleItems.Count > 0;
			global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(flag, new global::System.Windows.UIElement[]
			{
				this.RulesPanel
			});
			global::Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!flag, new global::System.Windows.UIElement[]
			{
				this.NoRulesGrid
			});
			global::Morph.Wpf.Common.Utils.WpfUtil.EnableControls(this.ruleItems.Count > 1, new global::System.Windows.UIElement[]
			{
				this.MoveButton
			});
		}

		#endregion Private Functions


		#region Public Functions
		/// <summary>
		/// The list is cleared even when b is null or empty. The lookup is skipped when no
		/// dictionary is held or the key is empty. A null Value becomes an empty string. The
		/// display name falls back to the key when the meaning or its DisplayName is missing: key
		/// "x" with no entry gives display "x" and a null color.
		/// </summary>
		public void LoadRules(System.Collections.Generic.List<global::Morph.CSContracts.Catalog.CatalogStateRule> b, System.Collections.Generic.IReadOnlyDictionary<string, global::Morph.CSContracts.Catalog.CatalogStateMeaning> d)
		{
			if (d != null)
			{
				this.stateMeanings = d;
			}
			this.ruleItems.Clear();
			if (!global::Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(b))
			{
				foreach (global::Morph.CSContracts.Catalog.CatalogStateRule catalogStateRule in b)
				{
					global::Morph.CSContracts.Catalog.CatalogStateMeaning catalogStateMeaning = null;
					if (this.stateMeanings != null && !string.IsNullOrEmpty(catalogStateRule.MeaningKey))
					{
						this.stateMeanings.TryGetValue(catalogStateRule.MeaningKey, out catalogStateMeaning);
					}
					this.ruleItems.Add(new CatalogRuleItem
					{
						Predicate = catalogStateRule.Predicate,
						Value = (catalogStateRule.Value ?? string.Empty),
						MeaningKey = catalogStateRule.MeaningKey,
						MeaningDisplayName = ((catalogStateMeaning != null) ? catalogStateMeaning.DisplayName : null) ?? catalogStateRule.MeaningKey,
						MeaningColor = ((catalogStateMeaning != null) ? catalogStateMeaning.Color : null)
					});
				}
			}
			this.RefreshList();
		}

		/// <summary>
		/// The dictionary is stored first, even when null. Returning early when there are no items
		/// or no dictionary leaves the existing display fields as they were and skips RefreshList.
		/// Unlike LoadRules, a found meaning's DisplayName is used even when it is null, with no
		/// fallback to the key.
		/// </summary>
		public void RefreshMeanings(System.Collections.Generic.IReadOnlyDictionary<string, global::Morph.CSContracts.Catalog.CatalogStateMeaning> b)
		{
			this.stateMeanings = b;
			if (this.ruleItems.Count == 0 || this.stateMeanings == null)
			{
				return;
			}
			foreach (CatalogRuleItem ruleItem in this.ruleItems)
			{
				global::Morph.CSContracts.Catalog.CatalogStateMeaning catalogStateMeaning;
				if (!string.IsNullOrEmpty(ruleItem.MeaningKey) && this.stateMeanings.TryGetValue(ruleItem.MeaningKey, out catalogStateMeaning))
				{
					ruleItem.MeaningDisplayName = catalogStateMeaning.DisplayName;
					ruleItem.MeaningColor = catalogStateMeaning.Color;
				}
				else
				{
					ruleItem.MeaningDisplayName = ruleItem.MeaningKey;
					ruleItem.MeaningColor = null;
				}
			}
			this.RefreshList();
		}

		/// <summary>
		/// ToList builds a new list, so adding to or removing from it does not touch the editor,
		/// but the items themselves are shared.
		/// </summary>
		public System.Collections.Generic.List<CatalogRuleItem> GetRuleItems()
		{
			return this.ruleItems.ToList<CatalogRuleItem>();
		}

		/// <summary>
		/// New CatalogStateRule objects are built from predicate, value and meaning key only.
		/// </summary>
		public System.Collections.Generic.List<global::Morph.CSContracts.Catalog.CatalogStateRule> GetRules()
		{
			return (from gsr in this.ruleItems
					select new global::Morph.CSContracts.Catalog.CatalogStateRule
					{
						Predicate = gsr.Predicate,
						Value = gsr.Value,
						MeaningKey = gsr.MeaningKey
					}).ToList<global::Morph.CSContracts.Catalog.CatalogStateRule>();
		}

		#endregion Public Functions


		#region Events
		public event System.EventHandler RulesChanged;

		protected void OnRulesChanged(System.EventArgs b)
		{
			// The handler is copied to a local first, so the null check and the call use the same
			// delegate.
			EventHandler eventHandler = this.RulesChanged;
			if (eventHandler != null)
			{
				eventHandler(this, b);
			}
		}

		#endregion Events

		#region XAML generated Code
		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
				return;
			}
			this._contentLoaded = true;
			System.Uri resourceLocator = new System.Uri(LocalizedText.htr(-1439005867), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
		internal System.Delegate CreateEventDelegate(global::System.Type b, string d)
		{
			return global::System.Delegate.CreateDelegate(b, this, d);
		}

		[global::System.Diagnostics.DebuggerNonUserCode]
		[global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.12.0")]
		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
		void global::System.Windows.Markup.IComponentConnector.Connect(int b, object d)
		{
			// Markup ids 1 to 4 go to the matching fields. Any other id only sets _contentLoaded.
			switch (b)
			{
			case 1:
				this.NoRulesGrid = (global::System.Windows.Controls.Grid)d;
				return;
			case 2:
				this.RulesPanel = (global::System.Windows.Controls.DockPanel)d;
				return;
			case 3:
				this.MoveButton = (global::Morph.Controls.ImageButton)d;
				return;
			case 4:
				this.RulesItemsControl = (global::System.Windows.Controls.ItemsControl)d;
				return;
			}
			this._contentLoaded = true;
		}

		internal global::System.Windows.Controls.Grid NoRulesGrid;

		internal global::System.Windows.Controls.DockPanel RulesPanel;

		internal global::Morph.Controls.ImageButton MoveButton;

		private global::System.Windows.Controls.ItemsControl RulesItemsControl;

		private bool _contentLoaded;
		#endregion XAML generated Code
	}
}

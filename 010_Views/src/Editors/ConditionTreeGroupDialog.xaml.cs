using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;

namespace Editors
{
	internal sealed class ConditionSelectionDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector
	{
		private ConditionGroup condition_group;
		private List<ConditionTreeItem> items;
		private ConditionGroupType group_by = ConditionGroupType.And;

		internal ListSelectorControl ConditionList;
		internal Button SelectAllButton;
		internal Button AndButton;
		internal Button OrButton;

		private bool _contentLoaded;

		public ConditionSelectionDialog()
		{
			InitializeComponent();
			this.Loaded += RuleGroupDialog_Loaded;
		}

		/// <summary>
		/// Gets the condition group.
		/// </summary>
		/// <returns>The condition group.</returns>
		public ConditionGroup GetConditionGroup()
		{
			return this.condition_group;
		}

		/// <summary>
		/// Sets the condition group.
		/// </summary>
		/// <param name="value">The condition group.</param>
		public void SetConditionGroup(ConditionGroup value)
		{
			this.condition_group = value;
		}

		/// <summary>
		/// Gets the items.
		/// </summary>
		/// <returns>The items.</returns>
		public List<ConditionTreeItem> GetConditionItems()
		{
			return this.items;
		}

		/// <summary>
		/// Sets the items.
		/// </summary>
		/// <param name="value">The items.</param>
		public void SetConditionItems(List<ConditionTreeItem> value)
		{
			this.items = value;
		}

		/// <summary>
		/// Gets the group type.
		/// </summary>
		/// <returns>The group type.</returns>
		public ConditionGroupType GetGroupType()
		{
			return this.group_by;
		}

		/// <summary>
		/// Sets the group type.
		/// </summary>
		/// <param name="value">The group type.</param>
		public void SetGroupType(ConditionGroupType value)
		{
			this.group_by = value;
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Window.Initialized" /> event.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			this.SizeToContent = System.Windows.SizeToContent.Manual;
			this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
		}

		/// <summary>
		/// Handles the Loaded event of the dialog.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void RuleGroupDialog_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				//  disable this dialog's minimize and maximize buttons
				WpfUtil.RemoveWindowMinimizeButton(this);
				WpfUtil.RemoveWindowMaximizeButton(this);

				if (this.GetConditionGroup() != null)
				{
					this.ConditionList.SetUnselectedItems(this.GetConditionGroup().Items.Select(i => i.DisplayName));
				}

				if (this.GetConditionItems() != null)
				{
					this.ConditionList.SetSelectedIndeces(new List<int>(this.GetConditionItems().Select(i => this.GetConditionGroup().Items.IndexOf(i))));
				}
			}
			catch (Exception ex)
			{
				this.HandleException(ex, null);
			}
		}

		/// <summary>
		/// Handles the click event of the And button.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void RuleGroupDialog_ButtonAnd(object sender, RoutedEventArgs e)
		{
			try
			{
				SetItemsBasedOnGroupBy(ConditionGroupType.And);
			}
			catch (Exception ex)
			{
				this.HandleException(ex, null);
			}
		}

		/// <summary>
		/// Handles the click event of the Or button.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void RuleGroupDialog_ButtonOr(object sender, RoutedEventArgs e)
		{
			try
			{
				SetItemsBasedOnGroupBy(ConditionGroupType.Or);
			}
			catch (Exception ex)
			{
				this.HandleException(ex, null);
			}
		}

		/// <summary>
		/// Sets the items based on group by.
		/// </summary>
		/// <param name="group_type">Type of the group.</param>
		private void SetItemsBasedOnGroupBy(ConditionGroupType group_type)
		{
			this.SetGroupType(group_type);

			if (this.ConditionList.GetSelected().Count < 2)
			{
				this.ConditionList.FocusList();
				MessageDialog.ShowInfoMessage(Msgs.RULE_GROUP_REQ_2_ITEMS, this);
				return;
			}

			if (this.ConditionList.GetSelected().Count == this.GetConditionGroup().Items.Count)
			{
				this.ConditionList.FocusList();
				MessageDialog.ShowInfoMessage(string.Format(Msgs.RULE_GROUP_REQ_ITEMS, EnumUtil.GetEnumDescription(this.GetGroupType())), this);
				return;
			}

			//  load the selected items
			this.SetConditionItems(new List<ConditionTreeItem>());
			foreach (int group_item_i in this.ConditionList.GetSelected())
			{
				this.GetConditionItems().Add(this.GetConditionGroup().Items[group_item_i]);
			}

			this.DialogResult = true;
		}

		/// <summary>
		/// Creates the dialog and shows it 'modal'.
		/// </summary>
		/// <param name="rule_group">The condition group.</param>
		/// <param name="items">The items.</param>
		/// <param name="group_by">The group type.</param>
		/// <param name="owner">The owner.</param>
		/// <returns></returns>
		public static bool TrySelectConditions(ConditionGroup rule_group, ref List<ConditionTreeItem> items, out ConditionGroupType group_by, Window owner)
		{
			ConditionSelectionDialog crf = new ConditionSelectionDialog();
			crf.SetConditionGroup(rule_group);
			crf.SetConditionItems(items);
			crf.Owner = owner;
			group_by = ConditionGroupType.And;
			bool success = crf.ShowDialog().Value;
			if (success)
			{
				group_by = crf.GetGroupType();
				items = crf.GetConditionItems();
			}

			return success;
		}

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/Morph;component/win/misc/ruleformfieldscombinedialog.xaml", System.UriKind.Relative);

			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		internal System.Delegate CreateDelegate(System.Type delegateType, string handler)
		{
			return System.Delegate.CreateDelegate(delegateType, this, handler);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					this.ConditionList = ((ListSelectorControl)(target));
					return;
				case 2:
					this.SelectAllButton = ((System.Windows.Controls.Button)(target));
					return;
				case 3:
					this.AndButton = ((System.Windows.Controls.Button)(target));
					this.AndButton.Click += new System.Windows.RoutedEventHandler(this.RuleGroupDialog_ButtonAnd);
					return;
				case 4:
					this.OrButton = ((System.Windows.Controls.Button)(target));
					this.OrButton.Click += new System.Windows.RoutedEventHandler(this.RuleGroupDialog_ButtonOr);
					return;
				default:
					this._contentLoaded = true;
					return;
			}
		}
	}
}

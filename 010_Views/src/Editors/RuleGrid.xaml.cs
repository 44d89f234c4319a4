using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Parameters;

namespace Editors
{
	internal sealed class RuleEditor : UserControl, System.Windows.Markup.IComponentConnector
	{
		private MetaDataset meta_dataset = null;
		private string convertFieldName = Msgs.RULE_GRID_DEFAULT_ITEM_LABEL;
		private ParameterScope parameter_ref;
		private string prefix = string.Empty;
		private IEnumerable<string> parameter_collection_foreach_member_names = null;
		private Func<string, ParameterBase> get_foreach_member_parameter_func = null;
		private bool allow_editing = true;
		private DropIndicatorAdorner drop_indicator;
		private bool is_drag_over;

		internal System.Windows.Controls.ItemsControl RuleList;
		internal ActionButton ValueBox;

		private bool _contentLoaded;

		public RuleEditor()
		{
			InitializeComponent();
			this.RuleList.ItemContainerGenerator.StatusChanged += new EventHandler(icResult_ItemContainerGenerator_StatusChanged);
			((INotifyCollectionChanged)this.RuleList.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(RuleGrid_CollectionChanged);
		}

		void icResult_ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			if (RuleList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				foreach (Rule rule in RuleList.Items)
				{
					RuleItemControl rule_row = WpfUtil.FindItemControl<RuleItemControl>(RuleList, rule, this.Name, true);

					if (rule_row != null)
					{
						if (MetaDataset.IsCalculated(this.meta_dataset) && this.Mode == ParameterScope.SQLCalculated)
						{
							rule_row.SetMetaDataset(this.meta_dataset);
						}

						rule_row.SetFieldNames(this.GetFieldNames());
						rule_row.SetPrefix(this.GetPrefix());
						rule_row.SetAllowEditing(this.AllowEditing);
						rule_row.SetParameterFactory(this.GetParameterFactory());
						rule_row.SetMode(this.Mode);
						rule_row.SetItemLabel(this.ItemLabel);
					}
				}

				this.RecalcStackButtons();
			}
		}

		void RuleGrid_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			this.RaiseItemsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Handles the add click event of a rule row.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void RuleGrid_AddClicked(object sender, RoutedEventArgs e)
		{
			Rule new_rule = new Rule();
			this.GetRules().Add(new_rule);
			WpfUtil.ScrollToItem(this.RuleList, new_rule);
			this.RaiseRulesChanged(EventArgs.Empty);
		}

		void RuleRow_RuleCollectionChanged(object sender, EventArgs e)
		{
			this.RaiseItemsChanged(EventArgs.Empty);
		}

		void RuleRow_RemoveRuleClicked(object sender, EventArgs e)
		{
			RuleItemControl rule_row = (RuleItemControl)sender;

			this.GetRules().Remove(rule_row.Rule);
			this.RecalcStackButtons();
			this.RaiseRulesChanged(EventArgs.Empty);
		}

		void RuleRow_MoveUpRuleClicked(object sender, EventArgs e)
		{
			RuleItemControl rule_row = (RuleItemControl)sender;

			if (this.GetRules().MoveUp(rule_row.Rule))
			{
				this.RecalcStackButtons();
			}
		}

		void RuleRow_MoveDownRuleClicked(object sender, EventArgs e)
		{
			RuleItemControl rule_row = (RuleItemControl)sender;

			if (this.GetRules().MoveDown(rule_row.Rule))
			{
				this.RecalcStackButtons();
			}
		}

		/// <summary>
		/// Recalcs the stack buttons.
		/// </summary>
		private void RecalcStackButtons()
		{
			foreach (var rule in this.RuleList.Items)
			{
				RuleItemControl rule_row = WpfUtil.FindItemControl<RuleItemControl>(RuleList, rule, this.Name, true);
				bool isFirst = rule == this.RuleList.Items[0];
				bool isLast = rule == this.RuleList.Items[this.RuleList.Items.Count - 1];
				bool isOnly = this.RuleList.Items.Count == 1;
				if (rule_row != null)
				{
					rule_row.RecalcStackButtons(isFirst, isLast, isOnly);
				}
			}
		}

		/// <summary>
		/// Sets the meta dataset - used for calculated rules, hence is optional otherwise.
		/// </summary>
		/// <param name="dataset">The dataset.</param>
		public void SetMetaDataset(MetaDataset dataset)
		{
			this.meta_dataset = dataset;
			this.ValueBox.IsEnabled = MetaDataset.IsCalculated(this.meta_dataset);
		}

		/// <summary>
		/// Scrolls to the first rule.
		/// </summary>
		public void FocusFirstRule()
		{
			ItemsControlHelper.ScrollToItem(this.RuleList, this.GetRules().First(), this.Name);
		}

		/// <summary>
		/// Validates the rules.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <returns></returns>
		public bool ValidateRules(Action action)
		{
			if (this.RequireRules == true && CollectionUtil.IsListNullOrEmpty(this.GetRules()))
			{
				if (action != null)
				{
					action();
				}

				this.ValueBox.Focus();
				MessageDialog.ShowInfoMessage(Msgs.RULE_GRID_AT_LEAST_ONE_NEEDED, this);
				return false;
			}

			if (this.GetRules() == null)
			{
				return true;
			}

			foreach (Rule rule in this.GetRules())
			{
				if (string.IsNullOrWhiteSpace(rule.If))
				{
					if (action != null)
					{
						action();
					}

					ItemsControlHelper.ScrollToItem(this.RuleList, rule, "txtBlockIf");
					MessageDialog.ShowInfoMessage(Msgs.RULE_EXPRESSION_IS_EMPTY, this);
					return false;
				}

				if (string.Compare(rule.If, rule.Then.Value, false) == 0 && rule.Then.Type == TypifiedExpressionType.Literal)
				{
					if (action != null)
					{
						action();
					}

					ItemsControlHelper.ScrollToItem(this.RuleList, rule, "txtBlockIf");
					MessageDialog.ShowInfoMessage(Msgs.RULE_EXPRESSION_CANNOT_BE_THEN + this.ItemLabel.ToUpper() + Msgs.RULE_EXPRESSION_CANNOT_BE_APPEND, this);
					return false;
				}
			}

			RuleCollection duplicates = this.GetRules().GetDuplicates();
			if (!CollectionUtil.IsListNullOrEmpty(duplicates))
			{
				string message = string.Format(Msgs.RULE_GRID_DUPLICATE_RULES, duplicates.Count == 1 ? Msgs.RULE_GRID_DUPLICATE_RULE_SINGLE : Msgs.RULE_GRID_DUPLICATE_RULE_PLURAL, duplicates.ToCommaDelimitedString());

				if (action != null)
				{
					action();
				}

				ItemsControlHelper.ScrollToItem(this.RuleList, this.GetRules().First(r => r.If == duplicates[0].If), "txtBlockIf");
				MessageDialog.ShowInfoMessage(message, this);
				return false;
			}

			return true;
		}

		#region Properties

		/// <summary>
		/// Gets the rule collection.
		/// </summary>
		/// <returns></returns>
		public RuleCollection GetRules()
		{
			return (RuleCollection)(this.RuleList.ItemsSource);
		}

		/// <summary>
		/// Sets the rule collection.
		/// </summary>
		/// <param name="collection">The collection.</param>
		public void SetRules(RuleCollection collection)
		{
			//  this is a trick we are using to handle problems with bindings not getting refreshed
			this.RuleList.ItemsSource = null;
			this.RuleList.ItemsSource = collection;
		}

		/// <summary>
		/// Gets or sets the text of the value box.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get { return this.ValueBox.Text; }
			set { this.ValueBox.Text = value; }
		}

		/// <summary>
		/// Gets or sets the label of the converted item.
		/// </summary>
		/// <value>The label.</value>
		public string ItemLabel
		{
			get { return this.convertFieldName; }
			set { this.convertFieldName = value; }
		}

		/// <summary>
		/// Gets or sets the mode.
		/// </summary>
		/// <value>The mode.</value>
		public ParameterScope Mode
		{
			get { return this.parameter_ref; }
			set { this.parameter_ref = value; }
		}

		/// <summary>
		/// Gets the prefix.
		/// </summary>
		/// <returns></returns>
		public string GetPrefix()
		{
			return this.prefix;
		}

		/// <summary>
		/// Sets the prefix.
		/// </summary>
		/// <param name="value">The prefix.</param>
		public void SetPrefix(string value)
		{
			this.prefix = value;
		}

		public bool RequireRules
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the field names.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> GetFieldNames()
		{
			return this.parameter_collection_foreach_member_names;
		}

		/// <summary>
		/// Sets the field names and passes them to the generated rule rows.
		/// </summary>
		/// <param name="value">The field names.</param>
		public void SetFieldNames(IEnumerable<string> value)
		{
			this.parameter_collection_foreach_member_names = value;

			if (RuleList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				foreach (Rule rule in RuleList.Items)
				{
					RuleItemControl rule_row = WpfUtil.FindItemControl<RuleItemControl>(RuleList, rule, this.Name, true);

					if (rule_row != null)
					{
						rule_row.SetFieldNames(this.parameter_collection_foreach_member_names);
					}
				}
			}
		}

		/// <summary>
		/// Gets the parameter factory.
		/// </summary>
		/// <returns></returns>
		public Func<string, ParameterBase> GetParameterFactory()
		{
			return this.get_foreach_member_parameter_func;
		}

		/// <summary>
		/// Sets the parameter factory and passes it to the generated rule rows.
		/// </summary>
		/// <param name="value">The parameter factory.</param>
		public void SetParameterFactory(Func<string, ParameterBase> value)
		{
			this.get_foreach_member_parameter_func = value;

			if (RuleList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				foreach (Rule rule in RuleList.Items)
				{
					RuleItemControl rule_row = WpfUtil.FindItemControl<RuleItemControl>(RuleList, rule, this.Name, true);

					if (rule_row != null)
					{
						rule_row.SetParameterFactory(this.get_foreach_member_parameter_func);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the rules can be edited.
		/// </summary>
		/// <value>True if editing is allowed.</value>
		public bool AllowEditing
		{
			get { return this.allow_editing; }
			set
			{
				this.allow_editing = value;

				if (RuleList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
				{
					foreach (Rule rule in RuleList.Items)
					{
						RuleItemControl rule_row = WpfUtil.FindItemControl<RuleItemControl>(RuleList, rule, this.Name, true);

						if (rule_row != null)
						{
							rule_row.SetAllowEditing(this.allow_editing);
						}
					}
				}
			}
		}

		#endregion

		#region Drag and Drop

		private void RuleRow_DragStarted(object sender, EventArgs e)
		{
			RuleItemControl rule_row = (RuleItemControl)sender;
			DragDrop.DoDragDrop(rule_row, rule_row.Rule, DragDropEffects.Move);
		}

		private void RuleRow_DragEnter(object sender, DragEventArgs e)
		{
			this.is_drag_over = true;
		}

		private void RuleRow_DragLeave(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(typeof(Rule)))
			{
				RuleItemControl rule_row = (RuleItemControl)sender;
				this.is_drag_over = false;
				rule_row.Dispatcher.BeginInvoke(new Action(() =>
				{
					if (!this.is_drag_over)
					{
						this.HideDropIndicator();
					}
				}));
				e.Handled = true;
			}
		}

		/// <summary>
		/// Shows the drop indicator at the given rule row.
		/// </summary>
		/// <param name="rule_row">The rule row.</param>
		/// <param name="below">Where the indicator is placed relative to the row.</param>
		public void ShowDropIndicator(RuleItemControl rule_row, bool below)
		{
			if (this.drop_indicator == null)
			{
				this.drop_indicator = new DropIndicatorAdorner(rule_row, below, 0d, 0d, null);
				rule_row.BringIntoView();
				AdornerLayer.GetAdornerLayer(this).Add(this.drop_indicator);
			}
		}

		/// <summary>
		/// Hides the drop indicator.
		/// </summary>
		public void HideDropIndicator()
		{
			if (this.drop_indicator != null)
			{
				AdornerLayer.GetAdornerLayer(this).Remove(this.drop_indicator);
				this.drop_indicator = null;
			}
		}

		#endregion

		#region Exposed Events

		/// <summary>
		/// Occurs when a rule is added or removed.
		/// </summary>
		public event EventHandler RulesChanged;

		/// <summary>
		/// Occurs when the items of the list or of a rule change.
		/// </summary>
		public event EventHandler ItemsChanged;

		/// <summary>
		/// Raises the rules changed event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected void RaiseRulesChanged(EventArgs e)
		{
			if (this.RulesChanged != null)
			{
				this.RulesChanged(this, e);
			}
		}

		/// <summary>
		/// Raises the items changed event.
		/// </summary>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected void RaiseItemsChanged(EventArgs e)
		{
			if (this.ItemsChanged != null)
			{
				this.ItemsChanged(this, e);
			}
		}

		#endregion

		#region EVERYTHING BELOW THIS LINE WE DO NOT EDIT BY HAND - IT IS GENERATED BY TOOLS...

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
			System.Uri resourceLocater = new System.Uri("/Morph;component/win/misc/variablerulegrid.xaml", System.UriKind.Relative);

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
					this.RuleList = ((System.Windows.Controls.ItemsControl)(target));
					return;
				case 2:
					this.ValueBox = ((ActionButton)(target));
					return;
				default:
					this._contentLoaded = true;
					return;
			}
		}

		#endregion
	}
}

/*
 * A user control that shows a Rule through a two-way dependency property and turns its child
 * controls' events into its own ValueChanged, Activated, Cleared, Validated and Refreshed events.
 * Setting Rule makes it the DataContext, so the bindings inside follow the current rule.
 * SetEditorState toggles the placeholder and the buttons, and BindFields feeds field names to the
 * field list and the filter panel.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed partial class RuleEditor : UserControl
	{
		/// <summary>
		/// Every change, including one from a binding, runs OnRuleChanged, which keeps the private
		/// field and the DataContext in step with the property.
		/// </summary>
		public static readonly DependencyProperty RuleProperty = DependencyProperty.Register(ResourceStrings.Lookup(1419649204), typeof(Rule), typeof(RuleEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnRuleChanged)));

		/// <summary>
		/// GetRule returns this cached copy, and only SetRule writes it.
		/// </summary>
		private Rule rule;

		public RuleEditor()
		{
			InitializeComponent();
		}

		public event EventHandler ValueChanged;

		public event EventHandler Activated;

		public event EventHandler Cleared;

		public event EventHandler Validated;

		public event EventHandler Refreshed;

		public Rule Rule
		{
			get { return (Rule)GetValue(RuleProperty); }
			set { SetValue(RuleProperty, value); }
		}

		/// <summary>
		/// Changes to the field collection, field edits and filter edits all surface as the same
		/// ValueChanged event.
		/// </summary>
		private void OnFieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaiseValueChanged(EventArgs.Empty);
		}

		private void OnFieldValueChanged(object sender, EventArgs e)
		{
			RaiseValueChanged(EventArgs.Empty);
		}

		private void OnFilterValueChanged(object sender, EventArgs e)
		{
			RaiseValueChanged(EventArgs.Empty);
		}

		private void OnActivated(object sender, RoutedEventArgs e)
		{
			RaiseActivated(EventArgs.Empty);
		}

		private void OnCleared(object sender, EventArgs e)
		{
			RaiseCleared(EventArgs.Empty);
		}

		private void OnValidated(object sender, EventArgs e)
		{
			RaiseValidated(EventArgs.Empty);
		}

		private void OnRefreshed(object sender, EventArgs e)
		{
			RaiseRefreshed(EventArgs.Empty);
		}

		public void SetEditorState(bool isActive, bool isReadOnly, bool isLocked)
		{
			// The placeholder is shown only while the editor is inactive.
			WpfUtil.SetVisibility(!isActive, new UIElement[] { PlaceholderText });
			// The buttons are shown only when the editor is neither read-only nor locked.
			ValueEditor.SetButtonVisibility(!isReadOnly && !isLocked, !isActive);
			UpdateLayout();
		}

		public void BindFields(MetaDataset dataset)
		{
			// Field names are passed on only for datasets that MetaDataset.IsCalculated accepts.
			// For any other dataset, the lists keep what they held.
			if (MetaDataset.IsCalculated(dataset))
			{
				FieldList.SetFieldNames(dataset.Dataset.FieldNames);
				FilterPanel.SetSuggestions(dataset.Dataset.FieldNames);
			}
		}

		public double GetEditorHeight()
		{
			return ValueEditor.ActualHeight;
		}

		private static void OnRuleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((RuleEditor)d).SetRule((Rule)e.NewValue);
		}

		public Rule GetRule()
		{
			return rule;
		}

		private void SetRule(Rule value)
		{
			rule = value;
			DataContext = rule;
		}

		protected void RaiseValueChanged(EventArgs e)
		{
			// The null-conditional call makes raising the event a no-op when nothing is
			// subscribed.
			ValueChanged?.Invoke(this, e);
		}

		protected void RaiseActivated(EventArgs e)
		{
			Activated?.Invoke(this, e);
		}

		protected void RaiseCleared(EventArgs e)
		{
			Cleared?.Invoke(this, e);
		}

		protected void RaiseValidated(EventArgs e)
		{
			Validated?.Invoke(this, e);
		}

		protected void RaiseRefreshed(EventArgs e)
		{
			Refreshed?.Invoke(this, e);
		}
	}
}

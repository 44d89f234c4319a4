/*
 * Offers a searchable list of function names drawn from the keys of LocalizedTextCatalog and
 * reports the user's choice through events. Typing in SearchBox swaps FunctionList's items for a
 * sorted, case-insensitive substring match of the stored names. Changing the selection shows the
 * catalog description for the chosen name. Pressing Space, or the handler that takes
 * ObjectEventArgs, raises InsertRequested with the selected name plus a newline. A command button
 * raises HelpRequested with its caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Morph;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
	/// <summary>
	/// Interaction logic for FunctionPickerControl.xaml
	/// </summary>
	internal sealed partial class FunctionPickerControl
	{
		/// <summary>
		/// Holds the unfiltered names. SetFunctions only stores them and does not refresh
		/// FunctionList, so ItemsSource must be reassigned afterwards.
		/// </summary>
		private IEnumerable<string> functions;

		#region Event Properties

		public event StringEventHandler InsertRequested;


		public event StringEventHandler HelpRequested;


		#endregion

		#region Event Procs

		protected void RaiseInsertRequested(StringEventArgs args)
				=> InsertRequested?.Invoke(this, args);
		protected void RaiseInsertRequested(string args)
				=> RaiseInsertRequested(new StringEventArgs(args));
		protected void RaiseHelpRequested(StringEventArgs args)
				=> HelpRequested?.Invoke(this, args);
		protected void RaiseHelpRequested(string args)
				=> RaiseHelpRequested(new StringEventArgs(args));

		#endregion

		#region Constructors

		public FunctionPickerControl()
		{
			InitializeComponent();
			WpfHelpers.ReplaceTemplatesExcept<Button>(RootGrid, "Help_b_22562", Array.Empty<string>());
			// This must run before ItemsSource is assigned, or GetFunctions would still return
			// null.
			SetFunctions(LocalizedTextCatalog.GetAllKeys());
			FunctionList.ItemsSource = GetFunctions();
		}

		#endregion

		#region Public methods

		public IEnumerable<string> GetFunctions()
		{
			return functions;
		}

		public void SetFunctions(IEnumerable<string> functions)
		{
			this.functions = functions;
		}

		#endregion
		#region Private methods

		private IEnumerable<string> FilteredFunctions(string filter)
		{
			// IndexOf with an empty filter returns 0, so an empty or whitespace-only search
			// (trimmed by the caller) lists every name. For example, "su" matches both "SUM" and
			// "Substring".
			return GetFunctions().Where(function => function.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0).OrderBy(function => function);
		}

		#endregion

		#region Control event procs

		private void PART_ItemsControlFUnctions_SelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			DescriptionRun.Text = FunctionList.SelectedValue == null ? string.Empty : LocalizedTextCatalog.GetDescription(FunctionList.SelectedValue.ToString());
			// Hides the description block when nothing is selected, for example after a filter
			// drops the selected item.
			WpfUtil.SetVisibility(FunctionList.SelectedValue != null, DescriptionBlock);
		}
		/// <summary>
		/// Unlike the overload above, this one inserts rather than describes, appending a newline
		/// to the selected name.
		/// </summary>
		private void PART_ItemsControlFUnctions_SelectionChanged(object sender, ObjectEventArgs args)
		{
			if (FunctionList.SelectedValue != null)
				RaiseInsertRequested(FunctionList.SelectedValue.ToString() + Environment.NewLine);
		}
		private void PART_ItemsControlFunctions_PreviewKeyDown(object sender, KeyEventArgs args)
		{
			if (args.Key == Key.Space)
				if (FunctionList.SelectedValue != null)
				{
					RaiseInsertRequested(FunctionList.SelectedValue.ToString() + Environment.NewLine);
					// Marking the key as handled stops the Space press from going any further once
					// it has been used for insertion.
					args.Handled = true;
				}
		}
		private void PART_TypifiedTextFilter_TextChanged(object sender, TextChangedEventArgs args)
		{
			FunctionList.ItemsSource = FilteredFunctions(SearchBox.Text.Trim());
		}
		private void PART_FunctionReferencesHyperlink_Click(object sender, RoutedEventArgs args)
					=> Global.OpenFunctionHelp((string)FunctionList.SelectedItem);
		private void PART_TypifiedTextFilterHelpLink_Click(object sender, RoutedEventArgs args)
					=> Global.OpenFunctionsHelp();
		private void CommandButton_Click(object sender, RoutedEventArgs args)
		{
			// The sender must be a Button whose Content is a string, or these casts throw.
			var button = (Button)sender;
			string command = (string)button.Content;
			RaiseHelpRequested(command);
		}

		#endregion Control event procs
	}
}

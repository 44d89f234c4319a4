using Microsoft.Win32;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.Queries;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Binding = System.Windows.Data.Binding;
using MessageBox = System.Windows.MessageBox;

namespace Views
{
	/// <summary>
	/// This is the user control that hosts all parameter configuration controls
	/// </summary>
	internal sealed class ParameterPanel : UserControl
	{
		/// <summary>
		/// Row 0 holds the message tile from ShowMessage and row 1 holds the scrolling stack of
		/// editors, so the message stays above the parameters.
		/// </summary>
		public ParameterPanel()
		{
			grid = new();
			grid.AddGridRows(GridLength.Auto, new GridLength(1, GridUnitType.Star));

			stackPanel = ControlFactory.CreateStackPanel(Orientation.Vertical, null, null,
				HorizontalAlignment.Stretch, VerticalAlignment.Stretch);

			stackPanel.AddToGrid(grid, 0, 1);

			// Do not want horizontal scrolling
			Content = ControlFactory.CreateContentScroller(grid, false, null,
				ScrollBarVisibility.Disabled,
				ScrollBarVisibility.Auto,
				null);
		}

		/// <summary>
		/// Regenerates the user controls based on the parameter
		/// </summary>
		private void RegenerateControls()
		{
			// Every control is rebuilt from the current parameter collection, so values typed into
			// the old editors are dropped unless they were already copied back into the
			// parameters.
			stackPanel.Children.Clear();

			// Null and empty collections both skip the editor loop, but the query prompt and edit
			// button below are still added when a query is set.
			if (!CollectionUtil.IsEnumerableNullOrEmpty(GetParameters()))
			{
				foreach (var p in GetParameters())
				{
					// File upload parameters are only shown when file uploads are allowed.
					if (p is FileUploadsParameter && !AllowFileUploads())
					{
						continue;
					}

					// Parameter must be assigned before Value, because GetParameterValues later
					// reads Parameter.Name from each editor.
					var userEntryControl = Morph.Parameters.ParameterValuesControl.CreateForParameter(p, null);

					userEntryControl.RefreshDisplayedData(p.DisplayName);
					userEntryControl.SetParameterForAdditionalData(p);
					userEntryControl.Parameter = p;
					userEntryControl.Margin = new(10, 5, 10, 5);
					userEntryControl.Value = p.Value;
					stackPanel.Children.Add(userEntryControl);
				}
			}

			if (Query != null)
			{
				stackPanel.Children.Add(
					ControlFactory.CreateTextBlock(ResourceStrings.ResolveString(548657935),
						new Thickness(10, 5, 10, 5),
						HorizontalAlignment.Stretch,
						VerticalAlignment.Center,
						true,
						false,
						false,
						null,
						null));

				stackPanel.Children.Add(
					ControlFactory.CreateImageTextButton(Strings.EditQueryButtonText,
						ResourceLoader.GetImage("QueryEditor32x32.png"),
						null,
						34,
						24,
						24,
						new Thickness(10, 0, 10, 5),
						new Thickness(5, 0, 5, 0),
						HorizontalAlignment.Left,
						VerticalAlignment.Center,
						nameof(Strings.EditQueryButtonText),
						Orientation.Horizontal,
						null,
						OnEditQuery));
			}
		}

		/// <summary>
		/// Runs the UI validation
		/// </summary>
		/// <param name="errorAggregation">Action to invoke in the case of validation error</param>
		/// <returns>True if the item passes validation.  False, otherwise.</returns>
		public bool ValidateEditors(Action errorAggregation)
		{
			// Stops at the first editor that fails, so later editors are not validated and
			// errorAggregation is invoked only for that failure.
			foreach (var uiElement in stackPanel.Children.OfType<ParameterEditorBase2>())
			{
				if (!uiElement.Validate(errorAggregation))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Sets the details to show when no query parameters have been found.
		/// </summary>
		/// <param name="details"></param>
		public void ShowMessage(string details)
		{
			// Each call adds another tile to row 0 without removing an earlier one, so repeated
			// calls stack tiles in the same cell.
			new StyledImageTile
			{
				Text = details,
				Margin = new Thickness(10),
			}.AddToGrid(grid, 0, 0);
		}

		/// <summary>
		/// Edits the underlying query
		/// </summary>
		/// <param name="sender">The event sender</param>
		/// <param name="e">The event arguments</param>
		private void OnEditQuery(object sender, RoutedEventArgs e)
		{
			EditQuery();
		}

		/// <summary>
		/// The target parameter name mapping of the current input parameter selections.  If there are not values,
		/// empty will be returned.
		/// </summary>
		/// <returns>Zero or more of the target parameter mapped to the input values.</returns>
		public KeyValuePair<string, string>[] GetParameterValues()
		{
			var list = new List<KeyValuePair<string, string>>();

			// File-upload editors are left out, so the result holds only name and value pairs for
			// the other editors, in display order, and is empty when there are none.
			var parms = stackPanel.Children.OfType<ParameterEditorBase2>().ToList();
			parms = parms.Where(p => p is not FileUploadsEditor).ToList();

			for (int i = 0; i <= parms.Count - 1; i++)
			{
				var p = new KeyValuePair<string, string>(parms[i].Parameter.Name, parms[i].Value);

				list.Add(p);
			}

			return list.ToArray();
		}

		/// <summary>
		/// Edits the query using the window
		/// </summary>
		private void EditQuery()
		{
			if (Query == null)
			{
				return;
			}

			// The dialog is shown through the repository loader callback rather than directly, so
			// the repository is loaded before the query window opens.
			RepositoryProgressController.LoadRepository(ShowQueryWindow, true, null);
		}

		/// <summary>
		/// Gets whether or not the parameters have changed.
		/// 
		/// This is usually used to reset the data mapping control if any parameters are reset.
		/// </summary>
		/// <returns>True if the parameters/query has changed.  False, otherwise.</returns>
		public bool HasChanges()
		{
			return haveParametersChanged;
		}

		/// <summary>
		/// Sets whether or not the parameters/query have changed.
		/// </summary>
		/// <param name="haveParametersChanged">True if the parameters have changed.  False, otherwise.</param>
		private void SetHaveParametersChanged(bool haveParametersChanged)
		{
			this.haveParametersChanged = haveParametersChanged;
		}

		/// <summary>
		/// Get the parameter collection
		/// </summary>
		public ParameterCollection GetParameters()
		{
			return parameters;
		}

		/// <summary>
		/// Sets the parameter collection
		/// </summary>
		/// <param name="parameters">The collection of parameters</param>
		private void SetParameters(ParameterCollection parameters)
		{
			this.parameters = parameters;
		}

		/// <summary>
		/// Gets whether file upload parameters are shown
		/// </summary>
		public bool AllowFileUploads()
		{
			return isHttpEnabled;
		}

		/// <summary>
		/// Sets whether file upload parameters are shown
		/// </summary>
		/// <param name="isHttpEnabled">Whether file upload parameters are shown</param>
		private void SetIsHttpEnabled(bool isHttpEnabled)
		{
			this.isHttpEnabled = isHttpEnabled;
		}

		/// <summary>
		/// Takes a new collection built from param, so later edits to the panel's collection do not
		/// change the caller's sequence. The changed flag is not reset here.
		/// </summary>
		public void Load(IEnumerable<ParameterBase> param, Query q, bool isHttpEnabled)
		{
			SetParameters(new(param));
			SetIsHttpEnabled(isHttpEnabled);

			Query = q;

			RegenerateControls();
		}

		/// <summary>
		/// Shows the query dialog
		/// </summary>
		void ShowQueryWindow()
		{
			// The clone is taken before the dialog gets the field by ref, so a cancelled dialog
			// can put back the unedited query even if the dialog changed it in place.
			var oldQuery = Query.Clone();

			if (!QueryWindow.ShowQueryDialog(ref Query, null, owner: Window.GetWindow(this)))
			{
				Query = oldQuery;
				return;
			}

			// Controls are rebuilt and the change flag is set only when the edited query differs
			// from the clone, so confirming without edits keeps the current editor values.
			if(!oldQuery.Equals(Query))
			{
				SetParameters(Query.Parameters);
				RegenerateControls();
				SetHaveParametersChanged(true);
			}
		}

		/// <summary>
		/// The layout grid
		/// </summary>
		readonly Grid grid;

		/// <summary>
		/// The panel that holds the parameter controls
		/// </summary>
		readonly StackPanel stackPanel;

		/// <summary>
		/// Whether or not parameters have changed
		/// </summary>
		bool haveParametersChanged = false;

		/// <summary>
		/// The parameter collection
		/// </summary>
		ParameterCollection parameters;

		/// <summary>
		/// Whether file upload parameters are shown
		/// </summary>
		bool isHttpEnabled;

		/// <summary>
		/// The query being used
		/// </summary>
		Query Query;
	}
}

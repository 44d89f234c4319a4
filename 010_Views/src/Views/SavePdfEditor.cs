/*
 * Edits a save-PDF spreadsheet command. ShowPropertiesOverride copies the command's values into
 * the controls, GetPropertyChanges records each control value that differs from the command, and
 * Apply writes the values back. The page range and the worksheet list count only when their "all"
 * option is off, and HideOrShowUi shows or hides their panels to match. Worksheet names load
 * asynchronously into the selector after the properties are shown.
 */
using Microsoft.Win32;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IO = System.IO;

namespace Views
{
	internal sealed partial class SavePdfEditor : ExcelCommandEditor
	{
		#region constructors

		public SavePdfEditor(ExcelCommandSavePdf command)
			: base(command)
		{
			InitializeComponent();

			filePathSelector.ShowOpenButton(Localizer.Localize(ResourceStrings.ResolveString(548616504)), command.Action.Project, command.Action.Module, GetFirstInput(), null);
			fileExistsComboBox.SetEnumOptionsExcept<FileExistsOptionWithRename>(null);
		}

		#endregion constructors

		/// <summary>
		/// Hides the base GetCommand with a typed version; the cast holds because the constructor
		/// passes an ExcelCommandSavePdf to the base.
		/// </summary>
		public new ExcelCommandSavePdf GetCommand()
		{
			return (ExcelCommandSavePdf)base.GetCommand();
		}

		#region overrides

		public override void ShowPropertiesOverride()
		{
			// The path is cloned so the selector works on a copy, which GetPropertyChanges later
			// compares with Equals.
			PdfFileName = GetCommand().PdfFileName.Clone();
			SaveAllPages = GetCommand().SaveAllPages;
			FromPage = GetCommand().FromPage;
			ToPage = GetCommand().ToPage;
			SaveAllWorksheets = GetCommand().SaveAllWorksheets;
			FileExistsOption = GetCommand().FileExistsOption;

			// Must run after the values are set, since both calls read SaveAllPages and
			// SaveAllWorksheets from the controls.
			HideOrShowUi();
			RefreshWorksheetNames();
		}

		public override void GetPropertyChanges(NamedItemCollection changes)
		{
			// No changes are recorded while isLoadingProperties is set.
			if (isLoadingProperties)
			{
				return;
			}

			if (!PdfFileName.Equals(GetCommand().PdfFileName))
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548561206), GetCommand().PdfFileName, PdfFileName);
			}

			if (SaveAllPages != GetCommand().SaveAllPages)
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548561188), GetCommand().SaveAllPages, SaveAllPages);
			}

			// The page bounds are compared only for a page range, matching Apply, which leaves
			// them untouched when all pages are saved.
			if (!SaveAllPages)
			{
				if (!FromPage.Equals(GetCommand().FromPage))
				{
					changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548561105), GetCommand().FromPage, FromPage);
				}

				if (!ToPage.Equals(GetCommand().ToPage))
				{
					changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548561090), GetCommand().ToPage, ToPage);
				}
			}

			if (SaveAllWorksheets != GetCommand().SaveAllWorksheets)
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548561141), GetCommand().SaveAllWorksheets, SaveAllWorksheets);
			}

			if (!SaveAllWorksheets)
			{
				// SequenceEqual is order-sensitive, so the same names in a different order count
				// as a change.
				if (!WorksheetNames.SequenceEqual(GetCommand().WorksheetNames))
				{
					changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548633734), GetCommand().WorksheetNames, WorksheetNames);
				}
			}

			if (FileExistsOption != GetCommand().FileExistsOption)
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548602873), GetCommand().FileExistsOption, FileExistsOption);
			}
		}

		public override void Apply()
		{
			GetCommand().PdfFileName = PdfFileName;
			GetCommand().SaveAllPages = SaveAllPages;

			if (!SaveAllPages)
			{
				GetCommand().FromPage = FromPage;
				GetCommand().ToPage = ToPage;
			}

			GetCommand().SaveAllWorksheets = SaveAllWorksheets;
			// Saving all worksheets clears the stored list to an empty collection instead of
			// keeping the old selection.
			if (!SaveAllWorksheets)
			{
				GetCommand().WorksheetNames = WorksheetNames;
			}
			else
			{
				GetCommand().WorksheetNames = new StringCollection();
			}

			GetCommand().FileExistsOption = FileExistsOption;
		}

		public override void OnPropertiesLoaded()
		{
			worksheetSelector.CancelProgressIndicator();
		}

		#endregion overrides

		#region properties

		private TypifiedPath PdfFileName
		{
			get { return filePathSelector.TypifiedPath; }
			set { filePathSelector.SetTypifiedPathWithColumnNames(value, GetFirstInput()); }
		}

		private bool SaveAllPages
		{
			get { return allPagesRadio.IsChecked.Value; }
			// Sets both radios so they always stay opposite.
			set
			{
				allPagesRadio.IsChecked = value;
				pageRangeRadio.IsChecked = !value;
			}
		}

		private TypifiedNumber FromPage
		{
			get { return fromPageInput.TypifiedNumber; }
			set { fromPageInput.BindTo(value, GetFirstInput()); }
		}

		private TypifiedNumber ToPage
		{
			get { return toPageInput.TypifiedNumber; }
			set { toPageInput.BindTo(value, GetFirstInput()); }
		}

		private bool SaveAllWorksheets
		{
			// Index 0 means all worksheets; any other index means a chosen set.
			get { return worksheetScopeComboBox.SelectedIndex == 0; }
			set { worksheetScopeComboBox.SelectedIndex = value ? 0 : 1; }
		}

		private StringCollection WorksheetNames
		{
			// Builds a new collection on each read, a snapshot of the current selection.
			get { return new StringCollection(worksheetSelector.SelectedItems); }
		}

		private FileExistsOptionWithRename FileExistsOption
		{
			// The combo index is cast straight to the enum, so item order must match the enum's
			// numeric values.
			get { return (FileExistsOptionWithRename)fileExistsComboBox.SelectedIndex; }
			set { fileExistsComboBox.SelectedIndex = (int)value; }
		}

		#endregion properties

		#region helper methods

		/// <summary>
		/// Runs only when specific worksheets are chosen. It first shows the command's stored names
		/// as both items and selection, then awaits the loader; a missing loader gives null. The
		/// items are replaced only by a non-empty result, otherwise the stored names stay, and the
		/// progress indicator is hidden at the end either way.
		/// </summary>
		public override async void RefreshWorksheetNames()
		{
			if (!SaveAllWorksheets)
			{
				worksheetSelector.Initialize(new List<string>(GetCommand().WorksheetNames), GetCommand().WorksheetNames, false);

				// Show progress indicator
				worksheetSelector.ShowProgressIndicator(ResourceStrings.ResolveString(548561170));

				// Get all worksheet names
				var worksheetNamesTask = GetWorksheetNamesLoader()?.Invoke();
				var worksheetNames = worksheetNamesTask == null ? null : await worksheetNamesTask;

				// Reset the list if we have something
				if (!CollectionUtil.IsListNullOrEmpty(worksheetNames))
				{
					// Select the worksheets the command has
					worksheetSelector.Initialize(worksheetNames, GetCommand().WorksheetNames, false);
				}

				// Hide progress indicator
				worksheetSelector.HideProgressIndicator();
			}
		}

		#endregion helper methods

		#region event handlers

		private void AllPagesRadio_Checked(object _, RoutedEventArgs __)
		{
			// Ignored while loading, since ShowPropertiesOverride calls HideOrShowUi itself.
			if (!isLoadingProperties)
			{
				HideOrShowUi();
			}
		}

		private void PageRangeRadio_Checked(object _, RoutedEventArgs __)
		{
			if (!isLoadingProperties)
			{
				HideOrShowUi();
			}
		}

		private void WorksheetScope_SelectionChanged(object _, StringEventArgs __)
		{
			// A scope change also reloads the worksheet list, which is filled only for a chosen
			// set.
			if (!isLoadingProperties)
			{
				HideOrShowUi();
				RefreshWorksheetNames();
			}
		}

		private void HideOrShowUi()
		{
			// The page range panel is visible only for a range, and the worksheet selector only
			// for a chosen set; the typified string control is then resized.
			WpfUtil.SetVisibility(!SaveAllPages, pageRangePanel);
			WpfUtil.SetVisibility(!SaveAllWorksheets, worksheetSelector);

			FindTypifiedStringControl().Resize();
		}

		#endregion event handlers
	}
}

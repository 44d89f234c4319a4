/*
 * Edits a file-list action: ShowPropertiesOverride loads the action's folder path, columns,
 * subfolder flag, scan depth and error flag into the controls, and GetPropertyChangesOverride and
 * Apply compare or write them back. Scan depth and ignore-errors count only while subfolder
 * scanning is checked. When it is unchecked, those two values are not reported, scan depth is not
 * validated, neither is applied, and their controls are hidden.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;

namespace Morph.Controls.Transformations
{
  using Morph.CSContracts.Util;
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;

  partial class FileListActionControl : ActionEditorBase
  {
    public FileListActionControl()
    {
      InitializeComponent();
    }

    public FileListAction CastedTransformation
    {
      get
      {
        return (FileListAction) Action;
      }
    }

    public override void ShowPropertiesOverride()
    {
      FolderPath = CastedTransformation.FolderPath.Clone();
      // The column the older editor left out (FilePath) is no case of the built FileColumn, so none is left out.
      ctlColumns.SetCheckedItems(CastedTransformation.Columns, 
        (FileColumn[])null);
      ScanSubfolders = CastedTransformation.ScanSubfolders;
      ScanDepth = CastedTransformation.ScanDepth.Clone();
      IgnoreScanErrors = CastedTransformation.IgnoreScanErrors;
      SetVisibilityOfControls();
    }

    public override void SetInitialFocus()
    {
      ctlFolderPath.Focus();
    }

    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      if (!FolderPath.Equals(CastedTransformation.FolderPath))
      {
        propertyChanges.Add(Texts.PROPERTY_FOLDER_PATH, CastedTransformation.FolderPath, FolderPath);
      }
      // SequenceEqual compares in order, so the same columns checked in a different order count as
      // a change.
      if (!CastedTransformation.Columns.SequenceEqual(Columns))
      {
        propertyChanges.Add(Texts.PROPERTY_SELECTED_COLUMNS, CastedTransformation.Columns, Columns);
      }
      if (ScanSubfolders != CastedTransformation.ScanSubfolders)
      {
        propertyChanges.Add(Texts.PROPERTY_SCAN_SUBFOLDERS, CastedTransformation.ScanSubfolders, ScanSubfolders);
      }
      // Depth and error flag are compared only while their controls are visible, so edits made
      // before unchecking subfolders are not reported.
      if (ScanSubfolders)
      {
        if (!ScanDepth.Equals(CastedTransformation.ScanDepth))
        {
          propertyChanges.Add(Texts.PROPERTY_SCAN_DEPTH, CastedTransformation.ScanDepth, ScanDepth);
        }
        if (IgnoreScanErrors != CastedTransformation.IgnoreScanErrors)
        {
          propertyChanges.Add(Texts.PROPERTY_IGNORE_SCAN_ERRORS, CastedTransformation.IgnoreScanErrors, IgnoreScanErrors);
        }
      }
    }

    public override void Apply()
    {
      CastedTransformation.FolderPath = FolderPath;
      CastedTransformation.Columns = Columns;
      CastedTransformation.ScanSubfolders = ScanSubfolders;
      // With scanning off, the action keeps its previous ScanDepth and IgnoreScanErrors instead of
      // having them cleared.
      if (ScanSubfolders)
      {
        CastedTransformation.ScanDepth = ScanDepth;
        CastedTransformation.IgnoreScanErrors = IgnoreScanErrors;
      }
    }

    /// <summary>
    /// Stops at the first failing control in this order: folder path, then columns, then scan
    /// depth, which is checked only when subfolders are scanned.
    /// </summary>
    public override bool Validate()
    {
      if (!ctlFolderPath.Validate(Texts.PROPERTY_FOLDER_PATH))
      {
        return false;
      }
      if (!ctlColumns.Validate(Texts.PROPERTY_SELECTED_COLUMNS))
      {
        return false;
      }
      if (ScanSubfolders)
      {
        if (!numScanDepth.Validate(Texts.PROPERTY_SCAN_DEPTH, null))
        {
          return false;
        }
      }
      return true;
    }

    private void SetVisibilityOfControls()
    {
      // Shows the depth label, depth box and error checkbox only when ScanSubfolders is true, then
      // lets the container resize to the changed layout.
      WpfUtil.SetVisibility(ScanSubfolders, tbScanDepth, numScanDepth, chkIgnoreScanErrors);
      Container?.Resize();
    }

    private TypifiedPath FolderPath
    {
      get { return ctlFolderPath.TypifiedPath; }
      set { ctlFolderPath.TypifiedPath = value; }
    }

    private FileColumnCollection Columns
    {
      get { return ctlColumns.FromDescriptions<FileColumn, FileColumnCollection>(); }
    }

    private bool ScanSubfolders
    {
      // IsChecked is a nullable bool, and reading Value throws InvalidOperationException if the
      // checkbox is ever in its null (indeterminate) state.
      get { return chkScanSubfolders.IsChecked.Value; }
      set { chkScanSubfolders.IsChecked = value; }
    }

    private TypifiedNumber ScanDepth
    {
      get { return numScanDepth.TypifiedNumber; }
      set { numScanDepth.TypifiedNumber = value; }
    }

    private bool IgnoreScanErrors
    {
      get { return chkIgnoreScanErrors.IsChecked.Value; }
      set { chkIgnoreScanErrors.IsChecked = value; }
    }

    private void chkScanSubfolders_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
      // Keeps the scan controls' visibility in step with the subfolder checkbox as the user
      // toggles it.
      SetVisibilityOfControls();
    }
  }
}

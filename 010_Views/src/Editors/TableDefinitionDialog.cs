/*
 * A modal WPF dialog that edits a table definition in place. EditDefinition stores the definition
 * and its dataset before ShowDialog, so they are already set when the Loaded handler copies their
 * path, title, descriptions and columns into the controls. On OK, every check must pass before the
 * control values are written back onto the same definition object and DialogResult closes the
 * window. Nothing is written back when validation fails, so the caller's definition is changed
 * only by a confirmed OK.
 */
namespace Editors {
  using Morph.CSContracts.Transformations;
  using Morph.CSContracts.Util;
    using Morph.CSContracts;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    sealed partial class TableDefinitionDialog : DialogWindow {
        private TenTenDataTableDefinition tableDefinition;
        private MetaDataset metaDataset;

        public TenTenDataTableDefinition GetTableDefinition() {
            return tableDefinition;
        }

    public void SetTableDefinition(TenTenDataTableDefinition value) {
            tableDefinition = value;
        }

        public MetaDataset GetMetaDataset() {
            return metaDataset;
        }

    public void SetMetaDataset(MetaDataset value) {
            metaDataset = value;
        }

    public TableDefinitionDialog() {
            InitializeComponent();
            TablePathEditor.SelectListMode();
            this.Loaded += OnLoaded;
        }

    /// <summary>
    /// Sizes only the height to content and keeps the window resizable by its grip; FindResource
    /// throws if "WindowBackground" cannot be found.
    /// </summary>
    protected override void OnInitialized(EventArgs e) {
        base.OnInitialized(e);
        this.SizeToContent = System.Windows.SizeToContent.Height;
        this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        this.Background = (System.Windows.Media.Brush)this.FindResource("WindowBackground");
    }

    /// <summary>
    /// Loading runs here rather than in the constructor because the definition and dataset are set
    /// only after construction.
    /// </summary>
    private void OnLoaded(object sender, EventArgs e) {
      WpfUtil.RemoveWindowMinimizeButton(this);
      WpfUtil.RemoveWindowMaximizeButton(this);
      TablePathEditor.FocusInput();

      LoadFromDefinition();
    }

    /// <summary>
    /// Event handler for the OK button.
    /// </summary>
    private void OkButton_Click(object sender, RoutedEventArgs e) {
      // A failed check returns early and leaves the dialog open with the definition untouched.
      if (!IsInputValid()) return;

      ApplyToDefinition();

            DialogResult = true;
        }

    public void LoadFromDefinition() {
            // Without both the definition and the dataset nothing is loaded, and the controls keep
            // their defaults.
            if (GetTableDefinition() != null && GetMetaDataset() != null) {
                SetTablePath(GetTableDefinition().TablePath.Clone());
                SetTitle(GetTableDefinition().Title);
                SetDescription(GetTableDefinition().Description);
                SetLongDescription(GetTableDefinition().LongDescription);
                ColumnsGrid.LoadColumns(GetTableDefinition().Columns, GetMetaDataset());

                // The note's visibility follows MetaDataset.IsCalculated for the current dataset.
                WpfUtil.SetVisibility(!MetaDataset.IsCalculated(GetMetaDataset()), this.CalculatedNote);
            }
        }

    /// <summary>
    /// Checks run in order and stop at the first failure: path populated, path valid for the
    /// current app actions, then columns.
    /// </summary>
    public bool IsInputValid() {
            if (!TablePathEditor.ValidateInput("TableInfo was not populated")) return false;
            if (!ValidationHelper.ValidatePath(TablePathEditor, AppActions.GetCurrent())) return false;
            if (!ColumnsGrid.ValidateColumns(null)) return false;

            return true;
        }

    public void ApplyToDefinition() {
            if (GetTableDefinition() != null) {
                // The text fields are stored trimmed by their getters, so "  Sales " is saved as
                // "Sales".
                GetTableDefinition().TablePath = GetTablePath();
                GetTableDefinition().Title = GetTitle();
                GetTableDefinition().Description = GetDescription();
                GetTableDefinition().LongDescription = GetLongDescription();
                GetTableDefinition().Columns = ColumnsGrid.Columns;
            }
        }

    private TypifiedText GetTablePath() {
            return TablePathEditor.TypifiedText;
        }

        private void SetTablePath(TypifiedText tablePath) {
            TablePathEditor.TypifiedText = tablePath;
        }

    public string GetTitle() {
            return TitleBox.Text.Trim();
        }
    public void SetTitle(string value) {
      TitleBox.Text = value;
    }

    public string GetDescription() {
      return DescriptionBox.Text.Trim();
    }
    public void SetDescription(string value) {
      DescriptionBox.Text = value;
    }

    public string GetLongDescription() {
      return LongDescriptionBox.Text.Trim();
    }
    public void SetLongDescription(string value) {
      LongDescriptionBox.Text = value;
    }

        public static bool EditDefinition(TenTenDataTableDefinition assignment, MetaDataset scope) {
            var dialog = new TableDefinitionDialog();

            dialog.SetTableDefinition(assignment);
            dialog.SetMetaDataset(scope);

            // Returns true only after OK sets DialogResult; closing the window any other way
            // returns false.
            return (bool)(dialog.ShowDialog());
        }
    }
}

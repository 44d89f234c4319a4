/*
 * Renames a folder at a location through a file task, switching which controls are visible as the
 * task moves from editing to running to stopped. ShowEditor creates and shows the window with the
 * original name. When it loads, the name is copied into the input and OnStarted lays out the
 * panels. Save validates the entry, starts FileOperationService.RenameFolder and re-runs the
 * layout. Failures and conflicts reported by the base task return as path text or as a
 * conflict-choice panel.
 */
namespace Views;

internal sealed partial class EditNameWindow : FileTaskWindowBase
{
    /// <summary>
    /// Holds the name before editing; ValidateName rejects an entry equal to it.
    /// </summary>
    private System.String currentName = System.String.Empty;

    public EditNameWindow()
    {
        this.InitializeComponent();
        this.NameInput.ConfigureClearAction();
        this.PathInput.AddCopyButton(null, false);
    }

    public System.String GetCurrentName()
    {
        return this.currentName;
    }

    public void SetCurrentName(System.String name)
    {
        this.currentName = name;
    }

    protected override void RunOnLoaded()
    {
        this.LocationPanel.ShowLocation(base.Location);
        this.SetNameText(this.GetCurrentName());
        this.OnStarted();
    }

    protected override void OnStarted()
    {
        // While editing (no cancellable task, not stopped), the name input and save button show.
        // While the task runs, the action panels show instead. Once the task is stopped, the
        // location panel hides and the path box and retry button appear.
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!base.IsStopped(), this.LocationPanel);
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!base.CanCancel() && !base.IsStopped(), this.SaveButton, this.NameLabel, this.NameInput);
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(base.CanCancel() && !base.IsStopped(), this.ActionPanel, this.ActionGrid);
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(base.IsStopped(), this.PathInput, this.RetryButton);
        base.UpdateButtonLabel(this.CloseButton);
    }

    protected override void OnFailed(System.String text)
    {
        // The failure text goes into the path box, which OnStarted makes visible once the task is
        // stopped.
        this.PathInput.Text = text;
        this.OnStarted();
    }

    protected override void OnStatusMessage(System.String text)
    {
        this.StatusLine.SetTexts(text, System.String.Empty);
    }

    protected override void OnWaitingForInput(Morph.DataDrivers.FileManager.FileTask task)
    {
        this.ConflictChoice.ShowConflict(task);
        // The conflict panel shows only if the task offers choices; OnConflictClosed hides it
        // again.
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(this.ConflictChoice.HasChoices(), this.ConflictChoice);
    }

    private System.Boolean ValidateName()
    {
        if (this.NameInput.ValidateInput("The entry can not be empty.", false, null, false))
        {
            // The entry is trimmed before an ordinal comparison, so " Docs " against "Docs" is
            // rejected, while "docs" against "Docs" passes.
            if (this.GetNameText() == this.GetCurrentName())
            {
                this.NameInput.Focus();
                MessageDialogs.ShowError("Name already exists.", this);
                return false;
            }
            return true;
        }
        return false;
    }

    private void StartRename()
    {
        if (this.ValidateName())
        {
            this.StatusLine.SetTexts("Rename at location:{0}", this.GetCurrentName());
            // Starting the task changes CanCancel, so OnStarted is re-run to swap the editing
            // controls for the action panels.
            base.SetFileTask(FileOperationService.RenameFolder(this));
            this.OnStarted();
        }
    }

    private void OnSaveClick(object sender, System.Windows.RoutedEventArgs e)
    {
        this.StartRename();
    }

    private void OnRetryClick(object sender, System.Windows.RoutedEventArgs e)
    {
        base.HideAndDismiss();
    }

    private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
    {
        base.CloseWindow();
    }

    private void OnConflictClosed(object sender, System.EventArgs e)
    {
        Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, this.ConflictChoice);
    }

    public System.String GetNameText()
    {
        return this.NameInput.Text.Trim();
    }

    public void SetNameText(System.String text)
    {
        this.NameInput.Text = text;
    }

    public static void ShowEditor(Morph.DataDrivers.FileManager.Locations.ILocation location, System.String name, System.Windows.Window owner)
    {
        EditNameWindow editNameWindow = new EditNameWindow();
        editNameWindow.SetCurrentName(name);
        editNameWindow.Location = location;
        editNameWindow.Owner = owner;
        editNameWindow.Show();
    }

    public static void ShowEditor(LocationItem item, System.Windows.Window owner)
    {
        // Does nothing when there is no item or nothing is selected in it.
        if (item != null && item.GetSelectedItem() != null)
        {
            EditNameWindow.ShowEditor(item.Location, item.GetSelectedItem().Name, owner);
        }
    }
}

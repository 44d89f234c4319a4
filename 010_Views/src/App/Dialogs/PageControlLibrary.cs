/*
 * Provides two WPF dialog parts: an editor that lets the user choose how a command parameter value
 * is entered (free text, a path, or a pick from a list), and a window that collects a target
 * folder and conflict policy and then starts a file download. In the editor, the Value dependency
 * property feeds ApplyValue, which fills a per-mode string cache, syncs the mode selector and
 * shows one of three stacked inputs. Edits in any input are written into the same
 * CommandParameterValue object and raise ValueChanged, while mode switches raise SecondaryChanged.
 * The window needs its file list set before Location, because the location hook reads that list to
 * write the log's first entry.
 */
namespace App.Dialogs
{
    using Morph.CSContracts.CommandParameters;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.FileManager;
    using Morph.DataDrivers.FileManager.Conflicts;
    using Morph.DataDrivers.FileManager.Locations;
    using Morph.DataDrivers.FileManager.Progress;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// All three inputs share grid column 0, and only the one matching Value_.Type is visible at a
    /// time; the mode selector sits in the auto-sized column 1.
    /// </summary>
    internal sealed class ParameterValueEditor : UserControl
    {
        /// <summary>
        /// Bindings are two-way by default, but the editor changes the bound object's Type and
        /// Value in place. The property callback below therefore runs only when a different value
        /// is assigned, not on the user's own edits.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(CommandParameterValue), typeof(ParameterValueEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValuePropertyChanged));

        #region Fields
        /// <summary>
        /// These localized labels are both the selector's display text and the key the change
        /// handler compares SelectedText against, so each label must stay distinct.
        /// </summary>
        private static readonly string ValueTypeNameTextbox = Localizer.Localize(nameof(ValueTypeNameTextbox));
        private static readonly string ValueTypeNamePath = Localizer.Localize(nameof(ValueTypeNamePath));
        private static readonly string ValueTypeNameSelection = Localizer.Localize(nameof(ValueTypeNameSelection));
        private readonly ModeSelector CommandParameterValueInputSelector_;
        private readonly ValidatedTextBox CommandParameterValue_;
        private readonly ValidatedTextBox FileSystemObjectPicker_;
        private readonly ColumnComboBox CommandParameterValueComboBox_;
        /// <summary>
        /// Each mode keeps its last string in its own cache. Example: typing "abc" as Textbox, then
        /// switching to Path sets Value_.Value to PathValue_ (initially empty), and switching back
        /// restores "abc".
        /// </summary>
        private CommandParameterValue Value_ = null;
        private string TextValue_ = string.Empty;
        private string PathValue_ = string.Empty;
        private string SelectionValue_ = string.Empty;
        /// <summary>
        /// These flags decide which modes the selector offers; Path is offered in every
        /// combination.
        /// </summary>
        private bool showTextboxOption_ = true;
        private bool showSelectionOption_ = true;
        /// <summary>
        /// Items for the selection combo box, set through SetChoices; may be null.
        /// </summary>
        private IEnumerable<string> MappedPathFoldersToPick_ = null;
        /// <summary>
        /// Options for the text box's peek dialog; a null or empty list turns suggestions off.
        /// </summary>
        private IEnumerable<string> ReferenceOptions_ = null;
        #endregion

        public ParameterValueEditor()
        {
            var grid = new Grid();
            WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            CommandParameterValueInputSelector_ = new ModeSelector { Width = 24, Height = 24, ToolTip = Localizer.Localize("The expected type of the value") };
            // Value_ is still null here, so only the header is built; the nested
            // SelectCurrentValueType call does nothing.
            RebuildValueTypeMenuOptions();
            CommandParameterValueInputSelector_.Changed += CommandParameterValueInputSelector__Changed;
            WpfUtil.AddToGrid(CommandParameterValueInputSelector_, grid, 1, 0, 1, 1);

            CommandParameterValue_ = ControlFactory.CreateTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, tb__TextChanged, false);
            // The peek action calls SetPathAutoCompleteSource, which returns the string to place
            // in the text box.
            CommandParameterValue_.AddPeekSuggestionsFunctionality(ResourceKeys.GetImage(StringTable.Get(1113235575)), "Get path from file", SetPathAutoCompleteSource);
            WpfUtil.AddToGrid(CommandParameterValue_, grid, 0, 0, 1, 1);

            FileSystemObjectPicker_ = ControlFactory.CreateTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, tbPath__TextChanged, false);
            WpfUtil.AddToGrid(FileSystemObjectPicker_, grid, 0, 0, 1, 1);

            CommandParameterValueComboBox_ = new ColumnComboBox { Height = 24 };
            // A new selection updates the cache and the shared value, then raises ValueChanged
            // just as typing does.
            CommandParameterValueComboBox_.SelectionChanged += (sender, e) =>
            {
                SelectionValue_ = CommandParameterValueComboBox_.SelectedValue;
                Value_.Value = SelectionValue_;
                OnValueChanged(EventArgs.Empty);
            };
            WpfUtil.AddToGrid(CommandParameterValueComboBox_, grid, 0, 0, 1, 1);

            Content = grid;
        }

        #region Events
        public event EventHandler ValueChanged;

        public event EventHandler SecondaryChanged;
        #endregion

        public CommandParameterValue Value
        {
            get => (CommandParameterValue)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Forwards the new property value to the instance so binding and direct calls both go
        /// through ApplyValue.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((ParameterValueEditor)d).ApplyValue((CommandParameterValue)e.NewValue);

        /// <summary>
        /// Only the cache for the incoming type is seeded; the other caches keep their earlier
        /// strings for when the user switches modes.
        /// </summary>
        public void ApplyValue(CommandParameterValue newValue)
        {
            Value_ = newValue;
            if (Value_ != null)
            {
                if (Value_.Type == CommandParameterValueType.Textbox)
                { TextValue_ = Value_.Value; }
                else if (Value_.Type == CommandParameterValueType.Path)
                { PathValue_ = Value_.Value; }
                else if (Value_.Type == CommandParameterValueType.Selection)
                { SelectionValue_ = Value_.Value; }
                // The selector is synced before RebuildUI, and the handler is detached during that
                // sync, so loading a value does not overwrite it or raise SecondaryChanged.
                SelectCurrentValueType();
                RebuildUI();
                // The selection is set after RebuildUI, because RebuildUI reloads the combo box
                // items first.
                if (Value_.Type == CommandParameterValueType.Selection)
                { CommandParameterValueComboBox_.SelectedValue = Value_.Value; }
            }
            else
            {
                // With no value, the selector resets to its first entry and every input is hidden;
                // the change handler ignores this while Value_ is null.
                CommandParameterValueInputSelector_.SelectedIndex = 0;
                WpfUtil.SetVisibility(false, CommandParameterValue_, FileSystemObjectPicker_, CommandParameterValueComboBox_);
            }
        }

        /// <summary>
        /// Runs only on user mode changes. It maps the chosen label to a type, swaps Value_.Value
        /// to that mode's cached string, rebuilds the inputs and raises SecondaryChanged instead of
        /// ValueChanged.
        /// </summary>
        private void CommandParameterValueInputSelector__Changed(object sender, EventArgs e)
        {
            if ((Value_ != null)
            && (CommandParameterValueInputSelector_ != null))
            {
                if (CommandParameterValueInputSelector_.SelectedText == ValueTypeNameTextbox)
                {
                    Value_.Type = CommandParameterValueType.Textbox;
                    Value_.Value = TextValue_;
                }
                else if (CommandParameterValueInputSelector_.SelectedText == ValueTypeNamePath)
                {
                    Value_.Type = CommandParameterValueType.Path;
                    Value_.Value = PathValue_;
                }
                else if (CommandParameterValueInputSelector_.SelectedText == ValueTypeNameSelection)
                {
                    Value_.Type = CommandParameterValueType.Selection;
                    Value_.Value = SelectionValue_;
                }
                RebuildUI();
                OnSecondaryChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps the Textbox cache and the shared value in step with every keystroke.
        /// </summary>
        private void tb__TextChanged(object sender, TextChangedEventArgs e)
        {
            TextValue_ = CommandParameterValue_.Text;
            Value_.Value = TextValue_;
            OnValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Same as the text handler, but for the Path cache.
        /// </summary>
        private void tbPath__TextChanged(object sender, TextChangedEventArgs e)
        {
            PathValue_ = FileSystemObjectPicker_.Text;
            Value_.Value = PathValue_;
            OnValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Shows exactly one input for the current type and pushes the current string into it; for
        /// Selection the list is refilled instead of setting text.
        /// </summary>
        private void RebuildUI()
        {
            if (Value_ == null) { return; }

            if (Value_.Type == CommandParameterValueType.Textbox)
            {
                WpfUtil.SetVisibility(true, CommandParameterValue_);
                WpfUtil.SetVisibility(false, FileSystemObjectPicker_, CommandParameterValueComboBox_);
                CommandParameterValue_.Text = Value_.Value;
            }
            else if (Value_.Type == CommandParameterValueType.Path)
            {
                WpfUtil.SetVisibility(true, FileSystemObjectPicker_);
                WpfUtil.SetVisibility(false, CommandParameterValue_, CommandParameterValueComboBox_);
                FileSystemObjectPicker_.Text = Value_.Value;
            }
            else if (Value_.Type == CommandParameterValueType.Selection)
            {
                WpfUtil.SetVisibility(true, CommandParameterValueComboBox_);
                WpfUtil.SetVisibility(false, CommandParameterValue_, FileSystemObjectPicker_);
                RebuildAndResetCommandParameterValueComboBox();
            }
        }

        /// <summary>
        /// The handler is removed while SelectedText is set in code; otherwise that change would
        /// run the user handler, replace Value_.Value with a cached string and raise
        /// SecondaryChanged.
        /// </summary>
        private void SelectCurrentValueType()
        {
            if ((Value_ != null)
            && (CommandParameterValueInputSelector_ != null))
            {
                CommandParameterValueInputSelector_.Changed -= CommandParameterValueInputSelector__Changed;
                // The type's integer value picks among the three labels, given in Textbox, Path,
                // Selection order.
                CommandParameterValueInputSelector_.SelectedText = HelperUtil.Choose<string>((int)Value_.Type, ValueTypeNameTextbox, ValueTypeNamePath, ValueTypeNameSelection);
                CommandParameterValueInputSelector_.Changed += CommandParameterValueInputSelector__Changed;
            }
        }

        /// <summary>
        /// Path values pass even when blank; only Textbox and Selection need non-whitespace text.
        /// Example: a Textbox value of "   " runs preVerify, focuses the text box, shows the
        /// text-value message and returns false.
        /// </summary>
        public bool TryValidate(Action preVerify)
        {
            if (HelperUtil.IsOneOf(Value_.Type, CommandParameterValueType.Textbox, CommandParameterValueType.Selection)
            && string.IsNullOrWhiteSpace(Value_.Value))
            {
                preVerify?.Invoke();
                FocusInvalidField();
                // The English message strings also serve as localization keys.
                var messageKeyName = Value_.Type == CommandParameterValueType.Textbox
                    ? "must enter a text value."
                    : "you must choose a value.";
                MessageBoxService.Show(Localizer.Localize(messageKeyName), this);
                return false;
            }

            return true;
        }

        public void FocusInvalidField()
        {
            if (Value_.Type == CommandParameterValueType.Textbox)
            { CommandParameterValue_.Focus(); }
            else if (Value_.Type == CommandParameterValueType.Path)
            { FileSystemObjectPicker_.Focus(); }
            else if (Value_.Type == CommandParameterValueType.Selection)
            { CommandParameterValueComboBox_.Focus(); }
        }

        /// <summary>
        /// Removes the Textbox mode from the selector's options.
        /// </summary>
        public void ExcludeFirstLabel()
        {
            showTextboxOption_ = false;
            RebuildValueTypeMenuOptions();
        }

        /// <summary>
        /// Removes the Selection mode from the selector's options.
        /// </summary>
        public void ExcludeSecondLabel()
        {
            showSelectionOption_ = false;
            RebuildValueTypeMenuOptions();
        }

        /// <summary>
        /// The header joins the offered labels with "/". Example: with both modes excluded the
        /// header is just the Path label.
        /// </summary>
        private void RebuildValueTypeMenuOptions()
        {
            if (CommandParameterValueInputSelector_ != null)
            {
                if (showTextboxOption_ && showSelectionOption_)
                {
                    CommandParameterValueInputSelector_.GroupHeader = $"{ValueTypeNameTextbox}/{ValueTypeNamePath}/{ValueTypeNameSelection}";
                }
                else if (showTextboxOption_)
                {
                    CommandParameterValueInputSelector_.GroupHeader = $"{ValueTypeNameTextbox}/{ValueTypeNamePath}";
                }
                else if (showSelectionOption_)
                {
                    CommandParameterValueInputSelector_.GroupHeader = $"{ValueTypeNamePath}/{ValueTypeNameSelection}";
                }
                else
                {
                    CommandParameterValueInputSelector_.GroupHeader = $"{ValueTypeNamePath}";
                }

                // Re-applies the current type's label after the header is replaced.
                SelectCurrentValueType();
            }
        }

        /// <summary>
        /// Returns the stored reference as given, which may be null.
        /// </summary>
        public IEnumerable<string> GetChoices() => MappedPathFoldersToPick_;

        public void SetChoices(IEnumerable<string> mappedPathFoldersToPick)
        {
            MappedPathFoldersToPick_ = mappedPathFoldersToPick;
            RebuildAndResetCommandParameterValueComboBox();
        }

        /// <summary>
        /// Hands the stored choices and the cached selection to the combo box.
        /// </summary>
        private void RebuildAndResetCommandParameterValueComboBox() => CommandParameterValueComboBox_.SetItems(GetChoices(), SelectionValue_, false);

        /// <summary>
        /// Suggestions are enabled on the text box only when the list is non-null and has at least
        /// one item.
        /// </summary>
        public void SetSuggestions(IEnumerable<string> referenceOptions)
        {
            ReferenceOptions_ = referenceOptions;
            CommandParameterValue_.SetSuggestions(!CollectionUtil.IsEnumerableNullOrEmpty(ReferenceOptions_));
        }

        /// <summary>
        /// Returns the reference chosen in the picker dialog, with the current path as the starting
        /// selection. It returns an empty string when there are no options or no choice is made.
        /// </summary>
        private string SetPathAutoCompleteSource(string path)
        {
            if (!CollectionUtil.IsEnumerableNullOrEmpty(ReferenceOptions_))
            {
                object selectedValueObj = path;
                if (ChannelPickerDialog.TrySelectReference(ReferenceOptions_, ref selectedValueObj, null, Localizer.Localize("Replacing an input value"), Window.GetWindow(this)))
                {
                    return selectedValueObj.ToString();
                }
            }

            return string.Empty;
        }

        protected void OnValueChanged(EventArgs e) => ValueChanged?.Invoke(this, e);

        protected void OnSecondaryChanged(EventArgs e) => SecondaryChanged?.Invoke(this, e);
    }

    internal sealed partial class DownloadFilesWindow : BaseWindow
    {
        /// <summary>
        /// Replaced as a whole by SetFiles; OnLocationChanged reads it.
        /// </summary>
        private List<string> files_ = new List<string>();

        public DownloadFilesWindow()
        {
            InitializeComponent();
            pathPicker.HideBorders();
            // GetConflictPolicy casts SelectedIndex back to this enum, so the option order must
            // match the enum values.
            conflictChoice.SetEnumOptions<OnDownloadedFileExists>(null);
            textEditor.ApplyStyle(null, false);
        }

        public List<string> GetFiles() => files_;

        public void SetFiles(List<string> files) => files_ = files;

        /// <summary>
        /// Writes the log header, then one entry: a count summary when there is more than one file,
        /// or "Log for" with the name when there is one. The target path defaults to the configured
        /// working directory, or the Personal folder when that setting is empty.
        /// </summary>
        protected override void OnLocationChanged()
        {
            locationPanel.SetLocation(Location);
            messageLog.SetHeader(StringTable.Get(1113112997), 7);

            if (GetFiles().Count > 1)
            { messageLog.AddEntry(StringTable.Get(1113128707) + ContractsUtil.QuantityString(GetFiles().Count, StringTable.Get(1113225262)), string.Empty); }
            else
            { messageLog.AddEntry("Log for", GetFiles()[0]); }

            SetPath(string.IsNullOrEmpty(Morph.Global.Configuration.WorkingDirectory)
                ? Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                : Morph.Global.Configuration.WorkingDirectory);
            UpdateVisibility();
        }

        /// <summary>
        /// Three layouts: idle shows the main grid and folder panel, running shows the secondary
        /// grid, and a fatal error shows only the text editor and cancel button, hiding the
        /// location panel and log.
        /// </summary>
        protected override void UpdateVisibility()
        {
            WpfUtil.SetVisibility(!IsRunning() && !HasFatalError(), mainGrid);
            WpfUtil.SetVisibility(!IsRunning() && !HasFatalError(), folderPanel);
            WpfUtil.SetVisibility(IsRunning() && !HasFatalError(), secondaryGrid);
            WpfUtil.SetVisibility(HasFatalError(), textEditor, cancelButton);
            WpfUtil.SetVisibility(!HasFatalError(), locationPanel, messageLog);
            UpdateConfirmButton(confirmButton);
        }

        /// <summary>
        /// The text goes to textEditor, which UpdateVisibility shows only when HasFatalError is
        /// true.
        /// </summary>
        protected override void SetPathText(string text)
        {
            textEditor.Text = text;
            UpdateVisibility();
        }

        protected override void AppendLog(string message) => messageLog.AddEntry(message, string.Empty);

        /// <summary>
        /// The task panel is visible only while it holds a task.
        /// </summary>
        protected override void ShowTask(FileTask task)
        {
            taskPanel.SetTask(task);
            WpfUtil.SetVisibility(taskPanel.HasTask(), taskPanel);
        }

        protected override void ReportProgress(IFileTaskProgress progress) => ReportProgress(progressView, progress);

        private bool ValidatePath()
        {
            if (!pathPicker.ValidateInput(true, null))
            {
                return false;
            }

            return true;
        }

        private void PathButton_Click(object sender, RoutedEventArgs e) => pathPicker.Commit();

        private void StartButton_Click(object sender, RoutedEventArgs e) => StartDownload();

        private void ConfirmButton_Click(object sender, RoutedEventArgs e) => Confirm();

        private void CancelButton_Click(object sender, RoutedEventArgs e) => Dismiss();

        private void TaskPanel_StopRequested(object sender, EventArgs e) => StopTask();

        private void TaskPanel_Closed(object sender, EventArgs e) => WpfUtil.SetVisibility(false, taskPanel);

        public string GetPath() => pathPicker.GetTrimmedText();

        public void SetPath(string path) => pathPicker.SetText(path);

        /// <summary>
        /// Converts the combo box index straight to the enum, relying on the order set in the
        /// constructor.
        /// </summary>
        public OnDownloadedFileExists GetConflictPolicy() => (OnDownloadedFileExists)conflictChoice.SelectedIndex;

        /// <summary>
        /// An invalid path stops here before any state changes. Otherwise the chosen path is saved
        /// as the working directory, so OnLocationChanged offers it as the default next time.
        /// </summary>
        private void StartDownload()
        {
            if (!ValidatePath())
            {
                return;
            }

            progressView.SetImage(ResourceKeys.GetImage(StringTable.Get(1113113058)));
            progressView.SetText(GetPath());
            messageLog.Clear();
            Morph.Global.Configuration.WorkingDirectory = GetPath();
            Start(WindowHelper.GetContext(this));
            // Called after Start so the layout switches to the running state if the task is
            // running.
            UpdateVisibility();
        }

        public static void Show(ILocation location, List<string> files, Window owner)
        {
            // Location is set after SetFiles. OnLocationChanged reads the
            // file list, so that setter must run with files present.
            var window = new DownloadFilesWindow();
            window.SetFiles(files);
            window.Location = location;
            window.Owner = owner;
            // Modeless: Show returns at once and the window runs on its own.
            window.Show();
        }

        public static void Show(ConnectionInfo connection, Window owner)
        {
            // A null connection opens nothing.
            if (connection != null)
            {
                Show(connection.Location, connection.GetFiles(), owner);
            }
        }
    }
}

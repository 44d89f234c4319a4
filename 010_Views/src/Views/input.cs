/*
 * Defines WPF controls for a data view: a column status indicator, a date text box with a picker
 * button, two command editors and an icon list item. ColumnStatusIndicator holds a column profile
 * and one chosen count; its Show methods pick the caption, colour and count, and Update restyles
 * the control from them. DateTimePickerTextBox keeps its date only as text, so ParseDate reads it
 * back and SetDateValue writes it and raises the change event. Each editor loads a command into
 * its controls in ShowProperties, logs differences in GetPropertyChanges and writes the values
 * back in Apply. GetPropertyChanges has to run before Apply, because Apply overwrites the command
 * values it compares against.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Controls;

namespace Views
{
    /// <summary>
    /// A narrow fixed-width tile with a caption above a coloured bar. It shows one cell count from
    /// a ColumnProfile and switches the caption to the formatted count while the mouse is over it.
    /// </summary>
    internal sealed class ColumnStatusIndicator : UserControl
    {
        private readonly Label _label;
        private readonly Rectangle _bar;
        /// <summary>
        /// The count currently shown. Zero makes Update clear the bar, grey the label and disable
        /// the tile.
        /// </summary>
        private int _count;
        private Brush _color;
        private ColumnProfile _colProfile;
        private string _mouseOverText = string.Empty;
        private string _caption = string.Empty;

        public ColumnStatusIndicator()
        {
            // In design mode the child controls are never built and no content is set.
            if (WpfUtil.IsDesignMode())
                return;

            var grid = new Grid();
            Width = 42;
            // Three rows: a 6-pixel row, a row that takes the remaining height, and another
            // 6-pixel row. The label and the bar go into separate cells below.
            WpfUtil.AddGridRows(grid, new GridLength(6, GridUnitType.Pixel), new GridLength(1, GridUnitType.Star),
                new GridLength(6, GridUnitType.Pixel));

            // label
            // ====================
            _label = new Label
            {
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(0)
            };
            WpfUtil.AddToGrid(_label, grid, 0, 1, 1, 1);

            // text bar
            // ====================
            _bar = new Rectangle
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(0, 0, 0, 2)
            };
            WpfUtil.AddToGrid(_bar, grid, 0, 2, 1, 1);

            Content = grid;
        }

        private static readonly Brush _textBarBrush;
        private static readonly Brush _numBarBrush;
        private static readonly Brush _errorBarBrush;
        private static readonly Brush _nullBarBrush;

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // Enter and leave run the same refresh, which reads IsMouseOver to choose between the
            // count and the caption.
            UpdateLabel();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            UpdateLabel();
            base.OnMouseLeave(e);
        }

        private void UpdateLabel() =>
            _label.Content = IsMouseOver
                ? FormatCount(_count)
                : _caption;

        public ColumnProfile GetProfile() => _colProfile;

        /// <summary>
        /// A null profile forces the count to zero, so the tile goes blank and disabled. A non-null
        /// profile keeps the previous count until one of the Show methods reads a new one.
        /// </summary>
        public void SetProfile(ColumnProfile colProfile)
        {
            _colProfile = colProfile;

            // if no curProfile is given, then what are we measuring?
            if (_colProfile == null)
                _count = 0;

            Update();
        }

        private void Update()
        {
            // The tooltip joins the hover text and the count, for example "Error Cells: 12". It is
            // removed when the count is zero.
            ToolTip = _count > 0 ? string.Format("{0} {1}", _mouseOverText, _count) : null;
            _bar.Fill = _count > 0 ? _color : Brushes.Transparent;
            // FindResource throws if the "Blue" or "Gray" resource key cannot be found from this
            // control.
            _label.Foreground = _count > 0 ? (Brush) FindResource("Blue") : (Brush) FindResource("Gray");
            UpdateLabel();
            // Enabled only when a profile is set and there is something to show.
            IsEnabled = _colProfile != null && _count > 0;
        }

        /// <summary>
        /// Each Show method needs a profile set first, because GetProfile() is dereferenced
        /// directly and a null profile throws. The count is set before Update runs, so the bar,
        /// tooltip and enabled state match it.
        /// </summary>
        public void ShowTextStatus()
        {
            _caption = "TEXT";
            _mouseOverText = "Text-Include Empty Cells:";
            _color = GetTextBrush();
            _count = GetProfile().TextCount;
            Update();
        }

        public void ShowErrorStatus()
        {
            _caption = "ERRS";
            _mouseOverText = "Error Cells:";
            _color = GetErrorBrush();
            _count = GetProfile().ErrorCount;
            Update();
        }

        public void ShowNullStatus()
        {
            _caption = "NULL";
            _mouseOverText = "Empty Cells:";
            _color = GetNullBrush();
            _count = GetProfile().NullCount;
            Update();
        }

        public void ShowNumericStatus()
        {
            _caption = "NUMS";
            _mouseOverText = "Numeric Cells:";
            _color = GetNumericBrush();
            _count = GetProfile().NumCount;
            Update();
        }

        /// <summary>
        /// Counts under 100000 (compared as a double against 1e5) are returned as plain digits, so
        /// 99999 gives "99999". From 100000 up, the IsBetween check with a 1000000 upper bound
        /// chooses the "K" pattern, and larger counts use the "M" pattern. For example, 250000
        /// takes the K branch and 2000000 takes the M branch.
        /// </summary>
        public static string FormatCount(int count)
        {
            if (count < 1e5)
                return count.ToString();

            return NumberUtil.IsBetween(count, 100000, 1000000, true, true)
                ? count.ToString("0.#K", System.Globalization.CultureInfo.InvariantCulture) // 100K-1M
                : count.ToString("0.#M", System.Globalization.CultureInfo.InvariantCulture); // 1M+
        }

        public static Brush GetTextBrush()
        {
            return _textBarBrush;
        }

        public static Brush GetNumericBrush()
        {
            return _numBarBrush;
        }

        public static Brush GetErrorBrush()
        {
            return _errorBarBrush;
        }

        public static Brush GetNullBrush()
        {
            return _nullBarBrush;
        }
    }

    /// <summary>
    /// A text box whose template supplies a picker button. The date exists only as the box's text,
    /// and change listeners are told only when SetDateValue writes a different value.
    /// </summary>
    internal sealed class DateTimePickerTextBox : TextBox
    {
        /// <summary>
        /// A private delegate exposed through Add/RemoveChangedHandler instead of a public event.
        /// In this class it is raised only from SetDateValue, so typing in the box does not notify
        /// listeners.
        /// </summary>
        private EventHandler _dateChanged;

        public DateTimePickerTextBox()
        {
            Style = (Style) FindResource("TextBoxDateStyle");
        }

        public override void OnApplyTemplate()
        {
            // The `is { }` pattern skips the hookup when the template has no PART_Button.
            if ((Button) GetTemplateChild("PART_Button") is { } button)
                button.Click += OnDatePickerClick;
            base.OnApplyTemplate();
        }

        private void OnDatePickerClick(object sender, RoutedEventArgs e)
        {
            // The current text, or null if it does not parse, seeds the picker. The value is
            // written back only when PickDate returns true.
            var oldDateTime = ParseDate();
            if (FmDatePicker.PickDate(ref oldDateTime, Window.GetWindow(this)))
                SetDateValue(oldDateTime);
        }

        public DateTime? ParseDate()
        {
            DateTime? dateTime = null;
            if (!string.IsNullOrEmpty(Text))
            {
                // Parsing uses the current culture, the same culture SetDateValue formats with, so
                // written values read back.
                if (System.DateTime.TryParse(Text, out var newDateTime))
                    dateTime = newDateTime;
            }

            return dateTime;
        }

        public void SetDateValue(DateTime? newDateTime)
        {
            // Nullable equality makes this a no-op when the value is unchanged, including null
            // against empty or unparseable text. Because of this, setting null leaves invalid text
            // in place and raises no event.
            if (newDateTime == ParseDate())
                return;

            if (newDateTime.HasValue)
            {
                // A plain ToString() would drop the milliseconds. Here the short date pattern and
                // the long time pattern with ".fff" appended to its seconds token are combined so
                // the fractional part survives the round trip through ParseDate.
                if (newDateTime.Value.Millisecond > 0)
                {
                    // The pattern puts ".fff" after a seconds token. For example, "h:mm:ss tt"
                    // becomes "h:mm:ss.fff tt".
                    var fractionalSecondsFormat = System.Text.RegularExpressions.Regex.Replace(
                        System.Globalization.DateTimeFormatInfo.CurrentInfo.LongTimePattern, @"(\w)s\b", "$1s.fff");
                    Text = newDateTime.Value.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo
                        .ShortDatePattern + " " + fractionalSecondsFormat);
                }
                else
                {
                    // With no fraction, the parameterless ToString in the current culture writes
                    // the date and time in a form TryParse accepts back.
                    Text = newDateTime.Value.ToString();
                }
            }
            else
            {
                Text = string.Empty;
            }

            RaiseValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Blank or whitespace-only text counts as valid here, since it means no date. Only
        /// non-blank text that fails to parse is flagged.
        /// </summary>
        public bool HasInvalidText()
        {
            if (string.IsNullOrWhiteSpace(Text))
                return false;

            return !ParseDate().HasValue;
        }

        /// <summary>
        /// The first check catches unparseable text. The second catches blank text, which has no
        /// parsed value, so the method returns true only when a date parses. Both failures focus
        /// the box before showing the message.
        /// </summary>
        public bool ValidateInput(string primaryMessage)
        {
            if (HasInvalidText()) // has some text
            {
                Focus();
                MessageDisplay.ShowExcl(primaryMessage + " or remove the Date Constrait.");
                return false;
            }

            if (!ParseDate().HasValue)
            {
                Focus();
                MessageDisplay.ShowExcl(primaryMessage + " - please use a valid date format.",
                    this);
                return false;
            }

            return true;
        }

        public void AddChangedHandler(EventHandler eventHandler) => _dateChanged += eventHandler;

        public void RemoveChangedHandler(EventHandler eventHandler) => _dateChanged -= eventHandler;

        protected void RaiseValueChanged(EventArgs e)
        {
            _dateChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Interaction logic for CommandControlOneDriveDownloadFiles.xaml
    /// </summary>
    internal sealed partial class CommandControlOneDriveDownloadFiles
    {
        /// <summary>
        /// Editor for a download command: it picks the column holding the file list and the local
        /// target folder.
        /// </summary>
        public CommandControlOneDriveDownloadFiles(OneDriveCommandDownloadFiles cmdToEdit)
          : base(cmdToEdit)
        {
            InitializeComponent();
        }

        public OneDriveCommandDownloadFiles GetCommand()
          => (OneDriveCommandDownloadFiles)GetCommandObject();

        public override void ShowProperties()
        {
            // The notice is visible only while the action's first input has not been calculated,
            // because the column list shown below may then be incomplete.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, firstInputNotice);
            // The known columns come from the first input, and the command's current column name
            // is passed along with them. The trailing false is handed straight to the selector.
            fileListSelector.PopulateColumnNames(
                MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);
            // The control receives a clone, not the command's own path object. This is why
            // GetPropertyChanges compares with Equals.
            SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());
            UpdateControlsEnabled();
        }

        /// <summary>
        /// Each differing property is logged with its name, the command's current value and the
        /// value in the control. Unchanged properties are not logged.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection log)
        {
            if (GetFileListColumnName() != GetCommand().FileListColumnName)
                log.AddItem(GetCommand(), nameof(OneDriveCommandDownloadFiles.FileListColumnName), GetCommand().FileListColumnName, GetFileListColumnName());

            if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
            {
                log.AddItem(
                  GetCommand(),
                  nameof(OneDriveCommandDownloadFiles.LocalFolderPath),
                  GetCommand().LocalFolderPath,
                  GetLocalFolderPath()
                );
            }
        }

        public override void Apply()
        {
            GetCommand().FileListColumnName = GetFileListColumnName();
            GetCommand().LocalFolderPath = GetLocalFolderPath();
        }

        private string GetFileListColumnName()
        {
            return fileListSelector.SelectedValue;
        }

        private TypifiedPath GetLocalFolderPath()
        {
            return localFolderPathControl.TypifiedPath;
        }

        private void SetLocalFolderPath(TypifiedPath path)
        {
            localFolderPathControl.SetTypfiedPathWithColumnNames(path, GetColumnNames());
        }
    }

    /// <summary>
    /// Interaction logic for AmazonS3UploadFileEditor.xaml
    /// </summary>
    internal sealed partial class AmazonS3UploadFileEditor
    {
        #region Constructors

        /// <summary>
        /// The remote folder box gets a Browse button whose callback receives the box text and
        /// returns the chosen path.
        /// </summary>
        public AmazonS3UploadFileEditor()
        {
            InitializeComponent();
            remoteFolderSelector.InitializeEditor();
            remoteFolderSelector.AddCustomButton(ImageLoader.LoadImage("folder"), "Browse", new Func<string, string>(ShowFileBrowserDialog));
            remoteFolderSelector.SetHint("Remote folder path");
            // Enum values are read and written as SelectedIndex, so the items must keep the enum's
            // order for the casts below to hold.
            fileExistsOptionBox.SetItemsSource<FileExistsOption>(null);
        }

        public AmazonCommandUploadFile GetCommand() => (AmazonCommandUploadFile)GetCommandObject();

        #endregion

        #region Methods

        public override void Initialize(AmazonCommandBase command, Project proj, ActionContainer ac)
        {
            base.Initialize(command, proj, ac);
            // The command is cast to AmazonS3CommandBase. Any other command type throws an
            // InvalidCastException here.
            s3Control.Initialize((AmazonS3CommandBase)command, proj, ac);
        }

        /// <summary>
        /// The shared connection settings in s3Control are loaded first, then this editor's own
        /// fields. UpdateControlsEnabled runs last so it reads the loaded connection state.
        /// </summary>
        public override void ShowProperties()
        {
            s3Control.ShowProperties();
            SetLocalFilePath(GetCommand().LocalFilePath.Clone());
            SetDestinationFolderPath(GetCommand().RemoteFolderPath.Clone());
            SetFileExistsOption(GetCommand().FileExistsOption);
            UpdateControlsEnabled();
        }

        public override void GetPropertyChanges(NamedItemCollection log)
        {
            // The same order as ShowProperties: connection settings first, then the local path,
            // remote folder and file-exists option.
            s3Control.GetPropertyChanges(log);

            if (!GetLocalFilePath().Equals(GetCommand().LocalFilePath))
                log.AddItem(GetCommand(), nameof(AmazonCommandUploadFile.LocalFilePath), GetCommand().LocalFilePath, GetLocalFilePath());

            if (!GetDestinationFolderPath().Equals(GetCommand().RemoteFolderPath))
                log.AddItem(GetCommand(), nameof(AmazonCommandUploadFile.RemoteFolderPath), GetCommand().RemoteFolderPath, GetDestinationFolderPath());

            if (GetFileExistsOption() != GetCommand().FileExistsOption)
                log.AddItem(GetCommand(), nameof(AmazonCommandUploadFile.FileExistsOption), GetCommand().FileExistsOption, GetFileExistsOption());
        }

        public override void Apply()
        {
            s3Control.Apply();
            GetCommand().LocalFilePath = GetLocalFilePath();
            GetCommand().RemoteFolderPath = GetDestinationFolderPath();
            GetCommand().FileExistsOption = GetFileExistsOption();
        }

        /// <summary>
        /// Only s3Control is disposed.
        /// </summary>
        public override void Dispose() => s3Control.Dispose();

        private void DoAmazonServerTextBox_TextChanged(object sender, EventArgs e) => UpdateControlsEnabled();

        /// <summary>
        /// The remote folder can be edited only while s3Control reports it can connect. The
        /// text-changed handler above re-evaluates this on every edit.
        /// </summary>
        private void UpdateControlsEnabled() => remoteFolderSelector.SetInputEnabled(s3Control.CanConnect);

        // helpers

        /// <summary>
        /// Called when the custom browse button is clicked. 
        /// Opens a OpenFileDialog based on the supplied path.
        /// </summary>
        private string ShowFileBrowserDialog(string text)
            => s3Control.ShowFileBrowserDialog(text, false);

        private TypifiedPath GetLocalFilePath()
            => localFilePathControl.TypifiedPath;

        private void SetLocalFilePath(TypifiedPath newPath)
            => localFilePathControl.SetTypfiedPathWithColumnNames(newPath, GetColumnNames());

        private TypifiedText GetDestinationFolderPath()
            => remoteFolderSelector.TypifiedText;

        private void SetDestinationFolderPath(TypifiedText dirPath)
            => remoteFolderSelector.SetTypifiedText(dirPath, GetColumnNames());

        /// <summary>
        /// With no selection, SelectedIndex is -1 and the cast produces a FileExistsOption value of
        /// -1.
        /// </summary>
        private FileExistsOption GetFileExistsOption()
            => (FileExistsOption)fileExistsOptionBox.SelectedIndex;

        private void SetFileExistsOption(FileExistsOption fileExistsOption)
            => fileExistsOptionBox.SelectedIndex = (int)fileExistsOption;

        #endregion
    }

    internal sealed partial class IconListItem
    {
        public IconListItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A disabled item dims its icon to 30% opacity and switches the title to the disabled
        /// brush. The description copies the title brush, so any brush set through
        /// SetDescriptionBrush is replaced on every enabled change.
        /// </summary>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            iconImage.Opacity = IsEnabled ? 1 : 0.3;
            titleText.Foreground = IsEnabled ? ThemeBrushes.GetForegroundBrush() : ThemeBrushes.GetDisabledForegroundBrush();
            SetDescriptionBrush(titleText.Foreground);
        }

        public ImageSource Image
        {
            get => iconImage.Source;
            set => iconImage.Source = value;
        }

        public string Title
        {
            get => titleText.Text;
            set => titleText.Text = value;
        }

        public string Description
        {
            get => descriptionText.Text;
            set => descriptionText.Text = value;
        }

        public Brush GetDescriptionBrush()
        {
            return descriptionText.Foreground;
        }

        public void SetDescriptionBrush(Brush brush)
        {
            descriptionText.Foreground = brush;
        }
    }

}

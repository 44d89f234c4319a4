using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;

namespace Editors
{
    /// <summary>
    /// Interaction logic for g.xaml
    /// </summary>
    internal sealed partial class GoogleDriveUploadActionView : CommandEditorBase
    {
        public GoogleDriveUploadActionView(GoogleDriveCommandUploadFiles action):base(action)
        {
            InitializeComponent();

            // Options are reset before the picker is limited to choosing from its items source,
            // whose entries are resolved through ResolveTextValue.
            remoteFolderPicker.ResetOptions();
            // autocomplete text boxes can only select from within folders, it cannot be a data entry box or unexpected
            // actions will occur
            remoteFolderPicker.SelectFromListOnlyUsingItemsSource(AppHost.BuildDataTagIdentifier(StringTable.GetString(1647308473)), "ViewFtpFilesUploadFolder", t => ResolveTextValue(t));
        }

        /// <summary>
        /// Casts the current action to its native object type.
        /// </summary>
        /// <returns>
        /// The action.
        /// </returns>
        public GoogleDriveCommandUploadFiles GetAction()
        {
            return (GoogleDriveCommandUploadFiles)GetCommand();
        }

        public override void RefreshView()
        {
            // The hint shows only when the first input is not calculated.
            WpfUtil.SetVisibility(!((ActionBase)Action).IsFirstInputCalculated, _infoPanel);

            // insert the column into the list
            _comboBoxColumnNames.HarvestColumnNames(ActionHelpers.GetColumnNames(((ActionBase)Action).FirstInput, GetAction().FileListColumnName), GetAction().FileListColumnName, false);

            // set the value in TypifiedText control
            SetPathValueInAutocompleteControl(GetAction().RemoteFolderPath.Clone());

            RefreshFolderTree();
        }

        public override void ReportChanges(ChangeRecorder changes)
        {
            // Only fields that differ from the action are recorded, each with the action's current
            // value followed by the edited one.
            if (GetSelectedColumnName() != GetAction().FileListColumnName) { changes.AddSetter(GetAction(), nameof(GoogleDriveCommandUploadFiles.FileListColumnName), GetAction().FileListColumnName, GetSelectedColumnName()); }
            if (!GetRemoteFolderPath().Equals(GetAction().RemoteFolderPath)) { changes.AddSetter(GetAction(), nameof(GoogleDriveCommandUploadFiles.RemoteFolderPath), GetAction().RemoteFolderPath, GetRemoteFolderPath()); }
        }

        public override void WriteBackToAction()
        {
            // Unlike ReportChanges, both fields are written whether or not they changed.
            GetAction().FileListColumnName = GetSelectedColumnName();
            GetAction().RemoteFolderPath = GetRemoteFolderPath();
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns></returns>
        public override bool ValidateInput()
        {
            // Only the file-list column is checked here; the remote folder is not validated.
            if (!_comboBoxColumnNames.Validate("At least one column must be selected - please correct", null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refreshes the remote folder options.
        /// </summary>
        public override void RefreshFolderTree()
        {
            // Folder choices come from the connection model, while
            // SetPathValueInAutocompleteControl uses the first input or action model.
            remoteFolderPicker.GiveTextBoxControlThisTypifiedText(ObtainConnectionModel());
        }

        /// <summary>
        /// Resolves the given value
        /// </summary>
        private string ResolveTextValue(string value)
        {
            return ResolveTextValue(value, false, false);
        }
        #region Property Setters/Getters

        /// <summary>
        /// Gets the selected value from the drop down.
        /// </summary>
        /// <returns></returns>
        private string GetSelectedColumnName()
        {
            return _comboBoxColumnNames.SelectedValue;
        }

        /// <summary>
        /// Gets the remote folder path to that was typed in manually.
        /// </summary>
        /// <returns></returns>
        private TypifiedText GetRemoteFolderPath()
        {
            return remoteFolderPicker.TypifiedText;
        }

        /// <summary>
        /// Sets the remote folder path retrieved from this action.
        /// </summary>
        /// <param name="value"></param>
        private void SetPathValueInAutocompleteControl(TypifiedText value)
        {
            remoteFolderPicker.RefreshTextBoxControlAndAutocompleteOptions(value, ObtainFirstInputOrActionModel());
        }
        #endregion Property Setters/Getters
    }
}

using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Connections;
using Morph.CSContracts.Navigation;
using Morph.CSContracts.Sources;
using Morph.CSContracts.Util;
using Morph.DataDrivers.CustomControls;
using Morph.DataDrivers.Navigation;
using Morph.FSContracts;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for SharePointListFilesSettingsControl.xaml
    /// </summary>
    internal sealed partial class SharePointListFilesEditor : FileSettingsControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointListFilesEditor"/> class.
        /// </summary>
        /// <param name="command">
        /// The command.
        /// </param>
        public SharePointListFilesEditor(SharePointCommandListFiles command)
            : base(command)
        {
            this.InitializeComponent();

            // Choice mode is hidden so the path is entered only as text.
            this.textEditor.HideChoiceMode();
            // The suggestion messages for the folder path are built through FormatMessage.
            this.textEditor.ConfigureTextSuggestions(AppContext2.GetImage("ImageKey"), "Remote Folder Path", new Func<string, string>(this.FormatMessage));
        }

        #endregion

        #region Methods

        /// <summary>
        /// The GetCommand.
        /// </summary>
        /// <returns>
        /// The <see cref="SharePointCommandListFiles"/>.
        /// </returns>
        public SharePointCommandListFiles GetCommand()
        {
            // The constructor only accepts a SharePointCommandListFiles, so this cast holds for
            // the command passed in there.
            return (SharePointCommandListFiles)this.Command;
        }

        /// <summary>
        /// The FormatMessage.
        /// </summary>
        /// <param name="text">
        /// The text.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string FormatMessage(string text)
        {
            return this.GetHtmlMessage(text, false, false);
        }

        /// <summary>
        /// The GetRemoteFolderPath.
        /// </summary>
        /// <returns>
        /// The <see cref="TypifiedText"/>.
        /// </returns>
        private TypifiedText GetRemoteFolderPath()
        {
            return this.textEditor.TypifiedText;
        }

        /// <summary>
        /// The SetRemoteFolderPath.
        /// </summary>
        /// <param name="remoteFolderPath">
        /// The remoteFolderPath.
        /// </param>
        private void SetRemoteFolderPath(TypifiedText remoteFolderPath)
        {
            this.textEditor.BindWithMetaData(remoteFolderPath, this.GetMetaDataset());
        }

        #endregion

        #region Overrides

        /// <summary>
        /// The Undo.
        /// </summary>
        /// <param name="aop">
        /// The aop.
        /// </param>
        public override void Undo(ChangeRecorder aop)
        {
            // Only changed properties are recorded, so an unchanged editor adds no undo entries.
            if (this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath) == false)
            {
                // The recorded property name is "RemoteFolderPath", the same property ApplyChanges
                // sets.
                aop.UpdateProps(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }

            // Columns are compared element by element and in order, so reordering alone counts as
            // a change.
            if (this.GetCommand().Columns.SequenceEqual(this.GetColumns()) == false)
            {
                aop.UpdateProps(this.GetCommand(), "Columns", this.GetCommand().Columns, this.GetColumns());
            }
        }

        /// <summary>
        /// The ApplyChanges.
        /// </summary>
        public override void ApplyChanges()
        {
            this.GetCommand().RemoteFolderPath = this.GetRemoteFolderPath();
            this.GetCommand().Columns = this.GetColumns();
        }

        /// <summary>
        /// The IsValid.
        /// </summary>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        public override bool IsValid()
        {
            // The editor is invalid whenever the validator rejects the "SharePoint.Source" rule;
            // there is no other check.
            if (this.validator.Validate("SharePoint.Source") == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The RefreshBindings.
        /// </summary>
        public override void RefreshBindings()
        {
            // Text suggestions are on only when the control allows parameters, and this is
            // re-evaluated on each refresh.
            this.textEditor.SetTextSuggestionsEnabled(this.AllowsParameters());
        }

        #endregion
    }
}

using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Editor for the JSON modification command format.
    /// </summary>
    internal sealed class ModifyJsonFormatDialog :
        CommandFormatDialogBase, System.Windows.Markup.IComponentConnector
    {
        public ModifyJsonFormatDialog(ModifyJsonCommandFormat format)
            : base(format)
        {
            InitializeComponent();
            FormatModeBox.ppg<ModifyJsonFormatMode>();
        }

        public ModifyJsonCommandFormat GetCommandFormat()
        {
            return (ModifyJsonCommandFormat)chg();
        }

        public override void PopulateControls()
        {
            SetSelectedMode(GetCommandFormat().FormatMode);
        }

        public override void ReportChanges(ChangeRecorder _)
        {
            if (GetSelectedMode() != GetCommandFormat().FormatMode)
            {
                _.cxn(GetCommandFormat(), StringTable.bgw(1647263091),
                      GetCommandFormat().FormatMode, GetSelectedMode());
            }
        }

        public override void ApplyChanges()
        {
            GetCommandFormat().FormatMode = GetSelectedMode();
        }

        private ModifyJsonFormatMode GetSelectedMode()
        {
            return (ModifyJsonFormatMode)FormatModeBox.SelectedIndex;
        }

        private void SetSelectedMode(ModifyJsonFormatMode _)
        {
            FormatModeBox.SelectedIndex = (int)_;
        }

        /// <summary>
        ///InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.bgw(1647263106), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.FormatModeBox = ((EnumComboBox2)(target));
                return;
            }
            this._contentLoaded = true;
        }
        internal EnumComboBox2 FormatModeBox;
        private bool _contentLoaded;
    }
}

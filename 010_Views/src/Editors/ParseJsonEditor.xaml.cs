/*
 * Edits the two settings of a ParseJsonAction through a check box and a combo box. ShowProperties
 * copies the action's values into the controls, and Apply writes the control values back onto the
 * action. GetPropertyChanges compares the controls with the action before Apply runs, and records
 * the old and new value for each setting that differs.
 */
using System;
using System.Windows;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class ParseJsonEditor : ActionEditorBase
    {
        public ParseJsonEditor()
        {
            InitializeComponent();

            // Fills the combo from the enum, so the item at index i stands for the enum value
            // whose integer is i; GetParsingMode and SetParsingMode depend on that match.
            ParsingModeCombo.SetValues< JsonParsingMode >();
        }

        public ParseJsonAction GetParseAction()
        {
            return ( ParseJsonAction )Action;
        }

        public override void ShowProperties()
        {
            SetDontDeleteOriginalColumn(
                GetParseAction().DontDeleteOriginalColumn );

            SetParsingMode(
                GetParseAction().ParsingMode );
        }

        public override Boolean Validate()
        {
            // No control value is checked, so Apply may always follow.
            return true;
        }

        public override void Apply()
        {
            GetParseAction().DontDeleteOriginalColumn =
                GetDontDeleteOriginalColumn();

            GetParseAction().ParsingMode =
                GetParsingMode();
        }

        public override void GetPropertyChanges( ChangeTracker changeChecker )
        {
            if( GetDontDeleteOriginalColumn() != GetParseAction().DontDeleteOriginalColumn )
            {
                changeChecker.AddChange( "Don't Delete Original Column",
                    GetParseAction().DontDeleteOriginalColumn, GetDontDeleteOriginalColumn() );
            }

            if( GetParsingMode() != GetParseAction().ParsingMode )
            {
                changeChecker.AddChange( "Parsing Mode",
                    GetParseAction().ParsingMode, GetParsingMode() );
            }
        }

        #region Properties

        public override Size DialogSize
        {
            get { return new Size( 350, 200 ); }
        }

        #endregion

        #region Controls

        private Boolean GetDontDeleteOriginalColumn()
        {
            // Reading Value throws if the check box is in its indeterminate state, because
            // IsChecked is then null.
            return KeepOriginalCheck.IsChecked.Value;
        }

        private void SetDontDeleteOriginalColumn( Boolean value )
        {
            KeepOriginalCheck.IsChecked = value;
        }

        public JsonParsingMode GetParsingMode()
        {
            // The index is cast straight to the enum, so with no selection an index of -1 becomes
            // an enum value with integer -1.
            return ( JsonParsingMode )ParsingModeCombo.SelectedIndex;
        }

        public void SetParsingMode( JsonParsingMode value )
        {
            ParsingModeCombo.SelectedIndex = ( Int32 )value;
        }

        #endregion
    }
}

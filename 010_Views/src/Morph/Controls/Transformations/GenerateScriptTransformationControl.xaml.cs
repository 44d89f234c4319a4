/*
 * Edits the properties of a GenerateScriptTransformation in a WPF form with three inputs: a script
 * type, a SQL dialect and a file name. ShowPropertiesOverride loads the transformation's values
 * into the controls. GetPropertyChangesOverride lists the values that differ from the
 * transformation. Apply writes them back and then runs GenerateScriptDriver on the first input's
 * dataset. The dialect is shown, validated, compared and written only when the script type is Ddl.
 * Changing the script type re-runs the visibility and file-filter setup.
 */
namespace Morph.Controls.Transformations
{
    using System;
    using System.Windows.Controls;
    using Morph.CSContracts.DataConnectors.SqlDialectsType;
    using Morph.CSContracts.Transformations;
    using Morph.CSContracts.Util;
    using Morph.CSContracts;
    using Morph.DataDrivers.Script;
    using Views;

    /// <summary>
    /// Interaction logic for GenerateScriptTransformationControl.xaml
    /// </summary>
    internal partial class GenerateScriptTransformationControl : ActionEditorBase
    {
        public GenerateScriptTransformationControl()
        {
            InitializeComponent();
            // The open button is set up on Loaded rather than in the constructor, where GetProject
            // may not yet have a project to pass.
            this.Loaded += this.control_Loaded;
        }

        private void control_Loaded(
            Object sender,
            EventArgs e)
        {
            // Initialize the File Name control to display the file open icon
            this.ctlFileName.ShowOpenButton(
                "File Open Icon",
                this.GetProject(),
                null);
        }

        /// <summary>
        /// Casts the editor's action on every read, so this editor must only be given a
        /// GenerateScriptTransformation.
        /// </summary>
        public Morph.CSContracts.Transformations.GenerateScriptTransformation CastedTransformation
        {
            get
            {
                return (Morph.CSContracts.Transformations.GenerateScriptTransformation)this.GetAction();
            }
        }

        public override void ShowPropertiesOverride()
        {
            this.cboScriptType.Initialize(this.CastedTransformation.ScriptType);
            // A NullSqlDialectType is passed as null, so the combo shows no selection instead of
            // that placeholder.
            this.cboSqlDialectType.Initialize(
                SqlDialectTypesRegistry.GetAll(),
                this.CastedTransformation.SqlDialectType is NullSqlDialectType ? null : this.CastedTransformation.SqlDialectType);
            // The control gets FileName.Clone() rather than the transformation's own object; later
            // changes are found by comparing the two with Equals.
            this.FileName = this.CastedTransformation.FileName.Clone();

            // Both calls read ScriptType from cboScriptType, so that combo must be initialized
            // first.
            this.SetVisibilityOfControls();
            this.InitializeFileControl();
        }

        public override void SetInitialFocus()
        {
            this.cboScriptType.Focus();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // Script type
            if (this.ScriptType != this.CastedTransformation.ScriptType)
            {
                propertyChanges.Add(
                    "Script Type",
                    this.CastedTransformation.ScriptType,
                    this.ScriptType);
            }

            // SQL dialect type
            if (this.ScriptType == ScriptType.Ddl &&
                !Object.Equals(this.SqlDialectType, this.CastedTransformation.SqlDialectType))
            {
                // Checked only for Ddl, matching Apply, so a stale dialect under another script
                // type is never reported as a change.
                propertyChanges.Add(
                    "SQL Dialect Type",
                    this.CastedTransformation.SqlDialectType,
                    this.SqlDialectType);
            }

            // File name
            if (!this.FileName.Equals(this.CastedTransformation.FileName))
            {
                propertyChanges.Add(
                    "File Name",
                    this.CastedTransformation.FileName,
                    this.FileName);
            }
        }

        public override void Apply()
        {
            this.CastedTransformation.ScriptType = this.ScriptType;

            // For other script types the transformation keeps whatever dialect it already had.
            if (this.CastedTransformation.ScriptType == ScriptType.Ddl)
            {
                this.CastedTransformation.SqlDialectType = this.SqlDialectType;
            }

            this.CastedTransformation.FileName = this.FileName;

            // Generation runs as part of Apply, after all three values have been stored.
            GenerateScriptDriver.GenerateScript(this.CastedTransformation, this.CastedTransformation.FirstInput.Dataset);
        }

        /// <summary>
        /// Stops at the first failure: the file name is checked first, then the dialect only for
        /// Ddl.
        /// </summary>
        public override bool Validate()
        {
            if (!this.ctlFileName.Validate(null, null))
            {
                return false;
            }
            
            if (this.ScriptType == ScriptType.Ddl &&
                !this.cboSqlDialectType.ValidateSelection("SQL Dialect Type", null))
            {
                return false;
            }

            return true;
        }

        public override bool ValidateRelativePath()
        {
            return this.ctlFileName.ValidateRelativePath();
        }

        private ScriptType ScriptType
        {
            get
            {
                return this.cboScriptType.SelectedEnumValue<ScriptType>();
            }
        }

        private ISqlDialectType SqlDialectType
        {
            get
            {
                // No selection yields null; GetSelectedValue is only called when an item is
                // selected.
                if (this.cboSqlDialectType.SelectedItem == null)
                {
                    return null;
                }

                return this.cboSqlDialectType.GetSelectedValue<ISqlDialectType>();
            }

            set
            {
                // Mirrors ShowPropertiesOverride, so a NullSqlDialectType clears the combo instead
                // of being selected.
                if (value is NullSqlDialectType)
                {
                    value = null;
                }

                this.cboSqlDialectType.SetSelectedValue(value);
            }
        }
        
        private TypifiedPath FileName
        {
            get
            {
                return this.ctlFileName.TypifiedPath;
            }

            set
            {
                this.ctlFileName.TypifiedPath = value;
            }
        }

        private void SetVisibilityOfControls()
        {
            // The dialect label and combo are visible only for Ddl.
            WpfUtil.SetVisibility(this.ScriptType == ScriptType.Ddl, this.tbSqlDialectType, this.cboSqlDialectType);

            // Tells the context that properties changed, so anything that depends on them can
            // react to a new script type.
            this.GetContext().OnPropertiesChanged();
        }

        /// <summary>
        /// Ddl and PlSql both use .sql, and T4Metadata uses .tt; other types leave DefaultExt and
        /// Filter unchanged.
        /// </summary>
        private void InitializeFileControl()
        {
            switch (this.ScriptType)
            {
                case ScriptType.Ddl:
                    this.ctlFileName.DefaultExt = ".sql";
                    this.ctlFileName.Filter = "SQL file (*.sql)|*.sql";
                    break;

                case ScriptType.PlSql:
                    this.ctlFileName.DefaultExt = ".sql";
                    this.ctlFileName.Filter = "SQL file (*.sql)|*.sql";
                    break;

                case ScriptType.T4Metadata:
                    this.ctlFileName.DefaultExt = ".tt";
                    this.ctlFileName.Filter = "T4 Template file (*.tt)|*.tt";
                    break;

                default: break;
            }
            // For example, T4Metadata ends with "T4 Template file (*.tt)|*.tt|All files
            // (*.*)|*.*".
            this.ctlFileName.Filter += "|All files (*.*)|*.*";
        }

        /// <summary>
        /// Re-applies visibility and the file filter so they follow the newly chosen script type.
        /// </summary>
        private void cboScriptType_SelectionChanged(
            Object sender,
            SelectionChangedEventArgs e)
        {
            this.SetVisibilityOfControls();

            this.InitializeFileControl();
        }
    }
}

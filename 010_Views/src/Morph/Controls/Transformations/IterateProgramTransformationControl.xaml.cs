/*
 * Edits an action that runs an external program. The user sets the program path, a
 * working-directory expression, an arguments expression and whether to halt on a non-zero exit
 * code. ShowPropertiesOverride loads these from the action. When the first input is calculated, it
 * also offers that input's field names to the arguments and working-directory controls.
 * GetPropertyChangesOverride lists the values that differ from the action, Apply copies all four
 * back, and Validate checks only the program path.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Morph.Controls.Transformations
{
    internal partial class IterateProgramActionControl : Views.ActionEditorBase
    {
        public IterateProgramActionControl()
        {
            this.InitializeComponent();
        }


        public IterateProgramAction CastedTransformation
        {
            get
            {
                return (IterateProgramAction)this.Action;
            }
        }


        public override void ShowPropertiesOverride()
        {
            // Path and directory are loaded through Clone. GetPropertyChangesOverride later
            // compares them with Equals rather than by reference.
            this.ProgramPath = this.CastedTransformation.ProgramPath.Clone();
            this.WorkingDirectory = this.CastedTransformation.WorkingDirectory.Clone();

            this.Arguments = this.CastedTransformation.Arguments;
            this.HaltIfExitCodeIsNotZero = this.CastedTransformation.HaltIfExitCodeIsNotZero;
            // Field names are passed only for a calculated first input. Otherwise neither control
            // receives names here.
            if (this.Action.IsFirstInputCalculated)
            {
                this.ctlArguments.SetVariableNames(this.Action.FirstInput.Dataset.FieldNames);
                this.ctlWorkingDirectory.ColumnNames = this.Action.FirstInput.Dataset.FieldNames;
            }
        }
        
        
        public override void SetInitialFocus()
        {
            this.ctlProgramPath.Focus();
        }


        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // The typed path and expression values use Equals. The string and bool values below
            // use !=, which compares string contents in C#.
            if (!this.ProgramPath.Equals(this.CastedTransformation.ProgramPath))
            {
                propertyChanges.Add("ProgramPath", this.CastedTransformation.ProgramPath, this.ProgramPath);                
            }

            if (!this.WorkingDirectory.Equals(this.CastedTransformation.WorkingDirectory))
            {
                propertyChanges.Add("WorkingDirectory", this.CastedTransformation.WorkingDirectory, this.WorkingDirectory);                
            }

            if (this.Arguments != this.CastedTransformation.Arguments)
            {
                propertyChanges.Add("Arguments", this.CastedTransformation.Arguments, this.Arguments);                
            }

            if (this.HaltIfExitCodeIsNotZero != this.CastedTransformation.HaltIfExitCodeIsNotZero)
            {
                propertyChanges.Add("HaltIfExitCodeIsNotZero", this.CastedTransformation.HaltIfExitCodeIsNotZero, this.HaltIfExitCodeIsNotZero);                
            }
        }


        public override void Apply()
        {
            this.CastedTransformation.ProgramPath = this.ProgramPath;
            this.CastedTransformation.WorkingDirectory = this.WorkingDirectory;
            this.CastedTransformation.Arguments = this.Arguments;
            this.CastedTransformation.HaltIfExitCodeIsNotZero = this.HaltIfExitCodeIsNotZero;
        }


        /// <summary>
        /// Only the program path is validated, with null passed to its control. Arguments and
        /// working directory are accepted as entered.
        /// </summary>
        public override bool Validate()
        {
            if (!this.ctlProgramPath.Validate(null))
            {
                return false;
            }
            
            return true;
        }


        private TypifiedPath ProgramPath
        {
            get
            {
                return this.ctlProgramPath.TypifiedPath; 
            }
            set
            {
                this.ctlProgramPath.TypifiedPath = value;
            }
        }


        /// <summary>
        /// The getter builds the value through GetTypifiedExpression, while the setter assigns the
        /// control's TypifiedExpression property.
        /// </summary>
        private TypifiedExpression WorkingDirectory
        {
            get
            {
                return this.ctlWorkingDirectory.GetTypifiedExpression();
            }
            set
            {
                this.ctlWorkingDirectory.TypifiedExpression = value;
            }
        }


        private string Arguments
        {
            get
            {
                return this.ctlArguments.Expression;
            }
            set
            {
                this.ctlArguments.Expression = value;
            }
        }


        /// <summary>
        /// IsChecked.Value requires the check box to hold true or false rather than null.
        /// </summary>
        private bool HaltIfExitCodeIsNotZero
        {
            get
            {
                return this.chkHaltIfExitCodeIsNotZero.IsChecked.Value;
            }
            set
            {
                this.chkHaltIfExitCodeIsNotZero.IsChecked = value;
            }
        }
    }
}

/*
 * Edits an action that runs an external program. Its settings are a program path, a working
 * directory, arguments, a halt-on-nonzero-exit flag and an output-capture flag. Arguments are
 * either static text or a calculated expression, chosen by two radio buttons. Each mode has its
 * own control. Switching modes enables that mode's control and empties the other.
 * ShowPropertiesOverride fills the controls, GetPropertyChangesOverride records any differences,
 * and Apply writes all six settings back.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System.Windows;
using System.Windows.Controls;
using Views;

namespace Morph.Controls.Transformations
{
   internal partial class RunProgramActionControl : ActionEditorBase
   {
      #region Constructors..................................................

      public RunProgramActionControl()
      {
         InitializeComponent();
      }

      #endregion

      public RunProgramAction CastedTransformation
      {
         get { return (RunProgramAction)Action; }
      }
      #region Public Methods................................................

      public override void ShowPropertiesOverride()
      {
         ProgramPath = CastedTransformation.ProgramPath.Clone();
         WorkingDirectory = CastedTransformation.WorkingDirectory.Clone();
         // UseCalculatedArguments must be set before Arguments, because the Arguments setter
         // writes into whichever control the radio selection picks. Reversing the two lines would
         // put the stored text into the wrong control.
         UseCalculatedArguments = CastedTransformation.UseCalculatedArguments;
         Arguments = CastedTransformation.Arguments;
         HaltIfExitCodeIsNotZero = CastedTransformation.HaltIfExitCodeIsNotZero;
         CaptureOutput = CastedTransformation.CaptureOutput;
      }


      public override void SetInitialFocus()
      {
         ctlProgramPath.Focus();
      }


      public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
      {
         // Each setting that differs is recorded with old then new value. nameof keeps these
         // labels in step with the property names, while Arguments uses a literal label.
         if (!this.ProgramPath.Equals(CastedTransformation.ProgramPath))
            propertyChanges.Add(nameof(RunProgramAction.ProgramPath), CastedTransformation.ProgramPath, ProgramPath); // No translation required

         if (!this.WorkingDirectory.Equals(CastedTransformation.WorkingDirectory))
            propertyChanges.Add(nameof(RunProgramAction.WorkingDirectory), CastedTransformation.WorkingDirectory, WorkingDirectory); // No translation required

         if (this.UseCalculatedArguments != CastedTransformation.UseCalculatedArguments)
            propertyChanges.Add(nameof(RunProgramAction.UseCalculatedArguments), CastedTransformation.UseCalculatedArguments, UseCalculatedArguments); // No translation required

         // Arguments are compared as plain strings from whichever mode is selected. A mode switch
         // that leaves both texts empty records no argument change.
         if (this.Arguments != CastedTransformation.Arguments)
            propertyChanges.Add("Arguments", CastedTransformation.Arguments, Arguments); // No translation required

         if (this.HaltIfExitCodeIsNotZero != CastedTransformation.HaltIfExitCodeIsNotZero)
            propertyChanges.Add(nameof(RunProgramAction.HaltIfExitCodeIsNotZero), CastedTransformation.HaltIfExitCodeIsNotZero, HaltIfExitCodeIsNotZero); // No translation required

         if (this.CaptureOutput != CastedTransformation.CaptureOutput)
            propertyChanges.Add(nameof(RunProgramAction.CaptureOutput), CastedTransformation.CaptureOutput, CaptureOutput); // No translation required
      }


      public override void Apply()
      {
         CastedTransformation.ProgramPath = ProgramPath;
         CastedTransformation.WorkingDirectory = WorkingDirectory;
         CastedTransformation.UseCalculatedArguments = UseCalculatedArguments;
         CastedTransformation.Arguments = Arguments;
         CastedTransformation.HaltIfExitCodeIsNotZero = HaltIfExitCodeIsNotZero;
         CastedTransformation.CaptureOutput = CaptureOutput;
      }


      public override bool Validate()
      {
         // Only the program path is validated; the working directory and arguments are not
         // checked.
         if (!ctlProgramPath.Validate(null, null))
            return false;

         return true;
      }

      #endregion

      #region User Interface Event Handling.................................

      /// <summary>
      /// Both radio buttons share one routine, since checking either one changes which argument
      /// control is usable.
      /// </summary>
      void rbArgumentsCalculated_Checked(object sender, RoutedEventArgs e)
      {
         SetAvailabilityOfArgumentsControls();
      }

      void rbArgumentsStatic_Checked(object sender, RoutedEventArgs e)
      {
         SetAvailabilityOfArgumentsControls();
      }
      /// <summary>
      /// The popup button is enabled only in static mode, so the returned text goes into the static
      /// text box. A null result leaves the arguments unchanged.
      /// </summary>
      void btnPopup_Click(object sender, RoutedEventArgs e)
      {
         string enlargedValue = Morph.Parameters.ParameterizedTextDialog.ShowParameterizedTextDialog(Arguments, null, null, Window.GetWindow(this));
         if (enlargedValue != null)
            Arguments = enlargedValue;
      }
      #endregion

      #region Private Properties.............................................

      TypifiedPath ProgramPath
      {
         get
         {
            return ctlProgramPath.TypifiedPath;
         }

         set
         {
            ctlProgramPath.TypifiedPath = value;
         }
      }


      TypifiedExpression WorkingDirectory
      {
         get
         {
            return ctlWorkingDirectory.TypifiedExpression;
         }

         set
         {
            ctlWorkingDirectory.TypifiedExpression = value;
         }
      }


      bool UseCalculatedArguments
      {
         get
         {
            return rbArgumentsCalculated.IsChecked.Value;
         }

         // The static button is set before the calculated one, and both are always assigned, so
         // exactly one is checked.
         set
         {
            rbArgumentsStatic.IsChecked = !value;
            rbArgumentsCalculated.IsChecked = value;
         }
      }


      /// <summary>
      /// Reads and writes are routed by the current mode. For example, with calculated selected,
      /// reading returns the expression and ignores any static text.
      /// </summary>
      string Arguments
      {
         get
         {
            if (UseCalculatedArguments)
               return ctlArgumentsCalculated.Expression;
            else
               return txtArgumentsStatic.Text;
         }

         set
         {
            if (UseCalculatedArguments)
               ctlArgumentsCalculated.Expression = value;
            else
               txtArgumentsStatic.Text = value;
         }
      }


      bool HaltIfExitCodeIsNotZero
      {
         get
         {
            return chkHaltIfExitCodeIsNotZero.IsChecked.Value;
         }

         set
         {
            chkHaltIfExitCodeIsNotZero.IsChecked = value;
         }
      }


      bool CaptureOutput
      {
         get
         {
            return chkCaptureOutput.IsChecked.Value;
         }

         set
         {
            chkCaptureOutput.IsChecked = value;
         }
      }
      #endregion

      /// <summary>
      /// Each mode's controls are enabled only in that mode, and whichever control ends up disabled
      /// is emptied. As a result only one mode holds argument text. For example, switching from
      /// static "-v" to calculated clears "-v" from the text box.
      /// </summary>
      private void SetAvailabilityOfArgumentsControls()
      {
         WpfUtil.EnableControls(this.UseCalculatedArguments, this.ctlArgumentsCalculated);
         WpfUtil.EnableControls(!this.UseCalculatedArguments, this.txtArgumentsStatic, this.btnPopup);

         if (!this.ctlArgumentsCalculated.IsEnabled)
            this.ctlArgumentsCalculated.Expression = string.Empty;

         if (!this.txtArgumentsStatic.IsEnabled)
            this.txtArgumentsStatic.Text = string.Empty;
      }
   }
}

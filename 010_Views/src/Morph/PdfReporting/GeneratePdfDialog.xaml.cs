/*
 * Collects the settings for PDF export: which pages to include, and whether the output file name
 * is automatic, a custom path, or a custom expression built from the module parameters.
 * ShowGeneratePdfDialog seeds the dialog through its properties, shows it modally and, on
 * acceptance, copies the choices back to the caller's ref and out parameters. Export and Apply
 * both run Validate and close with a positive result, and ApplyOnly tells the caller which of the
 * two was pressed. SetAvailabilityOfControls keeps the file-name controls in step with both
 * choices whenever either one changes.
 */
using Views;
using Morph.CSContracts;
using Morph.Licensing;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace Morph.PdfReporting
{
    [SuppressMessage("Usage", "CA1816:Dispose ändern, damit GC.SuppressFinalize aufgerufen wird")]
    internal partial class GeneratePdfDialog : DialogWindowBase
    {
        public GeneratePdfDialog()
        {
            InitializeComponent();
            // The page gives this box no options; UseExpressionForFileName reads index 0 as the plain path and 1 as
            // the expression.
            opUseExpressionForFileName.SetOptionsText("File name");
            opUseExpressionForFileName.SetOptionsText("Expression");
            // The expression editor is offered the module's parameter names. The path box gets the
            // project's file path as its reference, or null when there is no project.
            ctlFileExpression.SetColumnNames(Global.Module.Parameters.Names);
            ctlFileName.SetReferencePath(Global.Project?.FilePath);
        }

        /// <summary>
        /// Set only by the Apply button, so false together with a positive result means Export was
        /// pressed.
        /// </summary>
        public bool ApplyOnly { get; private set; }

        protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			SizeToContent = SizeToContent.Manual;
		}

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
            // All three file-name controls are disabled while the automatic name is chosen. The
            // expression choice decides which one of the path box and the expression editor is
            // shown.
            ctlFileName.IsEnabled = UseCustomFileName;
            ctlFileExpression.IsEnabled = UseCustomFileName;
            opUseExpressionForFileName.IsEnabled = UseCustomFileName;

            WpfUtil.SetVisibility(!UseExpressionForFileName, ctlFileName);
            WpfUtil.SetVisibility(UseExpressionForFileName, ctlFileExpression);
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, each with its own message: at
        /// least one page is checked, the free-version page limit is kept, and then the file name
        /// is valid in whichever form is active.
        /// </summary>
        private bool Validate()
        {
            if (!chkselPages.GetCheckedTags().Any())
            {
                chkselPages.FocusFirst();

                MessageDialogs.ShowError(
                    "No pages selected." + Environment.NewLine + 
                    "Please select one or more pages for PDF creation.", 
                    this);

                return false;
            }

            // The free version caps the selection at 3 pages, so 4 checked pages fail the check
            // below while 3 pass. Licensed versions get int.MaxValue, and because the condition
            // also tests the license, they never reach the message.
            int pageLimit = LicenseManager.LicenseInfo.IsFreeVersion() ? 3 : int.MaxValue;

            if(LicenseManager.LicenseInfo.IsFreeVersion() && chkselPages.GetCheckedTags().Count > pageLimit)
            {
                MessageDialogs.ShowError(
                    $"The free version only supports PDF creation{Environment.NewLine}" +
                    $"up to a maximum number of {pageLimit} pages.{Environment.NewLine}" +
                    $"Please select fewer pages for PDF creation or{Environment.NewLine}and click on 'License...' to enter a license key.",
                    this);

                return false;
            }
    
            if (UseCustomFileName)
            {
                // A plain path must pass the box's own input check and be accepted as a path for
                // the current project. An expression must be non-empty and valid for the project.
                if (!UseExpressionForFileName)
                {
                    if (!ctlFileName.ValidateInput(true, null))
                    {
                        return false;
                    }

                    if (!ValidationHelper.ValidateProjectPath(Global.Project, ctlFileName.GetTrimmedText(), ctlFileName))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!ctlFileExpression.ValidateNotEmpty("Output Filename", false))
                    {
                        return false;
                    }

                    if (!ctlFileExpression.ValidateExpression("Output Filename", Global.Project))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Without a custom name, the project must already have a file path; the message
                // tells the user to save first or enter a custom name.
                if (String.IsNullOrEmpty(Global.Project.FilePath))
                {
                    MessageDialogs.ShowError(
                        "The Project hasn't been saved." + Environment.NewLine +
                        $"Please click on 'Save' to save the project first or enter{Environment.NewLine}a custom filename for PDF creation.",
                        this);

                    return false;
                }
            }

            return true;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!Validate())
            {
                return;
            }

            DialogResult = true;
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            if (!Validate())
            {
                return;
            }

            ApplyOnly = true;

            DialogResult = true;
        }

        private void rbFileName_Checked(object sender, RoutedEventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void opUseExpressionForFileName_SelectionChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        /// <summary>
        /// Page names are carried as the tags of the check boxes.
        /// </summary>
        public List<string> SelectedPageNames
        {
            get { return chkselPages.GetCheckedTags(); }
            set
            {
                chkselPages.SetCheckedTags(value);
            }

        }

        public List<string> PageNames
        {
            set { chkselPages.AddItems(value); }
        }
        
        public bool UseCustomFileName
        {
            get { return rbCustom.IsChecked.Value; }
            set
            {
                rbCustom.IsChecked = value;
                rbAutomatic.IsChecked = !value;
            }
        }
                
        public bool UseExpressionForFileName
        {
            get { return opUseExpressionForFileName.SelectedOptionIndex == 1; }
            set
            {
                opUseExpressionForFileName.SelectedOptionIndex = (value) ? 1 : 0;
            }
        }
        
        /// <summary>
        /// Reads and writes whichever control UseExpressionForFileName currently selects, so that
        /// property has to be set before this one.
        /// </summary>
        public string FileName
        {
            get
            {
                if (!UseExpressionForFileName)
                {
                    return ctlFileName.GetTrimmedText();
                }
                else
                {
                    return ctlFileExpression.Expression;
                }
            }
            set
            {
                if (UseExpressionForFileName)
                {
                    ctlFileExpression.Expression = value;
                }
                else
                {
                    ctlFileName.SetPathText(value);
                }
            }
        }

        public static bool ShowGeneratePdfDialog(
            ref string fileName,
            ref bool useExpressionForFileName,
            ref bool useCustomFileName,
            List<string> pageNames,
            ref List<string> selectedPageNames,
            out bool applyOnly,
            System.Windows.Window owner)
        {
            // Object initializer assignments run in the order written. UseExpressionForFileName
            // comes before FileName so the name lands in the matching control, and PageNames comes
            // before SelectedPageNames so the items are added before any are checked.
            GeneratePdfDialog dialog = new(){
                UseCustomFileName = useCustomFileName, 
                UseExpressionForFileName = useExpressionForFileName, 
                FileName = fileName, 
                PageNames = pageNames, 
                SelectedPageNames = selectedPageNames, 
                Owner = owner};

            var result = dialog.ShowDialog().Value;

            if (result)
            {
                fileName = dialog.FileName;
                useCustomFileName = dialog.UseCustomFileName;
                useExpressionForFileName = dialog.UseExpressionForFileName;
                selectedPageNames = dialog.SelectedPageNames;
                applyOnly = dialog.ApplyOnly;

                return result;
            }
            else
            {
                // On cancel, the ref arguments keep the caller's values and applyOnly is false.
                applyOnly = false;
                return result;
            }
        }

    }
}

/*
 * Shows a modal, resizable WPF dialog that lists a module's parameter entries, returning true only
 * when the user confirms with OK. The static ShowOverriddenParametersDialog sets the list, module
 * and owner before showing the window, and window_Loaded then fills the prompt and binds the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts;
using Views;
using SizeToContent = System.Windows.SizeToContent;


namespace Morph.Parameters
{
    /// <summary>
    /// Displays a custom dialog for overriding the parameters of a module
    /// </summary>
    internal partial class OverriddenParametersDialog : DialogWindowBase
    {
        public OverriddenParametersDialog()
        {
            InitializeComponent();
        }


        public List<ParameterInfo> OverriddenParameters { get; private set; }


        public Module Module { get; private set; }


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing stops the window from resizing itself to its content, so the user's
            // grip resizing sticks.
            SizeToContent = SizeToContent.Manual;
        }


        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no module, the prompt keeps its default text.
            if (Module != null)
            {
                // The module's display name appears in the prompt only when its project holds more
                // than one module.
                tbPrompt.Text = Module.Project.Modules.Count == 1
                    ? LocalizeText("Eenmalig geselecteerde parameterwaarden")
                    : string.Format(LocalizeText("Eenmalig geselecteerde parameterwaarden voor grafiek '{0}'"), Module.DisplayName);
            }


            ctlParameters.ItemsSource = OverriddenParameters;
        }


        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it and makes ShowDialog return true.
            DialogResult = true;
        }


        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }


        public static bool ShowOverriddenParametersDialog(List<ParameterInfo> overriddenParameters, Module module, Window owner = null)
        {
            // The initializer sets these properties before ShowDialog runs, so they are in place
            // when Loaded fires.
            var dlg = new OverriddenParametersDialog
            {
                OverriddenParameters = overriddenParameters,
                Module = module,
                Owner = owner
            };

            // A null result, from closing the window any other way, counts as false.
            return dlg.ShowDialog().GetValueOrDefault();
        }
    }
}

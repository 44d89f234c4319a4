using System;
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
// The parameter change the module picker lists is the one the main windows record (ParameterChange).
using ModuleEntry = ParameterChange;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ModulePickerWindow.xaml
    /// </summary>
    internal sealed partial class ModulePickerWindow : DialogWindowBase
    {
        List<ModuleEntry> modules;
        private Module module;

        /// <summary>
        /// Modal that lists module entries for confirmation; call ShowModal rather than
        /// constructing it directly so entries and module are set before Loaded runs.
        /// </summary>
        public ModulePickerWindow()
        {
            InitializeComponent();
            Loaded += workspaceBrowseModal_Loaded;
        }

        public List<ModuleEntry> GetModules() => modules;
        private void setModules(List<ModuleEntry> e) => modules = e;
        public Module GetModule() => module;
        private void setModule(Module e) => module = e;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = System.Windows.SizeToContent.Manual;
        }

        /// <summary>
        /// Runs on Loaded, after ShowModal has set modules and module, so the overview text and
        /// list binding see those values.
        /// </summary>
        void workspaceBrowseModal_Loaded(object sender, System.EventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);

            // With no module the overview text is left empty; the list is still bound.
            if (GetModule() != null)
            {
                // A project with exactly one module gets the single-module wording; otherwise the
                // module's display name fills the multi-module format.
                tb1Overview.Text = GetModule().Project.Modules.Count == 1 ? LocalizeText("Browse_Overview_single_") : string.Format(LocalizeText("Browse_Overview_multi_"), GetModule().DisplayName);
            }
            moduleList.ItemsSource = GetModules();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult leaves ShowDialog returning false, so ShowModal
            // reports the dialog as not confirmed.
            Close();
        }

        /// <summary>
        /// Displays the dialog.
        /// </summary>
        /// <param name="moduleEntries">The module entries to list.</param>
        /// <param name="moduleMOD">The module the dialog is shown for.</param>
        /// <param name="owner">The parent Window.</param>
        /// <returns>True if the dialog was confirmed.</returns>
        public static bool ShowModal(List<ModuleEntry> moduleEntries, Module moduleMOD, Window owner)
        {
            bool value = true;
            ModulePickerWindow dialog = new ModulePickerWindow();
            dialog.setModules(moduleEntries);
            dialog.setModule(moduleMOD);
            dialog.Owner = owner;
            // ShowDialog returns a nullable bool; only an explicit true counts as confirmed.
            var b = dialog.ShowDialog();
            return (b == true) && (value);
        }
    }
}

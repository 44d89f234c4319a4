/*
 * Shows two options of a catalog item command as toggles: PrimaryToggle holds reload-on-completion
 * and SecondaryToggle holds always-prompt. The base class reads and writes them through the
 * overridden get and set pair for each option. When the base turns off running or refreshing, the
 * matching toggle is disabled and also cleared.
 */
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Catalog.Commands;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class CatalogItemOptionsPage : CatalogCommandControl
    {
        public CatalogItemOptionsPage(CatalogItemCommandBase command) : base(command)
        {
            InitializeComponent();
        }

        protected override void SetIsRunCommand(bool enabled)
        {
            // Clearing after disabling means a greyed-out toggle can never carry a checked value
            // into the command.
            WpfUtil.EnableControls(enabled, PrimaryToggle);
            if (!enabled)
            {
                SetReloadOnCompletion(false);
            }
        }

        protected override void SetIsRefreshable(bool enabled)
        {
            WpfUtil.EnableControls(enabled, SecondaryToggle);
            if (!enabled)
            {
                SetAlwaysPrompt(false);
            }
        }

        #region Control/Command Binders
        protected override bool GetReloadOnCompletion()
        {
            // Reads IsChecked.Value, so the toggle must hold true or false rather than null.
            return this.PrimaryToggle.IsChecked.Value;
        }
        protected override void SetReloadOnCompletion(bool value)
        {
            this.PrimaryToggle.IsChecked = value;
        }

        protected override bool GetAlwaysPrompt()
        {
            return this.SecondaryToggle.IsChecked.Value;
        }
        protected override void SetAlwaysPrompt(bool value)
        {
            this.SecondaryToggle.IsChecked = value;
        }
        #endregion
    }
}

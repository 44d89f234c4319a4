/*
 * A modal dialog that lists actions in a four-column list and lets the user pick one.
 * ShowSelectActionDialog sets the owner and the actions before showing the dialog. OnDialogLoaded
 * fills the list, and after a true result the caller reads the chosen item's action. The OK button
 * is enabled only while a row is selected. OK, a double-click, or Return with a selection each
 * close the dialog as accepted. Window position, size and list layout are read from configuration
 * on initialization and written back on closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using static Morph.Global;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;

namespace Views
{
    internal sealed partial class SelectActionDialog : DialogWindowBase
    {
        /// <summary>
        /// Starts as an empty list; the private setter replaces it with the caller's list
        /// reference.
        /// </summary>
        private List<ActionBase> actions = new List<ActionBase>();

        public SelectActionDialog()
        {
            InitializeComponent();
            // The item type and the four columns, with widths 350, 100, 100 and 190, are set up
            // before any rows are added in OnDialogLoaded.
            actionList.abjz(typeof(SelectActionListItem));
            actionList.aboc(ResourceStrings.hzz(-1197686371), ResourceStrings.hzz(-1197686371), 350);
            actionList.aboc(ResourceStrings.hzz(-1197718395), ResourceStrings.hzz(-1197618887), 100);
            actionList.aboc(ResourceStrings.hzz(-1197659058), ResourceStrings.hzz(-1197571712), 100);
            actionList.aboc(ResourceStrings.hzz(-1197650122), ResourceStrings.hzz(-1197714086), 190);
            actionList.abmm(ResourceStrings.hzz(-1197659070));
            // A selection change re-evaluates the OK button; a double-click on a row accepts the
            // dialog.
            actionList.abnj(OnActionSelectionChanged);
            actionList.abnf(OnActionDoubleClick);
        }

        public List<ActionBase> Actions
        {
            get
            {
                return actions;
            }
            private set
            {
                actions = value;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Resizing is allowed and content sizing is switched off, so the saved size applied by
            // LoadLayout is kept rather than replaced by the content size.
            ResizeMode = ResizeMode.CanResizeWithGrip;
            SizeToContent = SizeToContent.Manual;
            LoadLayout();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Layout is saved on every close, including a close caused by setting DialogResult.
            SaveLayout();
            base.OnClosing(e);
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            // The list is filled here, after the object initializer in ShowSelectActionDialog has
            // already set Actions, and the OK state is then computed for the new rows.
            FillActionList(Actions);
            UpdateOkButton();
        }

        private void FillActionList(List<ActionBase> actionsToShow)
        {
            List<SelectActionListItem> items = new List<SelectActionListItem>();
            if (!CollectionUtil.IsListNullOrEmpty(actionsToShow))
            {
                foreach (ActionBase action in actionsToShow)
                {
                    // The table and module columns get null when the action has no table or
                    // module. The note has one resource string replaced by another before display.
                    SelectActionListItem item = new SelectActionListItem(ActionImages.dgi(action), action.LongDisplayName, (action.Table == null) ? null : action.Table.Name, (action.Module == null) ? null : action.Module.Name, action.Note.Replace(ResourceStrings.hzz(-1197617086), ResourceStrings.hzz(-1197605463)), action);
                    items.Add(item);
                }
            }
            actionList.abkf(items);
        }

        private void UpdateOkButton()
        {
            WpfUtil.EnableControls(GetSelectedAction() != null, new UIElement[]
            {
                okButton
            });
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the modal window and makes ShowDialog return
            // true.
            base.DialogResult = true;
        }

        private void OnActionSelectionChanged()
        {
            UpdateOkButton();
        }

        private void OnActionDoubleClick(int index)
        {
            // The clicked index is not used; the caller reads the selection through
            // GetSelectedAction after the dialog closes.
            base.DialogResult = true;
        }

        private void OnDialogKeyDown(object sender, KeyEventArgs e)
        {
            // Return accepts only when a row is selected, matching the OK button's enabled state.
            if (e.Key == Key.Return && GetSelectedAction() != null)
            {
                base.DialogResult = true;
            }
        }

        public ActionBase GetSelectedAction()
        {
            // Returns null when nothing is selected or the selected object is not a
            // SelectActionListItem.
            return (actionList.abkt() as SelectActionListItem)?.Action;
        }

        private void LoadLayout()
        {
            SelectActionDialogSettings settings = Configuration.SelectActionDialogConfiguration;
            ConfigurationUtil.ReadWindowLocationAndSize(this, settings.iiz());
            ActionListLayoutStore.lvt(actionList, settings.ijb());
        }

        private void SaveLayout()
        {
            SelectActionDialogSettings settings = Configuration.SelectActionDialogConfiguration;
            ConfigurationUtil.SaveWindowLocationAndSize(this, settings.iiz());
            ActionListLayoutStore.lvu(actionList, settings.ijb());
        }

        public static ActionBase ShowSelectActionDialog(List<ActionBase> actionsToShow, Window owner)
        {
            // Clears any cursor override, such as a busy cursor set by the caller, so it doesn't
            // stay over the dialog.
            Mouse.OverrideCursor = null;
            SelectActionDialog dialog = new SelectActionDialog
            {
                Owner = owner,
                Actions = actionsToShow
            };
            // ShowDialog returns a nullable bool; null and false, as on cancel or close, both give
            // a null result.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                return dialog.GetSelectedAction();
            }
            return null;
        }
    }
}

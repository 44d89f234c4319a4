/*
 * Asks for a password and lets the user pick which of a set of file specs it applies to, or choose
 * replace mode, which takes them all. PromptForPassword is the entry point: it builds the dialog,
 * copies the caller's values into its fields, shows it modally, and copies the results back into
 * the ref arguments only when the user confirms with OK. The fields must be set before the window
 * loads, because Init reads them on Loaded to fill the checked list. After each change,
 * EnableOrDisableControls works out the radio states, the list's visibility and whether OK is
 * enabled from the fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed partial class PasswordDialog : DialogWindowBase
    {
        /// <summary>
        /// When this is null, Init sets connectionModeChangeable, so the list stays empty and its
        /// controls are disabled.
        /// </summary>
        private IEnumerable< String > availableFileSpecs;
        private StringCollection selectedFileSpecs = new StringCollection();
        private Boolean uploadInParallel;
        /// <summary>
        /// While true, the radios, the list and the action panel are disabled by
        /// EnableOrDisableControls.
        /// </summary>
        private Boolean connectionModeChangeable = false;

        public PasswordDialog()
        {
            InitializeComponent();
        }

        public IEnumerable< String > GetSourceItems()
        {
            return availableFileSpecs;
        }

        public void SetSourceItems( IEnumerable< String > fileSpecs )
        {
            availableFileSpecs = fileSpecs;
        }

        private String GetPassword()
        {
            return PasswordInput.Password;
        }

        private void SetPassword( String value )
        {
            PasswordInput.Password = value;
        }

        private StringCollection GetSelectedFileSpecs()
        {
            return selectedFileSpecs;
        }

        private void SetSelectedFileSpecs( StringCollection value )
        {
            selectedFileSpecs = value;
        }

        public Boolean GetReplaceMode()
        {
            return uploadInParallel;
        }

        public void SetReplaceMode( Boolean value )
        {
            uploadInParallel = value;
        }

        private Boolean GetConnectionModeChangeable()
        {
            return connectionModeChangeable;
        }

        private void SetConnectionModeChangeable( Boolean value )
        {
            connectionModeChangeable = value;
        }

        protected override void OnInitialized( EventArgs e )
        {
            base.OnInitialized( e );

            // Runs once the markup has been loaded, so manual sizing with a resize grip replaces
            // whatever the markup set.
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        private void OnWindowLoaded( Object sender, RoutedEventArgs e )
        {
            WpfUtil.RemoveWindowMinimizeButton( this );
            WpfUtil.RemoveWindowMaximizeButton( this );

            Init();
        }

        private void Init()
        {
            if( GetSourceItems() == null )
            {
                SetConnectionModeChangeable( true );
            }

            if( !GetConnectionModeChangeable() )
            {
                if( GetSelectedFileSpecs() == null )
                {
                    // A null selection means every source item starts checked. A new collection is
                    // built from the source items, whatever sequence type the caller passed.
                    SetSelectedFileSpecs( new StringCollection( GetSourceItems() ) );
                }

                // For example, source items {a, b, c} with a null selection end up with all three
                // checked.
                EntryList.SetValues( GetSourceItems(), GetSelectedFileSpecs(), false );
            }

            EnableOrDisableControls();
        }

        private void OnOkButtonClick( Object sender, RoutedEventArgs e )
        {
            SetPassword( PasswordInput.Password );

            // In replace mode every entry counts as chosen, so the list is fully checked before it
            // is read; otherwise only the items the user checked are returned.
            if( GetReplaceMode() )
            {
                EntryList.CheckAll();
            }

            // The checked items go into a new collection, which becomes what PromptForPassword
            // hands back.
            SetSelectedFileSpecs( new StringCollection( EntryList.GetCheckedItems() ) );

            CloseWithOKResult();
        }

        private void CloseWithOKResult()
        {
            // Setting DialogResult on a modal WPF window closes it and makes ShowDialog return
            // true.
            DialogResult = true;
        }

        public static Boolean PromptForPassword( IEnumerable< String > fileSpecs, ref String password, ref StringCollection selectedFileSpecs, ref Boolean replaceMode, String prompt, String title, Window owner )
        {
            PasswordDialog dialog = new PasswordDialog();
            dialog.SetSourceItems( fileSpecs );
            dialog.SetPassword( password );
            dialog.SetSelectedFileSpecs( selectedFileSpecs );
            dialog.SetReplaceMode( replaceMode );
            // A null or empty title falls back to the application's product name.
            dialog.Title = !String.IsNullOrEmpty( title ) ? title : WpfUtil.GetApplicationProductName();

            if( owner != null )
            {
                dialog.Owner = owner;
            }

            // Closing in any way other than OK leaves DialogResult unset, so ShowDialog returns
            // false and the ref arguments keep the caller's values.
            Boolean result = dialog.ShowDialog().Value;

            if( result )
            {
                password = dialog.GetPassword();
                selectedFileSpecs = dialog.GetSelectedFileSpecs();
                replaceMode = dialog.GetReplaceMode();
            }

            return result;
        }

        private void OnSelectAllButtonClick( Object sender, RoutedEventArgs e )
        {
            EntryList.CheckAll();
        }

        private void OnClearAllButtonClick( Object sender, RoutedEventArgs e )
        {
            EntryList.UncheckAll();
        }

        private void OnOptionsChanged( Object sender, EventArgs e )
        {
            EnableOrDisableControls();
        }

        private void OnParallelChanged( Object sender, RoutedEventArgs e )
        {
            SetReplaceMode( true );

            EnableOrDisableControls();
        }

        private void OnSequentialChanged( Object sender, RoutedEventArgs e )
        {
            SetReplaceMode( false );

            EnableOrDisableControls();
        }

        private void EnableOrDisableControls()
        {
            // All four controls follow the one flag, and the radios are then set to mirror the
            // stored mode even while disabled.
            WpfUtil.EnableControls( !GetConnectionModeChangeable(), ReplaceRadio, KeepRadio, EntryList, ActionPanel );

            ReplaceRadio.IsChecked = GetReplaceMode();
            KeepRadio.IsChecked = !GetReplaceMode();

            // The list and its select and clear buttons are hidden in replace mode, since OK
            // checks every entry then anyway.
            WpfUtil.SetVisibility( !GetReplaceMode(), EntryList, ActionPanel );

            // OK is enabled only while the list gives back a non-null set of checked items.
            WpfUtil.EnableControls( EntryList.GetCheckedItems() != null, OkButton );
        }
    }
}

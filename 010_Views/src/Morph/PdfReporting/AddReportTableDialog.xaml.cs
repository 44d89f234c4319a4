/*
 * A modal picker that lists report tables, optionally grouped, and returns the table the user
 * chooses. ShowDialog fills Items, Groups and SelectedItem before showing the window, and the
 * Loaded handler hands them to the list control. OK or a double-click then writes the list's
 * selection back and closes the dialog.
 */
using Views;
using Morph.CSContracts;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Morph.PdfReporting
{
    [SuppressMessage("Usage", "CA1816:Dispose ändern, damit GC.SuppressFinalize aufgerufen wird")]
    internal partial class AddReportTableDialog : DialogWindowBase
    {
        public AddReportTableDialog()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Items, Groups and SelectedItem must be set before the window loads, because
        /// window_Loaded reads them only once.
        /// </summary>
        public List<Table> Items { get; set; }

        public Table SelectedItem { get; set; }

        public System.Collections.Generic.IList<Group> Groups { get; set; }

        protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

            // Switches from content-driven sizing to a window the user can resize with a grip.
            ResizeMode = ResizeMode.CanResizeWithGrip;
			SizeToContent = SizeToContent.Manual;
		}

        #endregion

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            lvwList.Initialize(Items, Groups, SelectedItem, string.Empty);
            SetAvailabilityOfControls();
        }

        private void lvwList_SelectionChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void lvwList_ItemDoubleClick(object sender, ObjectEventArgs<int> e)
        {
            Accept();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        private void SetAvailabilityOfControls()
        {
            btnOK.IsEnabled = lvwList.SelectedItem != null;
        }

        private void Accept()
        {
            // A double-click can arrive with nothing selected; in that case the dialog stays open.
            if (lvwList.SelectedItem != null)
            {
                SelectedItem = lvwList.SelectedItem;
                DialogResult = true;
            }
        }

        public static bool ShowDialog(List<Table> items, ref Table selectedItem, IList<Group> groups, Window owner = null)
        {
            // Without an explicit owner, the dialog is owned by the main window.
            AddReportTableDialog dialog = new(){Items = items, SelectedItem = selectedItem, Groups = groups, Owner = owner ?? Global.MainWindow};

            bool result = dialog.ShowDialog().Value;

            if (result)
            {
                // On cancel, the caller's selectedItem is left unchanged.
                selectedItem = dialog.SelectedItem;
            }

            return result;
        }

    }
}

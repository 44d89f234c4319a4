using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.Boards.SpeedDial;

namespace Editors
{
    /// <summary>
    /// Interaction logic for SpeedDialWindow.xaml
    /// </summary>
    internal sealed partial class SpeedDialWindow : DialogWindowBase
    {
        /// <summary>
        /// Must be set through SetSection before the window loads; LoadValues and OnOkClick both
        /// dereference it.
        /// </summary>
        private Morph.CSContracts.Boards.SpeedDial.SpeedDialSection section;
        /// <summary>
        /// Initializes a new instance of the <see cref="SpeedDialWindow"/> class.
        /// </summary>
        public SpeedDialWindow()
        {
            this.InitializeComponent();

            // The items are ints, which GetRowCount casts back through int?; an item of any other
            // type would fail that cast.
            this.RowCountBox.ItemsSource = Morph.CSContracts.Util.CollectionUtil.IntList(1, 2, 1);
        }
        /// <summary>
        /// Gets the object that is added to the dialog using SetSection, modified by the user.
        /// </summary>
        public Morph.CSContracts.Boards.SpeedDial.SpeedDialSection GetSection()
        {
            return this.section;
        }
        public void SetSection(Morph.CSContracts.Boards.SpeedDial.SpeedDialSection section)
        {
            this.section = section;
        }
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Set after base.OnInitialized so these values take precedence over any the base
            // dialog sets there.
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }

        private void OnWindowLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton(this);
            WpfUtil.RemoveWindowMinimizeButton(this);

            // Runs on Loaded, so the section must already be set when ShowDialog is called.
            this.LoadValues();
        }
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!this.ValidateInput()) return;

            // The section is modified only here, after validation passes; a cancelled dialog
            // leaves the object passed in unchanged.
            this.GetSection().DisplayName = this.GetSectionName();
            // Falls back to one row if nothing is selected.
            this.GetSection().RowCount = this.GetRowCount() ?? 1;

            this.DialogResult = true;
        }

        private void LoadValues()
        {
            this.SetSectionName(this.GetSection().DisplayName);
            // If RowCount is not one of the listed items, nothing ends up selected.
            this.SetRowCount(this.GetSection().RowCount);
        }
        private bool ValidateInput()
        {
            // Name is valid.
            if (!this.NameBox.ValidateNotEmpty("SpeedDialSectionDialog_NameRequiredError", false, null)) return false;

            // Row count is valid.
            if (!this.RowCountBox.ValidateRequired("SpeedDialSectionDialog_ColumnsRequiredError", null)) return false;

            return true;
        }
        private string GetSectionName()
        {
            return this.NameBox.Text.Trim();
        }
        private void SetSectionName(string name)
        {
            this.NameBox.Text = name;
        }
        private int? GetRowCount()
        {
            return (int?)this.RowCountBox.SelectedItem;
        }
        private void SetRowCount(int? rowCount)
        {
            this.RowCountBox.SelectedItem = rowCount;
        }
        /// <summary>
        /// Presents a dialog to allow the user to add or edit a "virtual" section in a speed dial, which cannot be used to execute a package or a command.
        /// </summary>
        /// <param name="section">If null, a new SpeedDialSection is created and modified; otherwise, the object passed in is modified when the user confirms the dialog.</param>
        /// <param name="owner">The owner for the dialog, or null for no owner.</param>
        /// <returns>The new or modified section, or null if the dialog was cancelled.</returns>
        public static Morph.CSContracts.Boards.SpeedDial.SpeedDialSection Edit(Morph.CSContracts.Boards.SpeedDial.SpeedDialSection section, System.Windows.Window owner)
        {
            if (section == null)
            {
                // A new section starts with a default name and one row; it is returned only if the
                // user confirms.
                section = new Morph.CSContracts.Boards.SpeedDial.SpeedDialSection { DisplayName = "SpeedDialSectionDialog_DefaultText", RowCount = 1 };
            }

            var dialog = new SpeedDialWindow();
            dialog.SetSection(section);
            dialog.Owner = owner;

            // ShowDialog returns bool?, and false or null both yield null. When editing, the
            // returned object is the same instance that was passed in.
            return dialog.ShowDialog() == true ? dialog.GetSection() : null;
        }
        /// <summary>
        /// Presents a dialog to allow the user to add a "virtual" section in a speed dial, which cannot be used to execute a package or a command.
        /// </summary>
        /// <param name="owner">The owner for the dialog, or null for no owner.</param>
        /// <returns>The new section, or null if the dialog was cancelled.</returns>
        public static Morph.CSContracts.Boards.SpeedDial.SpeedDialSection Edit(System.Windows.Window owner)
        {
            return Edit(null, owner);
        }
    }
}

/*
 * Edits a create-list transformation through a column-name text box and an item-list control.
 * ShowPropertiesOverride loads the transformation's values into these controls,
 * GetPropertyChangesOverride compares them with it, Validate checks them, and Apply writes them
 * back. Loading subscribes to clipboard changes and Dispose removes that handler. The paste and
 * reorder buttons are re-enabled or disabled on load, on each clipboard change and on each item
 * change.
 */
namespace Morph.Controls.Transformations
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using CSContracts;
    using CSContracts.Transformations;
    using CSContracts.Util;

    /// <summary>
    ///     Interaction logic for CreateListTransformationControl.xaml
    /// </summary>
    internal partial class CreateListTransformationControl
    {
        public CreateListTransformationControl()
        {
            InitializeComponent();
            // The clipboard subscription is made on Loaded rather than here, so Dispose is its
            // counterpart.
            Loaded += control_Loaded;
        }

        //// ____________________ INTERNAL INTERFACE ______________________


        public CreateListTransformation CastedTransformation
        {
            get { return (CreateListTransformation) GetAction(); }
        }


        public override void ShowPropertiesOverride()
        {
            ColumnName = CastedTransformation.ColumnName;
            // The cloned collection is handed to the list control, so edits there are compared
            // against the transformation's own Values until Apply.
            Values = CastedTransformation.Values.Clone();
        }

        public override void SetInitialFocus()
        {
            this.txtColumnName.Focus();
        }


        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // ColumnName is trimmed, so a value that differs only by surrounding spaces still
            // counts as a change.
            if (ColumnName != CastedTransformation.ColumnName)
                propertyChanges.Add("Description", CastedTransformation.ColumnName, ColumnName);

            // SequenceEqual is order-sensitive, so reordering items alone produces an "Items"
            // change.
            if (!Values.SequenceEqual(CastedTransformation.Values))
                propertyChanges.Add("Items", CastedTransformation.Values, Values);
        }


        public override void Apply()
        {
            CastedTransformation.ColumnName = ColumnName;
            CastedTransformation.Values = Values;
        }


        public override bool Validate()
        {
            // Stops at the first failing check, so only one message is raised per validation.
            if (
                !ValidationHelper.CheckRequired(this.txtColumnName, "Transformation_CreateList_NoColumnName", false, null)
                )
                return false;

            if (!this.ctlValues.ValidateNotEmpty("Transformation_CreateList_NoListItems"))
                return false;

            return true;
        }


        public override void Dispose()
        {
            AppServices.GetUiServices().GetClipboardMonitor().ClipboardChanged -= clipboardMonitor_ClipboardChanged;
        }

        private void SetAvailabilityOfControls()
        {
            // The paste button is enabled only while IsApplicationStopped returns true.
            WpfUtil.EnableControls(AppServices.GetApi().IsApplicationStopped(), this.btnPaste);
            // Reordering needs at least two items; with one item, Count > 1 is false and the
            // button is disabled.
            this.btnReorder.IsEnabled = Values.Count > 1;
        }

        //// ____________________ INTERNAL INTERFACE ______________________

        /// <summary>
        ///     Gets/sets the Column Name provided by the user.
        /// </summary>
        public string ColumnName
        {
            // Trimming here means a name of only spaces reads as empty.
            get { return this.txtColumnName.Text.Trim(); }
            set { this.txtColumnName.Text = value; }
        }

        /// <summary>
        ///     Gets/Sets the Values shown in the ValuesControl.
        /// </summary>
        public StringCollection Values
        {
            get { return this.ctlValues.GetItems(); }
            set { this.ctlValues.SetItems(value); }
        }



        //// ____________________ EVENT HANDLER ______________________

        /// <summary>
        ///     Event handler for the Loaded event of this UserControl.
        ///     Does the initial control setup.
        /// </summary>
        private void control_Loaded(object sender, EventArgs e)
        {
            // Removed again in Dispose, which keeps the monitor from calling this control after it
            // is gone.
            AppServices.GetUiServices().GetClipboardMonitor().ClipboardChanged += clipboardMonitor_ClipboardChanged;
            SetAvailabilityOfControls();
        }

        private void clipboardMonitor_ClipboardChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
        }

        private void btnPaste_Click(object sender, RoutedEventArgs e)
        {
            this.ctlValues.ImportFromClipboard();
        }

        private void btnReorder_Click(object sender, RoutedEventArgs e)
        {
            ReorderDialog<string>.ShowReorderDialog(Values, "", "Control_ListView_Reorder_Title",
                "Control_ListView_Reorder_Subtitle", null);
        }

        private void ctlValues_ItemsChanged(object sender, EventArgs e)
        {
            SetAvailabilityOfControls();
            // Every item change notifies the context, even if the list ends up equal to the
            // original.
            GetContext().NotifyChanged();
        }

        private void ctlValues_ListHeaderChanged(object sender, ConnectorErrorEventArgs e)
        {
            // An empty or null header leaves the name typed by the user unchanged.
            if(!string.IsNullOrEmpty(e.Value))
            {
                ColumnName = e.Value;
            }
            
        }

    }
}

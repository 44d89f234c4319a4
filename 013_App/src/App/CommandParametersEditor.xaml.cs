/*
 * Edits a list of command parameters shown as rows of an ItemsControl, where each row pairs a name
 * combo box with a value editor. SetParameters binds the rows to a CommandParameterCollection.
 * Once WPF has generated the row containers, OnStatusChanged fills every row from the name
 * choices, value hints, choice values and the two option flags, so later changes to these reach
 * the rows only after SetParameters or RefreshItems. Adding, removing and editing rows, as well as
 * changes inside rows, raise a changed event for the owner.
 */
namespace App
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.Controls;
    using Morph.CSContracts.CommandParameters;
    using Morph.CSContracts.Localization;
    using Morph.Wpf.Common.Utils;

    #endregion

    /// <summary>
    /// Interaction logic for CommandParametersEditor.xaml
    /// </summary>
    internal sealed partial class CommandParametersEditor
    {
        #region Fields

        /// <summary>
        /// Items offered by each row's value picker when the default value type is in use.
        /// </summary>
        private IEnumerable<string> choiceValues;

        /// <summary>
        /// Allowed parameter names; their count also caps how many rows the Add button permits.
        /// </summary>
        private IEnumerable<string> nameChoices;

        /// <summary>
        /// Free-text suggestions given to each row's value editor when free text is allowed.
        /// </summary>
        private IEnumerable<string> valueHints;
        private EventHandler changed;
        /// <summary>
        /// When true, new rows get the Value type and keep the literal label; when false, new rows
        /// get the Format type.
        /// </summary>
        private bool isValueTypeDefault = true;
        private bool isFreeTextAllowed = true;

        #endregion

        #region Constructors and Destructors

        public CommandParametersEditor()
        {
            this.InitializeComponent();
            // Row controls exist only after container generation, so they are configured from the
            // generator's status event rather than here.
            this.itemsControl.ItemContainerGenerator.StatusChanged += this.OnStatusChanged;
            ((INotifyCollectionChanged)this.itemsControl.Items).CollectionChanged += this.OnParametersChanged;
        }

        #endregion

        #region Public Methods and Operators

        public IEnumerable<string> GetChoiceValues()
        {
            return this.choiceValues;
        }

        public void SetChoiceValues(IEnumerable<string> value)
        {
            this.choiceValues = value;
        }

        public IEnumerable<string> GetNameChoices()
        {
            return this.nameChoices;
        }

        public void SetNameChoices(IEnumerable<string> value)
        {
            this.nameChoices = value;
        }

        public IEnumerable<string> GetValueHints()
        {
            return this.valueHints;
        }

        public void SetValueHints(IEnumerable<string> value)
        {
            this.valueHints = value;
        }

        #endregion

        #region Methods

        private void OnStatusChanged(object sender, EventArgs e)
        {
            if (this.itemsControl.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (CommandParameter commandParameter in this.itemsControl.Items)
                {
                    var pNameTextBox = WpfUtil.FindItemControl<MissingAwareComboBox>(this.itemsControl, commandParameter, "pnlValue", true);
                    // The row's current name is passed as the selection, matched case-sensitively
                    // since ignoreCase is false.
                    pNameTextBox.SetStringItems(this.GetNameChoices(), commandParameter.ParameterName, false);

                    var ctrValueTextBox = WpfUtil.FindItemControl<CommandParameterEditor>(this.itemsControl, commandParameter, "ctrValue", true);
                    // Without free text the reference label is removed; with it the editor gets
                    // the hints. The literal label and picker items follow the value type flag the
                    // same way below.
                    if (!this.IsFreeTextAllowed())
                    {
                        ctrValueTextBox.ExcludeReferenceLabel();
                    }
                    else
                    {
                        ctrValueTextBox.SetChoices(this.GetValueHints());
                    }

                    if (!this.IsValueTypeDefault())
                    {
                        ctrValueTextBox.ExcludeLiteralLabel();
                    }
                    else
                    {
                        ctrValueTextBox.SetPickerItems(this.GetChoiceValues());
                    }
                }
            }
        }

        private void OnParametersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Add, remove and reset change the row count, which is all the button states depend on.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.UpdateButtonStates();
            }
        }

        private void OnEditButtonClick(object sender, RoutedEventArgs e)
        {
            // The changed event fires only when the dialog reports confirmation.
            if (this.EditParameters())
            {
                this.RaiseChanged(EventArgs.Empty);
            }
        }

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            this.AddCommandParameter();
            this.RaiseChanged(EventArgs.Empty);
        }

        private void OnRemoveButtonClick(object sender, RoutedEventArgs e)
        {
            var imgButton = (ImageButton)sender;
            // Each remove button carries its row's parameter in Tag.
            this.RemoveCommandParameter((CommandParameter)imgButton.Tag);
            this.RaiseChanged(EventArgs.Empty);
        }

        private void OnParametersSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.RaiseChanged(EventArgs.Empty);
        }

        private void OnOptionChanged(object sender, EventArgs e)
        {
            this.RaiseChanged(EventArgs.Empty);
        }

        private Control FindControlErrors(string parameterName)
        {
            // Serves as the lookup for ValidateMissables: returns null when no row has the name,
            // and the first row's combo box when several do.
            var parameter = this.GetParameters().FirstOrDefault(x => x.ParameterName == parameterName);
            if (parameter == null)
            {
                return null;
            }

            return WpfUtil.FindItemControl<MissingAwareComboBox>(this.itemsControl, parameter, "pnlValue", false);
        }

        public void UpdateButtonStates()
        {
            // Add stays enabled while there are fewer rows than names, and Remove needs at least
            // two rows, so the last row cannot be removed. Example: with 3 names and 2 rows both
            // buttons are enabled; with 1 row, Remove is disabled.
            this.addButton.IsEnabled = this.GetNameChoices() != null && this.itemsControl.Items.Count < this.GetNameChoices().Count();
            this.removeButton.IsEnabled = this.itemsControl.Items.Count > 1;
        }

        /// <summary>
        /// Checks each row's name and then its value, returning false at the first failure, and
        /// passes afterRequired to every check. Only when all rows pass are the names checked as a
        /// whole.
        /// </summary>
        public bool ValidateParameters(Action afterRequired)
        {
            foreach (var parameter in this.GetParameters())
            {
                var pNameTextBox = WpfUtil.FindItemControl<MissingAwareComboBox>(this.itemsControl, parameter, "pnlValue", false);
                if (!pNameTextBox.ValidateRequired("text.required", afterRequired))
                {
                    return false;
                }

                var ctrValueTextBox = WpfUtil.FindItemControl<CommandParameterEditor>(this.itemsControl, parameter, "ctrValue", false);
                if (!ctrValueTextBox.ValidateValue(afterRequired))
                {
                    return false;
                }
            }

            if (!ValidationHelper.ValidateMissables(this.GetParameters().Select(x => x.ParameterName), this.FindControlErrors, Localizer.Localize("text.parameters"), Localizer.Localize("parameter.name.notfound"), afterRequired))
            {
                return false;
            }

            return true;
        }

        public CommandParameterCollection GetParameters()
        {
            return (CommandParameterCollection)this.itemsControl.ItemsSource;
        }

        public void SetParameters(CommandParameterCollection value)
        {
            // Clearing first forces the rows to regenerate even when the same collection is passed
            // again, which re-runs OnStatusChanged with the current settings.
            this.itemsControl.ItemsSource = null;
            this.itemsControl.ItemsSource = value;
            this.UpdateButtonStates();
        }

        public string NameText
        {
            get
            {
                return this.nameTextBox.Text;
            }

            set
            {
                this.nameTextBox.Text = value;
            }
        }

        public bool IsValueTypeDefault()
        {
            return this.isValueTypeDefault;
        }

        public void SetValueTypeDefault(bool flag)
        {
            this.isValueTypeDefault = flag;
        }

        public bool IsFreeTextAllowed()
        {
            return this.isFreeTextAllowed;
        }

        public void SetFreeTextAllowed(bool flag)
        {
            this.isFreeTextAllowed = flag;
        }

        private CommandParameter AddCommandParameter()
        {
            // The value type of a new row follows the value type flag.
            CommandParameter parameter = new CommandParameter(this.IsValueTypeDefault() ? CommandParameterValueType.Value : CommandParameterValueType.Format);
            this.GetParameters().Add(parameter);
            return parameter;
        }

        private void RemoveCommandParameter(CommandParameter parameter)
        {
            this.GetParameters().Remove(parameter);
        }

        private bool EditParameters()
        {
            // Shows a modal dialog over this collection, owned by the window that hosts the
            // editor.
            return ConfirmationDialog<CommandParameter>.Show(this.GetParameters(), ResourceStrings.Get(1453152812), null, ResourceStrings.Get(1453152824), null, null, Window.GetWindow(this));
        }

        public void RefreshItems()
        {
            // Rebuilds the rows so new name choices reach them, then re-evaluates Add, since its
            // limit depends on the name count.
            WpfUtil.RefreshItemsControl(this.itemsControl);
            this.UpdateButtonStates();
        }

        #endregion

        /// <summary>
        /// Lock-free add: combines onto the handler last read and swaps it in only if the field
        /// still holds that value. If another thread changed the field in the meantime, the loop
        /// retries with the newer value.
        /// </summary>
        public void AddChangedHandler(EventHandler value)
        {
            EventHandler handler2;
            EventHandler comparand = this.changed;
            do
            {
                handler2 = comparand;
                var handler3 = (EventHandler)Delegate.Combine(handler2, value);
                comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, handler3, handler2);
            }
            while (comparand != handler2);
        }

        /// <summary>
        /// Same retry loop as AddChangedHandler, with the handler removed instead of combined.
        /// </summary>
        public void RemoveChangedHandler(EventHandler value)
        {
            EventHandler handler2;
            EventHandler comparand = this.changed;
            do
            {
                handler2 = comparand;
                var handler3 = (EventHandler)Delegate.Remove(handler2, value);
                comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, handler3, handler2);
            }
            while (comparand != handler2);
        }

        protected void RaiseChanged(EventArgs e)
        {
            // Copying to a local keeps a concurrent removal from nulling the field between the
            // check and the call.
            var handler = this.changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}

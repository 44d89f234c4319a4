/*
 * Shows a parameter collection as an editable list, with an add menu that has one entry per
 * parameter type. LoadParameters must run first: it stores the collection that almost every other
 * member dereferences, fills the menu and binds the list. Once the list has generated its item
 * containers, each ParameterItemControl receives the collection, its original name and the current
 * document's path. Adding and removing go straight through the bound collection and refresh which
 * of the list and the empty message is visible. TryApply validates every parameter before letting
 * any control apply its edits. ConfirmChanges compares the list with the current project's
 * parameters and asks the user whether to apply.
 */
namespace AnalysisViews
{
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using Morph.Controls;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using Morph.Parameters;

    internal sealed partial class ParameterListView : UserControl
    {
        /// <summary>
        /// The collection the list is bound to; it stays null until LoadParameters runs.
        /// </summary>
        private ParameterCollection _parameters;

        public ParameterListView()
        {
            this.InitializeComponent();

            // Per-item controls can only be found once containers exist, so their setup waits for
            // the generator's status change.
            ParameterList.ItemContainerGenerator.StatusChanged += ParametersList_StatusChanged;
            ((INotifyCollectionChanged)ParameterList.Items).CollectionChanged += ParametersList_CollectionChanged;
        }

        public void LoadParameters(ParameterCollection parameters)
        {
            try
            {
                _parameters = parameters;
                this.InitializeExistingParameterFileFilterComboBox(this.existingParameterFileFilterComboBox.Menu.Items);
                this.RefreshItems();
            }
            catch (Exception ex)
            {
                AppHost.HandleError(ex, null);
            }
        }

        public void RefreshItems()
        {
            // Clearing ItemsSource first makes the list rebuild its items even when the same
            // collection instance is assigned again.
            this.ParameterList.ItemsSource = null;
            this.ParameterList.ItemsSource = this._parameters;

            this.parametersList_Reset_UpdateVisibility();
        }

        private void parametersList_Reset_UpdateVisibility()
        {
            WpfUtil.SetVisibility(!this._parameters.Any(), EmptyMessage);
            WpfUtil.SetVisibility(this._parameters.Any(), ParameterList);
            // The add-existing button is enabled only when there are more than one parameter; with
            // zero or one it stays disabled.
            this.addExistingParameterButton.IsEnabled = this._parameters.Count > 1;
        }

        private bool HasParametersChanged()
        {
            // The comparison is by sequence, so a reordered collection counts as changed even when
            // it holds the same parameters.
            if (!this._parameters.SequenceEqual(AppHost.GetCurrentProject().Parameters, new ParameterComparer(false)))
            {
                return true;
            }

            // Even when the collections match, an item control may still hold unapplied edits;
            // items without a generated control are skipped.
            foreach (ParameterBase parameter in this.ParameterList.Items)
            {
                ParameterItemControl control = this.GetParameterControl(parameter);
                if (control != null)
                {
                    if (control.HasParameterHashceChanged())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when nothing changed or the user answers no, false when the dialog gives no
        /// answer or TryApply fails validation, and true after a successful apply.
        /// </summary>
        public bool? ConfirmChanges()
        {
            bool retVal = true;

            if (this.HasParametersChanged())
            {
                bool? answer = Dialogs.Confirm(this.Localize("ConfirmSaveParameterChanges"), this);
                if (!answer.HasValue)
                {
                    return false;
                }

                if (answer.Value == retVal)
                {
                    return this.TryApply();
                }
            }

            return null;
        }

        private void ParametersList_StatusChanged(object sender, EventArgs e)
        {
            // Other generator statuses are ignored, because the per-item controls cannot be looked
            // up until the containers exist.
            if (ParameterList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                foreach (ParameterBase parameter in this.ParameterList.Items)
                {
                    ParameterItemControl control = this.GetParameterControl(parameter);
                    if (control != null)
                    {
                        control.SetParameters(_parameters);
                        // The current name is stored as the control's original name at the time
                        // its container is generated.
                        control.SetOriginalParameterName(parameter.Name);
                        control.SetDeclaringFilePath(AppHost.GetCurrentDocument()?.FilePath);
                    }
                }
            }
        }

        private void ParametersList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove update visibility here; a reset does not, which is why
            // RefreshItems calls the update itself.
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.parametersList_Reset_UpdateVisibility();
            }
        }

        private void EditParameter(object sender, RoutedEventArgs e)
        {
            // Pending edits are validated and applied first; if that fails, the dialog is not
            // shown.
            if (!this.TryApply())
            {
                return;
            }

            ParameterDialog<ParameterBase>.Show(
                _parameters,
                "Parameters",
                null,
                this.Localize("EditParametersHelpText"),
                ParameterComboBoxItem.GetParameterImage,
                this.GetParameterDescription,
                Window.GetWindow(this));
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            ParameterBase parameter = (ParameterBase)textBox.Tag;
            ParameterItemControl control = this.GetParameterControl(parameter);

            // Use value trimmed of leading/trailing whitespace
            parameter.Name = textBox.Text.Trim();

            // Make sure the text box also reflects the trimmed whitespace
            if (textBox.Text != parameter.Name)
            {
                textBox.Text = parameter.Name;
            }

            if (control != null)
            {
                // The trimmed name becomes the control's new original name.
                control.SetOriginalParameterName(parameter.Name);
            }
        }

        private void imageButtonRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ImageButton button = (ImageButton)sender;
                // The button's Tag holds the parameter it removes; visibility is then updated
                // explicitly as well.
                this._parameters.Remove((ParameterBase)button.Tag);

                this.parametersList_Reset_UpdateVisibility();
            }
            catch (Exception ex)
            {
                AppHost.HandleError(ex, null);
            }
        }

        private string GetParameterDescription(ParameterBase param)
        {
            return param.Description;
        }

        private TextBox FindNameForParameterName(string existingName)
        {
            // The match is case-sensitive against each trimmed name, and First throws when no
            // parameter matches.
            ParameterBase existingParameter = this._parameters.First(p => string.Compare(p.Name.Trim(), existingName, false) == 0);
            return WpfUtil.FindItemControl<TextBox>(
                this.ParameterList,
                existingParameter,
                "parameterNameTextBox",
                false);
        }

        private ParameterItemControl GetParameterControl(ParameterBase parameter)
        {
            // Returns null for items whose control cannot be found; every caller checks for null
            // before using the result.
            return WpfUtil.FindItemControl<ParameterItemControl>(
                this.ParameterList,
                parameter,
                "parameterControl",
                true);
        }

        private void AddParameter(Type parameterType)
        {
            try
            {
                var newParameter = ParameterBase.Create(parameterType);
                // The new parameter starts from its type's default name, made unique against the
                // names already in the collection.
                newParameter.Name = NameGenerator.CreateUniqueName(newParameter.NewParameterName, this._parameters.Names, false);
                this._parameters.Add(newParameter);

                // The list scrolls to the new item's name box so it can be renamed straight away.
                ItemSelector.ScrollIntoView(this.ParameterList, newParameter, "parameterNameTextBox");
                this.parametersList_Reset_UpdateVisibility();
            }
            catch (Exception ex)
            {
                AppHost.HandleError(ex, null);
            }
        }

        private bool ValidateParameters()
        {
            // Ensure parameter names are valid.
            foreach (ParameterBase parameter in this._parameters)
            {
                // For each parameter the checks run in this order: empty name, invalid name, then
                // the control's subtype check. The first failure stops validation.
                if (string.IsNullOrWhiteSpace(parameter.Name))
                {
                    ItemSelector.ScrollIntoView(this.ParameterList, parameter, "parameterNameTextBox");
                    Dialogs.Warning(this.Localize("AlertEmptyParameterName"), this);
                    return false;
                }
                else if (!ValidationUtil.IsValidParameterName(parameter.Name))
                {
                    ItemSelector.ScrollIntoView(this.ParameterList, parameter, "parameterNameTextBox");
                    Dialogs.Warning(this.Localize("AlertInvalidParameterName"), this);
                    return false;
                }

                var control = this.GetParameterControl(parameter);
                if (control != null && !control.ValidateSubtype())
                {
                    return false;
                }
            }

            // Ensure parameter names are unique.
            Func<string, Control> controlResolver = this.FindNameForParameterName;
            // Uniqueness is checked only after every name is individually valid; the resolver maps
            // a name to its text box through FindNameForParameterName.
            if (!NameValidator.AreNamesUnique(
                this._parameters.Names,
                controlResolver,
                this.Localize("AlertNotUniqueParameterName"),
                "MakeNameUnique",
                null))
            {
                return false;
            }

            return true;
        }

        public bool TryApply()
        {
            // Because validation finishes before the loop, a single invalid parameter means no
            // control applies its changes.
            if (!this.ValidateParameters())
            {
                return false;
            }

            foreach (ParameterBase parameter in this._parameters)
            {
                ParameterItemControl control = this.GetParameterControl(parameter);
                if (control != null)
                {
                    control.ApplyChanges();
                }
            }

            return true;
        }

        private void InitializeExistingParameterFileFilterComboBox(ItemCollection menuItems)
        {
            this.InitializeExistingParameterFileComboBoxTextItem(menuItems, this.Localize("ParameterTypeText"), typeof(TextParameter));
            this.InitializeExistingParameterFileComboBoxTextItem(menuItems, this.Localize("ParameterTypeFilePath"), typeof(FilePathParameter));
            this.InitializeExistingParameterFileComboBoxTextItem(menuItems, this.Localize("ParameterTypeFolderPath"), typeof(FolderPathParameter));
            this.InitializeExistingParameterFileComboBoxTextItem(menuItems, this.Localize("ParameterTypeDate"), typeof(DateParameter));

            // The separator sets the calculated type apart from the four simple types above it.
            menuItems.Add(new Separator());
            this.InitializeExistingParameterFileComboBoxTextItem(menuItems, this.Localize("ParameterTypeCalculated"), typeof(CalculatedParameter));
        }

        private void InitializeExistingParameterFileComboBoxTextItem(ItemCollection menuItems, string headerText, Type itemType)
        {
            ImageSource imageSource = ParameterComboBoxItem.GetParameterImage(itemType);
            ParameterMenuItem clickableGroup = MenuItemFactory.Create(
                headerText,
                imageSource,
                null,
                itemType,
                this.AddExistingParameterMenuItemClick);
            // FindResource throws if the template resource is missing, and LoadParameters then
            // reports the error through AppHost.HandleError.
            clickableGroup.Template = (ControlTemplate)this.FindResource("ImageMenuItemTemplate");
            menuItems.Add(clickableGroup);
        }

        private void AddExistingParameterMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The item's Tag carries the parameter type, which AddParameter uses to create the new
            // parameter.
            System.Type itemType = (System.Type)((MenuItem)sender).Tag;
            this.AddParameter(itemType);
        }

        protected string Localize(string key)
        {
            // A missing localization yields an empty string rather than null, so the dialogs and
            // header texts never receive null.
            return Localizer.Localize(this, key) ?? string.Empty;
        }
    }
}

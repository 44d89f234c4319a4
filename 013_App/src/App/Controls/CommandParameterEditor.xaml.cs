/*
 * Edits a list of command parameters shown as rows of ItemsHost, each row holding a name combo box
 * and a value editor. The parameter collection is the ItemsHost source, set through SetParameters
 * and changed in place by the add, remove and selector buttons, and each such user edit raises
 * ValueChanged. The name, filter and choice lists and the two enable flags are only stored here;
 * they reach a row when the item container generator reports its containers generated. ValidateAll
 * checks each row and then name uniqueness, stopping at the first failure.
 */
using Morph.Controls;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Controls
{
    internal sealed partial class CommandParameterEditor : UserControl
    {
        /// <summary>
        /// Raised after a user edit made here: add, per-row remove, name selection, value change,
        /// or a selector removal the dialog confirms.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// _ValueNames fills each row's name combo box and caps the row count in UpdateButtons; the
        /// other two lists go to each row's value editor as suggestions and options.
        /// </summary>
        private IEnumerable<string> _FilterNames;
        private IEnumerable<string> _ValueNames;
        private IEnumerable<string> _ChoiceNames;

        /// <summary>
        /// Both start enabled; when one is off, the matching label of each row's value editor is
        /// hidden instead of being given its list, and the filter flag also picks the value type of
        /// new parameters.
        /// </summary>
        private bool _IsFilterEnabled = true;
        private bool _IsChoiceEnabled = true;

        public CommandParameterEditor()
        {
            InitializeComponent();

            // アイテムが生成された後に処理がしたいので、StatusChangedにイベントを登録します。
            ItemsHost.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            (ItemsHost.Items as INotifyCollectionChanged).CollectionChanged += Items_CollectionChanged;
        }

        public IEnumerable<string> GetFilterNames() => _FilterNames;
        public void SetFilterNames(IEnumerable<string> newValue) => _FilterNames = newValue;
        public IEnumerable<string> GetValueNames() => _ValueNames;
        public void SetValueNames(IEnumerable<string> newValue) => _ValueNames = newValue;
        public IEnumerable<string> GetChoiceNames() => _ChoiceNames;
        public void SetChoiceNames(IEnumerable<string> newValue) => _ChoiceNames = newValue;

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // The per-row controls can only be found once containers exist, so setup waits for
            // ContainersGenerated, and each later generation reconfigures every row again.
            if (ItemsHost.ItemContainerGenerator.Status == global::System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (CommandParameter param in ItemsHost.Items)
                {
                    var paramNameVs = WpfUtil.FindItemControl<FilterComboBox>(ItemsHost, param, "ParameterNameVs", true);
                    // Loads the value names and preselects the parameter's current name.
                    paramNameVs.SetItemsFromStrings(GetValueNames(), param.ParameterName, false);

                    var paramValueVs = WpfUtil.FindItemControl<CommandParameterEditor2>(ItemsHost, param, "ParameterValueVs", true);
                    if (!IsChoiceEnabled())
                    {
                        paramValueVs.HideSecondLabel();
                    }
                    else
                    {
                        paramValueVs.SetOptions(GetChoiceNames());
                    }
                    if (!IsFilterEnabled())
                    {
                        paramValueVs.HideFirstLabel();
                    }
                    else
                    {
                        paramValueVs.SetSuggestions(GetFilterNames());
                    }
                }
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move and Replace keep the row count, so they leave the buttons as they are.
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Remove ||
                e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Adds, removes and resets change the row count that the button enablement depends
                // on.
                UpdateButtons();
            }
        }

        // イベントはイベントの登録がされていなければ、イベントは呼ばない。

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // The selector can end without a change, so ValueChanged is raised only when it
            // returns true.
            if (ShowParameterSelector())
            {
                OnChanged(EventArgs.Empty);
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddNewParameter();
            OnChanged(EventArgs.Empty);
        }

        private void ItemRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Each row's remove button carries its CommandParameter in Tag, which identifies the
            // parameter to delete.
            ImageButton removeButton = (ImageButton)sender;
            RemoveParameter((CommandParameter)removeButton.Tag);
            OnChanged(EventArgs.Empty);
        }

        private void ParameterNameVs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        private void ParameterValueVs_ValueChanged(object sender, EventArgs e)
        {
            OnChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Maps a name to the name combo box of the first parameter with that name, or null when
        /// none has it; ValidateAll passes it to DuplicateNameValidator as the lookup from a name
        /// to its control.
        /// </summary>
        private Control? GetCommandParameterControl(string propertyName) => (from parameter in GetParameters()
                                                                              where parameter.ParameterName == propertyName
                                                                              select WpfUtil.FindItemControl<FilterComboBox>(ItemsHost, parameter, "ParameterNameVs", false)).FirstOrDefault();

        public void UpdateButtons()
        {
            // Add is enabled while rows are fewer than value names, e.g. 2 rows and 3 names
            // enables it, 3 and 3 disables it, and with no value names set it stays disabled;
            // Remove needs at least two rows.
            AddButton.IsEnabled = GetValueNames() != null && ItemsHost.Items.Count < GetValueNames().Count();
            RemoveButton.IsEnabled = ItemsHost.Items.Count > 1;
        }

        /// <param name="doAfterValidateFailed">検証に失敗した場合に行う処理か、何も行わない場合はnull</param>
        public bool ValidateAll(Action? doAfterValidateFailed)
        {
            // Each row's name must be filled before its value is validated, and the uniqueness
            // check runs only after every row passes.
            foreach (var item in GetParameters())
            {
                var parameterNameVs = WpfUtil.FindItemControl<FilterComboBox>(ItemsHost, item, "ParameterNameVs", false);
                if (!parameterNameVs.ValidateRequired("Property Name", doAfterValidateFailed))
                {
                    return false;
                }
                var parameterValueVs = WpfUtil.FindItemControl<CommandParameterEditor2>(ItemsHost, item, "ParameterValueVs", false);
                if (!parameterValueVs.TryValidate(doAfterValidateFailed))
                {
                    return false;
                }
            }
            // The two localized strings are the title and text used for a duplicated name.
            if (!DuplicateNameValidator.ValidateNoDuplicates(GetParameters().Select(parameter => parameter.ParameterName), GetCommandParameterControl, Localizer.Localize("ParameterControl_DuplicatedPropertyNameMessageTitle"), Localizer.Localize("ParameterControl_DuplicatedPropertyNameMessageText"), doAfterValidateFailed))
            {
                return false;
            }
            return true;
        }

        public CommandParameterCollection GetParameters() => (CommandParameterCollection)ItemsHost.ItemsSource;

        public void SetParameters(CommandParameterCollection newParameters)
        {
            // Clearing ItemsSource first forces a rebind even when the same collection instance is
            // passed again, so its rows are regenerated.
            ItemsHost.ItemsSource = null;
            ItemsHost.ItemsSource = newParameters;
            UpdateButtons();
        }

        public string InputText
        {
            get => InputBox.Text;
            set => InputBox.Text = value;
        }

        /// <returns>有効な場合はtrue、それ以外はfalse。</returns>
        public bool IsFilterEnabled()
        {
            return _IsFilterEnabled;
        }
        public void SetFilterEnabled(bool newValue) => _IsFilterEnabled = newValue;

        /// <returns>有効な場合はtrue、それ以外はfalse。</returns>
        public bool IsChoiceEnabled() => _IsChoiceEnabled;
        public void SetChoiceEnabled(bool newValue) => _IsChoiceEnabled = newValue;

        private CommandParameter AddNewParameter()
        {
            // A filter-enabled editor starts new parameters as U_ShouldAdd, otherwise as
            // U_AlwaysAdd.
            CommandParameter adding = new(IsFilterEnabled() ? CommandParameterValueType.U_ShouldAdd : CommandParameterValueType.U_AlwaysAdd);
            GetParameters().Add(adding);
            return adding;
        }

        private void RemoveParameter(CommandParameter param)
        {
            GetParameters().Remove(param);
        }

        private bool ShowParameterSelector()
        {
            // The dialog gets the live collection, localization keys for title and message, and
            // the window hosting this control.
            return SelectionDialog<CommandParameter>.ShowSelector(GetParameters(), "ParameterControl_InvalidValueFoundReleaseTitle", null,
                "ParameterControl_InvalidValueFoundReleaseMessage", null, null, Window.GetWindow(this));
        }

        public void Refresh()
        {
            // Refreshes the rows, then recomputes the button states from the current count.
            WpfUtil.RefreshItemsControl(ItemsHost);
            UpdateButtons();
        }

        private void OnChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }
    }
}

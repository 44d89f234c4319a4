/*
 * Edits a DataConnectorDefinition against a Project, letting the user choose between a specific
 * connector picked in connectorComboBox and a named project parameter picked in connectorListBox,
 * with sourceSelector switching between the two. Bind must run first: it stores the project and
 * definition, reloads both pickers and the selector from the definition, and re-attaches their
 * handlers. After that, each user change in a picker or the selector is written straight back into
 * that same definition object and then raises Changed. GetDefinition hands out that same object,
 * so callers see the edits without a separate save step, and ApplyConnector can then reload or
 * save a specific connector.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.DataConnectors;

namespace Editors
{
    /// <summary>
    /// Interaction logic for DataConnectorEditor2.xaml
    /// </summary>
    internal sealed partial class DataConnectorEditor2: UserControl
    {
        /// <summary>
        /// Project used to fill the pickers and to resolve the definition into a connector; set
        /// only by Bind.
        /// </summary>
        private Project _project;
        
        /// <summary>
        /// Definition that the handlers edit in place; it is null until Bind, and some public
        /// methods check for that while others do not.
        /// </summary>
        private DataConnectorDefinition _connectorDef;

        private Type _type = null;

        /// <summary>
        /// Raised with empty arguments after each user edit to the definition.
        /// </summary>
        public event EventHandler Changed;
        /// <summary>
        /// Raised only through RaiseValueChanged and RaiseMessageChanged, which carry a message in
        /// FormatChangedEventArgs.
        /// </summary>
        public event SearchChangedHandler ValueChanged;

        public DataConnectorEditor2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the editor from a definition, with T passed on to the combo box's Initialize.
        /// Throws on a null project or definition. Each handler is removed before its control is
        /// reloaded and added back after, so selection events raised during the reload are not
        /// handled as user edits. Repeated binds never stack duplicate handlers, because removing
        /// with a new delegate matches an existing one with the same target and method.
        /// </summary>
        public void Bind<T>(Project project, DataConnectorDefinition connectorDef) where T : DataConnectorBase
        {
            if(project == null || connectorDef == null)
            {
                throw new Exception("project and connectorDef cannot be null");
            }

            this._type = typeof(T);

            this._project = project;

            this._connectorDef = connectorDef;

            this.connectorListBox.SelectionChanged -= new SelectionChangedEventHandler(OnParameterSelectionChanged);

            // The list box preselects the definition's name only when that name refers to a
            // parameter; for a specific connector it is loaded with no preselection.
            if (this._connectorDef.Type == DataConnectorDefinitionType.Parameter)
            {
                this.connectorListBox.LoadItems(this._project.Parameters.Names, this._connectorDef.Name);
            }
            else
            {
                this.connectorListBox.LoadItems(this._project.Parameters.Names, null);
            }
            this.connectorListBox.SelectionChanged += new SelectionChangedEventHandler(OnParameterSelectionChanged);

            this.connectorComboBox.DataConnectorChanged -= new EventHandler(OnConnectorChanged);
            // The combo box likewise gets the name and shared flag only for a specific connector;
            // otherwise it is initialized with no name and not shared.
            if (this._connectorDef.Type == DataConnectorDefinitionType.Specific)
            {
                this.connectorComboBox.Initialize<T>(this._project, this._connectorDef.Name, this._connectorDef.IsShared, false);
            }
            else
            {
                this.connectorComboBox.Initialize<T>(this._project, null, false , false);
            }
            this.connectorComboBox.DataConnectorChanged += new EventHandler(OnConnectorChanged);

            // Reset the selected source
            this.sourceSelector.DropDownClosed -= new EventHandler(OnSourceSelectorClosed);
            // Selector index mapping, which OnSourceSelectorClosed reverses: 0 is Specific, 1 is a
            // shared Parameter, 2 is a non-shared Parameter. Example: a Parameter definition with
            // IsShared true shows index 1.
            if (this._connectorDef.Type == DataConnectorDefinitionType.Specific)
            {
                this.sourceSelector.SelectedIndex = 0;
            }
            else
            {
                if (this._connectorDef.IsShared)
                {
                    this.sourceSelector.SelectedIndex = 1;
                }
                else
                {
                    this.sourceSelector.SelectedIndex = 2;
                }
            }
            this.sourceSelector.DropDownClosed += new EventHandler(OnSourceSelectorClosed);
            
            //  Reset the bits that need to be shown
            UpdateVisibility();

            // Keeps the list box in step with the connector name, as UpdateDefinitionFromConnector
            // also does after each combo change.
            if (this._connectorDef.Type == DataConnectorDefinitionType.Specific)
            {
                this.connectorListBox.SetCurrentValue(this._connectorDef.Name);
            }
        }

        /// <summary>
        /// Selects an item by name in whichever picker the definition's type makes active and
        /// returns that picker's result. Null or empty names are looked up as "(New)". Requires
        /// Bind first, since the definition is read here without a null check.
        /// </summary>
        public bool SelectByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "(New)";
            }

            if (this._connectorDef.Type == DataConnectorDefinitionType.Specific)
            {
                return ((ListBase<DataConnectorComboBoxItem>)this.connectorComboBox).SelectItemByName(name, null);
            }
            return this.connectorListBox.SelectItem(name, null);
        }

        /// <summary>
        /// Focuses the list box for a Parameter definition and the combo box in every other case,
        /// including before Bind.
        /// </summary>
        public void FocusActiveControl()
        {
            if (this._connectorDef != null
                && this._connectorDef.Type == DataConnectorDefinitionType.Parameter)
            {
                this.connectorListBox.Focus();
            }
            else
            {
                this.connectorComboBox.Focus();
            }
        }

        /// <summary>
        /// Acts only for a bound Specific definition: reload asks AppActions to reload the named
        /// connector, and save writes it through the shared connector store, which happens only
        /// when the connector is shared. For a Parameter definition or an unbound editor the call
        /// does nothing.
        /// </summary>
        public void ApplyConnector(bool reload, bool save)
        {
            if (this._connectorDef != null
                && this._connectorDef.Type == DataConnectorDefinitionType.Specific)
            {
                if (reload)
                {
                    AppActions.ReloadConnector(this._connectorDef.Name, this._connectorDef.IsShared);
                }

                if (save)
                {
                    if (this._connectorDef.IsShared)
                    {
                        AppActions.GetSharedDataConnectors().Save(this._connectorDef.Name);
                    }
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UpdateVisibility()
        {
            // The combo box is shown only for Specific and the list box only for Parameter; the
            // selector's own visibility is not touched.
            WpfUtil.SetVisibility(this._connectorDef.Type == DataConnectorDefinitionType.Specific, this.connectorComboBox);
            WpfUtil.SetVisibility(this._connectorDef.Type == DataConnectorDefinitionType.Parameter, this.connectorListBox);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        private void UpdateDefinitionFromConnector()
        {
            // Copies the combo box selection into the definition; with nothing selected the
            // definition gets an empty name and is marked not shared, which HasConnector then
            // reports as no connector. The name is then pushed into the list box as well.
            if (this.connectorComboBox.SelectedItem != null)
            {
                this._connectorDef.Name = this.connectorComboBox.SelectedItem.Name;
                this._connectorDef.IsShared = this.connectorComboBox.SelectedItem.IsShared;
            }
            else
            {
                this._connectorDef.Name = string.Empty;
                this._connectorDef.IsShared = false;
            }
            this.connectorListBox.SetCurrentValue(this._connectorDef.Name);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        private void OnSourceSelectorClosed(object sender, EventArgs e)
        {
            // Acts only after Bind. Index 0 makes the definition Specific and takes its name and
            // shared flag from the combo box; any other index makes it a Parameter named by the
            // list box's value, shared only for index 1. Example: closing on index 2 gives a
            // Parameter with IsShared false. Changed is raised even when the same source is chosen
            // again.
            if (this._connectorDef != null)
            {
                if (this.sourceSelector.SelectedIndex == 0)
                {
                    this._connectorDef.Type = DataConnectorDefinitionType.Specific;
                    UpdateDefinitionFromConnector();
                }
                else
                {
                    this._connectorDef.Type = DataConnectorDefinitionType.Parameter;
                    this._connectorDef.Name = this.connectorListBox.SelectedValue;
                    this._connectorDef.IsShared = this.sourceSelector.SelectedIndex == 1;
                }
                UpdateVisibility();
                NotifyChanged();
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        private void OnConnectorChanged(object sender, EventArgs e)
        {
            // Updates the name and shared flag only; the definition's type is left as it is.
            UpdateDefinitionFromConnector();
            RaiseChanged(EventArgs.Empty);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        private void OnParameterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the name changes; the type and shared flag set through the selector stay as
            // they are. The definition is not null-checked here, which holds because only Bind
            // attaches this handler, after storing the definition.
            this._connectorDef.Name = this.connectorListBox.SelectedValue;
            NotifyChanged();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public DataConnectorComboBoxItem GetSelectedItem()
        {
            // Reads the combo box directly, whatever the definition's current type.
            return this.connectorComboBox.SelectedItem;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public void SetSelectedItem(DataConnectorComboBoxItem dataConnector)
        {
            // Selects in the combo box; the definition follows only if the combo box raises
            // DataConnectorChanged, which OnConnectorChanged handles.
            this.connectorComboBox.SelectItem(dataConnector);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public DataConnectorBase GetDataConnector()
        {
            // Returns null before Bind; otherwise the definition resolves itself against the
            // project.
            if (this._connectorDef == null)
            {
                return null;
            }

            return this._connectorDef.GetDataConnector(this._project);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public T GetDataConnector<T>() where T : DataConnectorBase
        {
            // Typed form of GetDataConnector with the same null rule before Bind.
            if (this._connectorDef == null)
            {
                return null;
            }

            return this._connectorDef.GetDataConnector<T>(this._project);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public DataConnectorDefinition GetDefinition()
        {
            // Returns the live object the handlers edit, so later user edits show up in it.
            return this._connectorDef;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        public bool HasConnector()
        {
            // True only after Bind and with a non-empty name; a Specific definition with no combo
            // selection has an empty name and gives false.
            return this._connectorDef != null && string.IsNullOrEmpty(this._connectorDef.Name) == false;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        protected void RaiseChanged(EventArgs e)
        {
            // With no subscribers the null-conditional call does nothing.
            this.Changed?.Invoke(this, e);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        protected void NotifyChanged()
        {
            RaiseChanged(EventArgs.Empty);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        protected void RaiseValueChanged(FormatChangedEventArgs e)
        {
            this.ValueChanged?.Invoke(this, e);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////

        protected void RaiseMessageChanged(string message)
        {
            // Wraps a plain message for ValueChanged subscribers.
            RaiseValueChanged(new FormatChangedEventArgs(message));
        }
    }
}

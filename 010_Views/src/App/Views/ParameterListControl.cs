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

namespace App.Views {
    internal sealed partial class ParameterListControl : UserControl {
		
		//Private members
        /// <summary>
        /// Data source.
        /// </summary>
        private ParameterCollection _Source;

		//Init
        public ParameterListControl() {
            this.InitializeComponent();
            ParameterList.ItemContainerGenerator.StatusChanged += this.ItemContainerGeneratorOnStatusChanged;
            ((INotifyCollectionChanged)ParameterList.Items).CollectionChanged += this.ItemsOnCollectionChanged;
        }

		//Public members
        /// <summary>
        /// Load the data source.
        /// </summary>
        public void SetParameters(ParameterCollection Source) {
            try {
		        this._Source = Source;
                AddMenu.Menu.Items.Clear();
                this.PopulateCustomAdd(AddMenu.Menu.Items);
                this.RefreshItems();
            }
            catch(Exception ex) {
                AppContext2.DisplayError(ex, null);
            }
	    }

        /// <summary>
        /// Refresh the data source.
        /// </summary>
        public void RefreshItems() {
            // Setting the source to null first forces the list to rebuild its containers even when
            // the same collection instance is passed again, so editors are regenerated.
            ParameterList.ItemsSource = null;
            ParameterList.ItemsSource = _Source;
            this.DisplayState();
        }

        /// <summary>
        /// Display the state of this control.
        /// </summary>
	    private void DisplayState() {
            // The empty message and the list are shown as alternatives. The extra list editor is
            // enabled only when there are at least two parameters to arrange.
            WpfUtil.SetVisibility(!_Source.Any(), EmptyMessage);
            WpfUtil.SetVisibility(_Source.Any(), ParameterList);
            ExtraButton.IsEnabled = (_Source.Count > 1);
        }

        /// <summary>
        /// Check if the ParameterListControl state have changed comparing to the flow document one.
        /// </summary>
        private Boolean ParametersChanged() {
            // The comparer is built with false as its argument. Any difference in count, order or
            // per-item comparison against the current flow's parameters counts as a change before
            // the editors are checked.
            if (!_Source.SequenceEqual(AppContext2.CurrentFlow().Parameters, new ParameterComparer(false))) {
                return true;
            }
            // Editors exist only for items whose containers have been generated. Items without an
            // editor are skipped, so their pending edits are not seen here.
            foreach (ParameterBase parameter in ParameterList.Items) {
                ParameterEditor2 itemControl = this.FindParameterEditor(parameter);
                if(itemControl != null && itemControl.HasChanged()) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Ask for parameters changes saving if needed.
        /// Return false if the question was cancelled, the result of applying if it was accepted, null otherwise.
        /// </summary>
        public Boolean? ApplyChanges() {
            // Without changes no question is asked and null is returned. A "no" answer also
            // returns null, which callers cannot tell apart from the no-change case.
            if (this.ParametersChanged()) {
                Boolean? answer = MessageDialogs.DisplayQuestion(this.Localize(StringResources.Get(1620405218)), this);
                // A null answer means the question was cancelled. The caller gets false, which is
                // the same result as a failed commit.
                if (answer == null) {
                    return false;
                }
                if (answer.Value) {
                    return this.Commit();
                }
            }
            return null;
        }

        /// <summary>
        /// Occurs when one of the IItemContainerGenerator generate ItemContainers.
        /// </summary>
        private void ItemContainerGeneratorOnStatusChanged(Object sender, EventArgs e) {
            // The editors only exist once the containers are generated. Each one is given the full
            // collection, the parameter name as its default, and the current document's path,
            // which may be null.
            if(ParameterList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated) {
                foreach (ParameterBase parameter in ParameterList.Items) {
                    ParameterEditor2 itemControl = this.FindParameterEditor(parameter);
                    if(itemControl != null) {
                        itemControl.SetEditorParameters(_Source);
                        itemControl.SetEditorDefault(parameter.Name);
                        itemControl.SetEditorValue(AppContext2.CurrentDocument()?.FilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the content of parameters collection changes.
        /// </summary>
        private void ItemsOnCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e) {
            // Only adds and removes change emptiness or the count, so other actions such as moves
            // and replaces leave the visible state untouched.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove){
                this.DisplayState();
            }
        }

        /// <summary>
        /// Apply the parameters and open the parameter list editor.
        /// </summary>
        private void EditListButton_Click(Object sender, RoutedEventArgs e) {
            // Pending edits must be valid and committed before the list editor may reorder or
            // rename items. Otherwise the edits would be lost when the containers are rebuilt.
            if (!this.Commit()) {
                return;
            }
            ListEditorDialog<ParameterBase>.Display(_Source, StringResources.Get(1620348514), null, this.Localize(StringResources.Get(1620350794)), new Func<ParameterBase, ImageSource>(ParameterComboBoxItem.GetParameterImage), p => p.Description, Window.GetWindow(this));
        }

        /// <summary>
        /// Store the trimmed parameter name.
        /// </summary>
        private void NameTextBox_LostFocus(Object sender, RoutedEventArgs e) {
            TextBox textBox = (TextBox)sender;
            ParameterBase parameter = (ParameterBase)textBox.Tag;
            ParameterEditor2 itemControl = this.FindParameterEditor(parameter);
            // The trimmed name is stored on the parameter. The box is rewritten only when trimming
            // changed the text, because the binding is one-way and would not update it.
            parameter.Name = textBox.Text.Trim();
            if (textBox.Text != parameter.Name) {
                textBox.Text = parameter.Name;
            }
            if (itemControl != null) {
                // The editor default follows the name, so the default stays in step with a rename.
                itemControl.SetEditorDefault(parameter.Name);
            }
        }

        /// <summary>
        /// Delete a parameter.
        /// </summary>
        private void DeleteButton_Click(Object sender, RoutedEventArgs e) {
            try {
                ImageButton button = (ImageButton)sender;
                _Source.Remove((ParameterBase)(button.Tag));
                this.DisplayState();
            }
            catch(Exception ex) {
                AppContext2.DisplayError(ex, null);
            }
        }

        protected String Localize(String key) {
            return Localizer.Localize(this, key) ?? String.Empty;
        }
        /// <summary>
        /// Add a new parameter.
        /// </summary>
        private void CustomAdd(Type type) {
            try {
                ParameterBase parameter = ParameterBase.Create(type);
                // The generated name avoids clashes with the current names, so a new parameter
                // never duplicates an existing one at the moment it is added.
                parameter.Name = ModuleHelper.GenerateUniqueLabel(parameter.NewParameterName, _Source.Names, false);
                _Source.Add(parameter);
                // Focusing the new name box lets the user rename it straight away. This relies on
                // the container being generated by this point.
                ControlFinder.ScrollIntoViewAndFocusTextBox(ParameterList, parameter, StringResources.Get(1620348664));
                this.DisplayState();
            }
            catch(Exception ex) {
                AppContext2.DisplayError(ex, null);
            }
        }

        /// <summary>
        /// Check if the parameters are correct to save.
        /// </summary>
        private Boolean HasValidParameters() {
            // The checks stop at the first failing parameter. Its name box gets focus before the
            // error message is shown. A blank name is reported separately from a name that fails
            // the format rule.
            foreach (ParameterBase parameter in _Source) {
                if (String.IsNullOrWhiteSpace(parameter.Name)) {
                    ControlFinder.ScrollIntoViewAndFocusTextBox(ParameterList, parameter, StringResources.Get(1620348664));
                    MessageDialogs.DisplayError(this.Localize(StringResources.Get(1620316721)), this);
                    return false;
                }
                if (!ValidationUtil.IsValidParameterName(parameter.Name)) {
                    ControlFinder.ScrollIntoViewAndFocusTextBox(ParameterList, parameter, StringResources.Get(1620348664));
                    MessageDialogs.DisplayError(StringResources.Get(1620404609), this);
                    return false;
                }
                ParameterEditor2 itemControl = this.FindParameterEditor(parameter);
                // An invalid editor stops validation without any message from this method.
                if(itemControl != null && !itemControl.IsEditorValid()) {
                    return false;
                }
            }
            // The duplicate-name check runs only after every parameter passes the checks above. It
            // receives a lookup so it can focus the offending name box.
            if (!Confirmations.AreNamesDifferent(_Source.Names, n => this.FindTextBox(n), this.Localize(StringResources.Get(1620335355)), StringResources.Get(1620409767), null)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Apply the parameters changes.
        /// Return true if parameters are correct (i.e. if the document can be closed or new document opened).
        /// </summary>
        public Boolean Commit() {
            // Nothing is written to any editor unless every parameter validates, so a commit is
            // all-or-nothing at the validation stage.
            if (!this.HasValidParameters()) {
                return false;
            }
            foreach (ParameterBase parameter in _Source) {
                ParameterEditor2 itemControl = this.FindParameterEditor(parameter);
                if(itemControl != null) {
                    itemControl.CommitEditor();
                }
            }
            return true;
        }

        /// <summary>
        /// Find a TextBox control by parameter name.
        /// </summary>
        private TextBox FindTextBox(String name) {
            String nameFixed = name;
            // Stored names are trimmed before comparison, and the comparison is case-sensitive.
            // First throws if no name matches.
            ParameterBase parameter = _Source.First(p => String.Compare(p.Name.Trim(), nameFixed, false) == 0);
            return WpfUtil.FindItemControl<TextBox>(ParameterList, parameter, StringResources.Get(1620348664), false);
        }

        /// <summary>
        /// Find a ParameterEditor2 control by parameter.
        /// </summary>
        private ParameterEditor2 FindParameterEditor(ParameterBase parameter) {
            // The last argument is true here and false in FindTextBox, so the two lookups pass
            // different flags to FindItemControl.
            return WpfUtil.FindItemControl<ParameterEditor2>(ParameterList, parameter, StringResources.Get(1620350903), true);
        }

        /// <summary>
        /// Populate the custom Add menu with parameter MenuItems.
        /// </summary>
        private void PopulateCustomAdd(ItemCollection children) {
            //Simple\base parameters
            this.AddParameterMenuItem(children, this.Localize(StringResources.Get(1620405156)), typeof(TextParameter));
            this.AddParameterMenuItem(children, this.Localize(StringResources.Get(1620416811)), typeof(FilePathParameter));
            this.AddParameterMenuItem(children, this.Localize(StringResources.Get(1620334004)), typeof(FolderPathParameter));
            this.AddParameterMenuItem(children, this.Localize(StringResources.Get(1620350458)), typeof(DateParameter));
            // The separator sets the calculated parameter apart from the simple types above it.
            children.Add(new Separator());
            this.AddParameterMenuItem(children, this.Localize(StringResources.Get(1620405011)), typeof(CalculatedParameter));
        }

        /// <summary>
        /// Add a parameter MenuItem having a header, an image and a custom tag set to the desired parameter type.
        /// </summary>
        private void AddParameterMenuItem(ItemCollection children, String text, Type type) {
            // The parameter type travels in the item's tag. CustomCreateParameter_Click casts it
            // back to a Type.
            ConnectorMenuItem item = ScrollHostFactory.CreateStandardMenuItem(text, ParameterComboBoxItem.GetParameterImage(type), null, type, this.CustomCreateParameter_Click);
            item.Template = (ControlTemplate)this.FindResource(StringResources.Get(1620404992));
            children.Add(item);
        }

        /// <summary>
        /// Create a custom parameter based on the custom menu item.
        /// </summary>
        private void CustomCreateParameter_Click(Object sender, RoutedEventArgs e) {         
            Type type = (Type)((MenuItem)sender).Tag;
            this.CustomAdd(type);
        }
    }
}

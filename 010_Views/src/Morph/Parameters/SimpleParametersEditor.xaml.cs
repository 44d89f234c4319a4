/*
 * Edits a list of parameters. Each parameter is one row in ctlItems, holding a name text box and a
 * SimpleParameterControl. Initialize must be called first: it stores the working collection and
 * the provider, builds the New menu and binds the list. Once row containers exist, each row's
 * control gets the shared collection and its parameter's name, and renaming a row pushes the new
 * name to that control. Apply checks names and each row control before applying every control.
 * PromptSaveChanges compares against the provider's parameters to decide whether to ask the user.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Parameters;

partial class SimpleParametersEditor : UserControl
{
    #region Variables

    /// <summary>
    /// Working collection bound to ctlItems; edits land here and are compared with the provider's
    /// list in HasChanges.
    /// </summary>
    ParameterCollection _parameters;
    ParameterEditorBase _parametersProvider;

    #endregion

    #region Construction

    public SimpleParametersEditor()
    {
        InitializeComponent();
        // Row controls only exist after the generator has produced containers, so their setup
        // waits for this event instead of running in ShowParameters.
        ctlItems.ItemContainerGenerator.StatusChanged += ctlItems_ItemContainerGenerator_StatusChanged;
        ((INotifyCollectionChanged)ctlItems.Items).CollectionChanged += ctlItems_CollectionChanged;
    }

    public void Initialize(ParameterCollection parameters, ParameterEditorBase parametersProvider)
    {
        try
        {
            _parameters = parameters;
            _parametersProvider = parametersProvider;
            InitializeNewMenu(btnNew.Menu.Items);
            ShowParameters();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }

    #endregion

    #region Public methods

    public void ShowParameters()
    {
        // Resetting to null first forces the list to rebuild even when the same collection
        // instance is assigned again.
        ctlItems.ItemsSource = null;
        ctlItems.ItemsSource = _parameters;
        SetAvailabilityOfControls();
    }

    /// <summary>
    /// Shows the placeholder text when the collection is empty and the list otherwise; reordering
    /// needs at least two parameters.
    /// </summary>
    void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(!_parameters.Any(), tbNoParameters);
        WpfUtil.SetVisibility(_parameters.Any(), ctlItems);
        btnReorder.IsEnabled = _parameters.Count > 1;
    }

    bool HasChanges()
    {
        // Any difference in count, order or compared content from the provider's list counts as a
        // change; otherwise each row control is asked whether it has unsaved edits.
        if (!_parameters.SequenceEqual(_parametersProvider.GetParameters(), new ParameterComparer(compareResults: false)))
            return true;

        foreach (ParameterBase parameter in ctlItems.Items)
        {
            var control = GetParameterControl(parameter);
            if (control != null && control.HasChanges)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null when nothing changed or the user chose No, and false when the user cancelled.
    /// When the user chose Yes it returns Apply's result, so false also covers failed validation.
    /// </summary>
    public bool? PromptSaveChanges()
    {
        if (HasChanges())
        {
            bool? result = MessageDialogs.ConfirmYesNoCancel(Localizer.Localize("changes will be lost."), this);
            if (!result.HasValue)
                return false;

            if (result.Value)
                return Apply();
        }
        return null;
    }

    #endregion

    #region Event handlers

    void ctlItems_ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
    {
        if (ctlItems.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
        {
            foreach (ParameterBase parameter in ctlItems.Items)
            {
                var control = GetParameterControl(parameter);
                if (control != null)
                {
                    // Each control gets the whole collection, its own parameter's name and the
                    // project path, which is null when no project is loaded.
                    control.Parameters = _parameters;
                    control.CurrentParameterName = parameter.Name;
                    control.ProjectFilePath = Global.Project?.FilePath;
                }
            }
        }
    }
    
    void ctlItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Adds and removes can change whether the list is empty or holds more than one entry.
        if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            SetAvailabilityOfControls();
    }

    void btnReorder_Click(object sender, RoutedEventArgs e)
    {
        // Reordering works on the collection, so pending edits are validated and applied first; an
        // invalid entry cancels the reorder.
        if (!Apply())
            return;

        ListReorderDialog<ParameterBase>.Show(_parameters, "Parameters", null, Localizer.Localize("parameters"), ParameterComboBoxItem.GetParameterImage, GetImageToolTip, Window.GetWindow(this));
    }

    void txtName_LostFocus(object sender, RoutedEventArgs e)
    {
        var textBox = (TextBox)sender;
        var parameter = (ParameterBase)textBox.Tag;
        var control = GetParameterControl(parameter);

        // The name is stored trimmed, so typing " Path " stores "Path" and rewrites the box to
        // match; the row control is then told the new name.
        parameter.Name = textBox.Text.Trim();
        if (textBox.Text != parameter.Name)
            textBox.Text = parameter.Name;

        if (control != null)
            control.CurrentParameterName = parameter.Name;
    }

    void btnRemove_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var button = (ImageButton)sender;
            // The button's Tag holds the parameter of its row.
            _parameters.Remove((ParameterBase)button.Tag);
            SetAvailabilityOfControls();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }

    #endregion

    #region Methods

    string GetImageToolTip(ParameterBase parameter)
    {
        return parameter.Description;
    }

    TextBox? GetFirstNameTextBox(string name)
    {
        // Used by the uniqueness check to reach the offending row. It matches the first parameter
        // whose trimmed name equals name exactly and case-sensitively, and throws if there is
        // none.
        var parameter = _parameters.First(b => string.Compare(b.Name.Trim(), name, ignoreCase: false) == 0);
        return WpfUtil.FindItemControl<TextBox>(ctlItems, parameter, "txtName");
    }

    SimpleParameterControl? GetParameterControl(ParameterBase parameter)
    {
        return WpfUtil.FindItemControl<SimpleParameterControl>(ctlItems, parameter, "ctlParameter");
    }

    void AddNewParameter(Type type)
    {
        try
        {
            var parameter = ParameterBase.Create(type);
            // Derives a name not already in the collection from the type's default name, keeping
            // its case.
            parameter.Name = ContractsUtil.GetUniqueName(parameter.NewParameterName, _parameters.Names, lowercase: false);
            _parameters.Add(parameter);
            // Brings the new row into view before its name box is focused.
            WpfUtil.ScrollToItem(ctlItems, parameter);
            ControlsUtil.FocusItemControl(ctlItems, parameter, "txtName");
            SetAvailabilityOfControls();
        }
        catch (Exception ex)
        {
            Global.HandleException(ex);
        }
    }

    bool Validate()
    {
        // Stops at the first failing parameter, checking for a blank name, then invalid
        // characters, then the row control's own check. The first two failures scroll to and focus
        // the name box before showing an error.
        foreach (ParameterBase parameter in _parameters)
        {
            if (string.IsNullOrWhiteSpace(parameter.Name))
            {
                WpfUtil.ScrollToItem(ctlItems, parameter);
                ControlsUtil.FocusItemControl(ctlItems, parameter, "txtName");
                MessageDialogs.ShowError(Localizer.Localize("Name is required."), this);
                return false;
            }
            else if (!ValidationUtil.IsValidParameterName(parameter.Name))
            {
                WpfUtil.ScrollToItem(ctlItems, parameter);
                ControlsUtil.FocusItemControl(ctlItems, parameter, "txtName");
                MessageDialogs.ShowError("Name can only contain letters, numbers, underscores and hyphens.", this);
                return false;
            }
            else
            {
                var control = GetParameterControl(parameter);
                if (control != null && !control.Validate())
                    return false;
            }
        }

        //Validate uniqueness
        if (!ValidationHelper.ValidateUnique(_parameters.Names.ToList(), GetFirstNameTextBox, Localizer.Localize("name"), "is used more than once.", null))
            return false;


        return true;
    }

    public bool Apply()
    {
        if (!Validate())
            return false;

        // Rows without a generated control are skipped.
        foreach (ParameterBase parameter in _parameters)
        {
            var control = GetParameterControl(parameter);
            if (control != null)
                control.Apply();
        }
        return true;
    }

    #endregion

    /// <summary>
    /// Each entry's Tag is the parameter type that newMenu_Click passes to AddNewParameter.
    /// </summary>
    void InitializeNewMenu(ItemCollection items)
    {
        AddNewMenuItem(items, Localizer.Localize("Text"), typeof(TextParameter));
        AddNewMenuItem(items, Localizer.Localize("File path"), typeof(FilePathParameter));
        AddNewMenuItem(items, Localizer.Localize("Folder path"), typeof(FolderPathParameter));
        AddNewMenuItem(items, Localizer.Localize("Date"), typeof(DateParameter));
        items.Add(new Separator());
        AddNewMenuItem(items, Localizer.Localize("Calculated"), typeof(CalculatedParameter));
    }

    void AddNewMenuItem(ItemCollection items, string text, Type type)
    {
        var item = ControlFactory.CreateIconMenuItem(text, ParameterComboBoxItem.GetParameterImage(type), null, type, newMenu_Click);
        item.Template = (ControlTemplate)FindResource("MenuItemEx");
        items.Add(item);
    }

    void newMenu_Click(object sender, RoutedEventArgs e)
    {
        var type = (Type)((MenuItem)sender).Tag;
        AddNewParameter(type);
    }
}

using System;
using System.Windows.Controls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// This is a UI element.
/// </summary>
internal sealed partial class FieldEditor : UserControl
{
    /// <summary>
    /// Null until SetField is called; ShowField, ApplyField and ConfirmNameAvailable then do
    /// nothing.
    /// </summary>
    Field Field;
    FieldCollection FieldCollection;


    /// <summary>
    /// Initializes a new instance of the <see cref="FieldEditor" /> class.
    /// </summary>
    public FieldEditor()
    {
        InitializeComponent();

        // Display role selection
        DataRoleSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548372)), LocalizedEnumUtil.GetEnumDescription(FieldDataRole.PrimaryKey), FieldDataRole.PrimaryKey);
        // Each item's tag is the enum value, so SelectedTag can be cast straight back to
        // FieldDataRole.
        DataRoleSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548403)), LocalizedEnumUtil.GetEnumDescription(FieldDataRole.Attribute), FieldDataRole.Attribute);
        DataRoleSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548308)), LocalizedEnumUtil.GetEnumDescription(FieldDataRole.Exclusion), FieldDataRole.Exclusion);
        DataRoleSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548344)), LocalizedEnumUtil.GetEnumDescription(FieldDataRole.Metric), FieldDataRole.Metric);

        // DataType selection
        DataTypeSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548249)), LocalizedEnumUtil.GetEnumDescription(FieldDataType.Text), FieldDataType.Text);
        // The tags are FieldDataType values, and GetDataType casts SelectedTag back to that type.
        DataTypeSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548280)), LocalizedEnumUtil.GetEnumDescription(FieldDataType.Integer), FieldDataType.Integer);
        DataTypeSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548188)), LocalizedEnumUtil.GetEnumDescription(FieldDataType.Number), FieldDataType.Number);
        DataTypeSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548162)), LocalizedEnumUtil.GetEnumDescription(FieldDataType.Date), FieldDataType.Date);
        DataTypeSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548200)), LocalizedEnumUtil.GetEnumDescription(FieldDataType.Enumeration), FieldDataType.Enumeration);
        DataTypeSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548107)), LocalizedEnumUtil.GetEnumDescription(FieldDataType.Boolean), FieldDataType.Boolean);
        DataTypeSelector.AddItem(ResourceLoader.GetImage(ResourceStrings.ResolveString(548548146)), LocalizedEnumUtil.GetEnumDescription(FieldDataType.BinaryResource), FieldDataType.BinaryResource);
    }

    /// <summary>
    /// Shows the properties.
    /// </summary>
    public void ShowField()
    {
        if (Field != null)
        {
            SetName(Field.FieldName);
            SetOptional(Field.IsOptional);
            SetDescription(Field.Description);
            SetDataRole(Field.DataRole);
            SetDataType(Field.DataType);
        }
    }

    /// <summary>
    /// Writes the properties from the GUI elements to the field.
    /// </summary>
    public void ApplyField()
    {
        // Writes every property with no validation; call ConfirmNameAvailable first so a duplicate
        // name is not applied.
        if (Field != null)
        {
            Field.FieldName = GetName();
            Field.IsOptional = GetOptional();
            Field.Description = GetDescription();
            Field.DataRole = GetDataRole();
            Field.DataType = GetDataType();
        }
    }

    /// <summary>
    /// Validates the property change.
    /// </summary>
    public bool ConfirmNameAvailable(Action revertPreviousChange)
    {
        // With no field set, the name is always accepted.
        if (Field != null)
        {
            // Check name
            if (!NameBox.ValidateInput(ResourceStrings.ResolveString(548548055), false, revertPreviousChange, false))
            {
                return false;
            }
            // Needs SetFieldList to have been called; a null collection throws here.
            Field existingField = GetFieldList().FindByName(GetName());
            if (existingField != null)
            {
                // Finding the field itself means the name is unchanged, which is allowed; only
                // another field's name is a clash.
                if (existingField != GetField())
                {
                    // The caller's change is undone before the error shows, so the box does not
                    // keep the clashing name.
                    revertPreviousChange?.Invoke();

                    NameBox.Focus();

                    MessageDialogs.ShowError(ResourceStrings.ResolveString(548548038), this);

                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Enables or disables the interface.
    /// </summary>
    public void SetReadOnly(bool isReadOnly)
    {
        WpfUtil.EnableControls(!isReadOnly,
            NameBox, DescriptionBox, OptionalToggle, DataRoleSelector, DataTypeSelector);
    }

    /// <summary>
    /// Gets the field.
    /// </summary>
    public Field GetField()
    {
        return Field;
    }
    /// <summary>
    /// Sets the field.
    /// </summary>
    public void SetField(Field value)
    {
        Field = value;
        // Setting a null field leaves the controls showing the previous field's values.
        ShowField();
    }

    /// <summary>
    /// Gets the field collection.
    /// </summary>
    public FieldCollection GetFieldList()
    {
        return FieldCollection;
    }
    /// <summary>
    /// Sets the field collection.
    /// </summary>
    public void SetFieldList(FieldCollection value)
    {
        FieldCollection = value;
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    string GetName()
    {
        return NameBox.Text;
    }
    /// <summary>
    /// Sets the name.
    /// </summary>
    void SetName(string value)
    {
        NameBox.Text = value;
    }
    /// <summary>
    /// Gets the optional.
    /// </summary>
    bool GetOptional()
    {
        // Throws if the toggle holds null rather than true or false.
        return OptionalToggle.IsChecked.Value;
    }
    /// <summary>
    /// Sets the optional.
    /// </summary>
    void SetOptional(bool value)
    {
        OptionalToggle.IsChecked = value;
    }
    /// <summary>
    /// Gets the description.
    /// </summary>
    string GetDescription()
    {
        return DescriptionBox.Text;
    }
    /// <summary>
    /// Sets the description.
    /// </summary>
    void SetDescription(string value)
    {
        DescriptionBox.Text = value;
    }
    /// <summary>
    /// Gets the data role.
    /// </summary>
    FieldDataRole GetDataRole()
    {
        // Throws if nothing is selected or the tag is not a FieldDataRole.
        return (FieldDataRole)DataRoleSelector.SelectedTag;
    }
    /// <summary>
    /// Sets the data role.
    /// </summary>
    void SetDataRole(FieldDataRole value)
    {
        DataRoleSelector.SelectedTag = value;
    }
    /// <summary>
    /// Gets the data type.
    /// </summary>
    FieldDataType GetDataType()
    {
        return (FieldDataType)DataTypeSelector.SelectedTag;
    }
    /// <summary>
    /// Sets the data type.
    /// </summary>
    void SetDataType(FieldDataType value)
    {
        DataTypeSelector.SelectedTag = value;
    }
}

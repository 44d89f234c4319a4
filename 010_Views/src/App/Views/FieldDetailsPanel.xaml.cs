/*
 * Shows a field collection as a list on the left and the current field's name, description, and
 * type and role icons on the right. Changing the selection first fills the detail controls, then
 * UpdateUi sets which parts are visible. The left column's width is kept within the panel on every
 * resize and can be saved and restored as a string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.Util;

namespace App.Views
{
  internal sealed partial class FieldDetailsPanel
  {
    public FieldDetailsPanel()
    {
      InitializeComponent();
      SizeChanged += (sender, args) =>
                       {
                         // The left column may grow only until the right column would fall below
                         // its minimum; for example, an 800 wide panel with a 5 wide splitter and
                         // a 300 minimum gives a MaxWidth of 495.
                         double deltaMax = args.NewSize.Width - SplitterColumn.ActualWidth - RightColumn.MinWidth;
                         LeftColumn.MaxWidth = deltaMax;
                         // If the current left width no longer fits, as with a left width of 600
                         // in that panel (600 + 5 + 300 > 800), the left column is set to 495 at
                         // once.
                         if (args.NewSize.Width < LeftColumn.ActualWidth + SplitterColumn.ActualWidth + RightColumn.MinWidth)
                         {
                           LeftColumn.Width = new GridLength(deltaMax);
                         }
                       };
      FieldList.SetColumns(typeof(Field));
      FieldList.Columns().Add(new GridColumn("Col_Name", "FieldName", 200));
      FieldList.SelectionChanged += OnSelectionChanged;
      Toolbar.YImplementViewCommands(FieldList);
      SetLeftWidth(r.Pref(Name));
    }

    #region Private

    private void OnSelectionChanged()
    {
      // When nothing is selected, the detail texts keep their old values; UpdateUi hides them
      // rather than clearing them.
      UpdateAndDisplayCurrentField();
      UpdateUi();
    }

    private void UpdateUi()
    {
      // The description shows only for a selected field with non-empty text, and the details grid
      // and the empty notice are never shown together.
      WpfUtil.SetVisibility(GetSelectedField() != null && !string.IsNullOrEmpty(GetSelectedField().Description), DescriptionText);
      WpfUtil.SetVisibility(GetSelectedField() != null, DetailsGrid);
      WpfUtil.SetVisibility(GetSelectedField() == null, EmptyText);
      Toolbar.UpdateUiCommands();
    }

    #endregion
    #region Public methods (interface)

    public FieldCollection GetFields()
    {
      return m_records;
    }

    public void SetFields(FieldCollection x)
    {
      m_records = x;
      FieldList.Initialize(m_records);
      UpdateUi();
    }

    public int GetSelectedIndex()
    {
      return FieldList.IndexOfCurrentItem();
    }

    public void SetSelectedIndex(int index)
    {
      FieldList.SetCurrentItem(index);
    }

    public List<Field> GetSelectedFields()
    {
      // This returns every selected row, while GetSelectedField returns only the current item, or
      // null when that item is not a Field.
      return FieldList.SelectedItems().Cast<Field>().ToList();
    }

    public Field GetSelectedField()
    {
      return FieldList.CurrentItem() as Field;
    }

    public void SetSelectedField(Field x)
    {
      FieldList.SetCurrentItem(x);
      UpdateUi();
    }

    public string GetLeftWidth()
    {
      return ConfigurationUtil.GridLengthToString(LeftColumn.Width);
    }

    public void SetLeftWidth(string x)
    {
      ConfigurationUtil.SetGridLengthFromString(x, width => LeftColumn.Width = width);
    }

    public static ImageSource GetDataTypeImage(FieldDataType type)
    {
      // The image key is the prefix followed by the enum value's name, so each enum member needs
      // an image with a matching key.
      return ImageLoader.GetImageSource($"FieldDataType{type}");
    }

    public static ImageSource GetDataRoleImage(FieldDataRole type)
    {
      return ImageLoader.GetImageSource($"FieldDataRole{type}");
    }

    #endregion

    private void UpdateAndDisplayCurrentField()
    {
      if (GetSelectedField() != null)
      {
        FieldNameText.Text = GetSelectedField().FieldName;
        DescriptionText.Text = GetSelectedField().Description;
        DataRoleIcon.Image = GetDataTypeImage(GetSelectedField().DataType);
        DataRoleIcon.Text = EnumUtil.GetEnumDescription(GetSelectedField().DataType);
        DataTypeIcon.Image = GetDataRoleImage(GetSelectedField().DataRole);
        DataTypeIcon.Text = EnumUtil.GetEnumDescription(GetSelectedField().DataRole);
      }
    }

    private FieldCollection m_records;
  }
}

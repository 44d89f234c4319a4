/*
 * Search-condition row that edits a category condition with a category combo box, a check box and
 * a sub-category combo box, built in that order by BuildContent. Choosing a category or toggling
 * the check box reloads the sub-category list, which is filled only when a category is selected
 * and the box is ticked. The sub-category list is visible only while the box is ticked.
 * LoadFromCondition and SaveToCondition copy the three values between the controls and the
 * ActionSearchConditionCategory, with the check box holding the inverse of AnySubcategory.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using System.Windows;
using Morph.CSContracts.ActionCategories;
using Morph.CSContracts.FindActions;

internal sealed class CategorySearchConditionEditor : SearchConditionRowBase
{
    // Fields

    private Views.GroupedComboBox categoryList;
    private Views.GroupedComboBox subCategoryList;
    /// <summary>
    /// Ticked means a specific sub-category is wanted: AnySubCcategory returns the negation of
    /// IsChecked.
    /// </summary>
    private Morph.Controls.CheckBoxEx anySubCategory;

    // Constructors

    public CategorySearchConditionEditor(ActionSearchConditionBase action) : base(action)
    {
    }

    // Accessors

    public ActionSearchConditionCategory GetCategoryCondition() => GetCondition() as ActionSearchConditionCategory;

    // Overriden methods

    protected override void BuildContent()
    {
        AddLabel(ResourceStrings.ResolveString(548449147));

        categoryList = ControlFactory.CreateItemComboBox(ActionCategoryProvider.ActionCategoryNames, 100, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, CategoryList_SelectionChanged);
        AddElement(categoryList);

        anySubCategory = ControlFactory.CreateCheckBox(ResourceStrings.ResolveString(548449129), false, new Thickness(5), null, HorizontalAlignment.Left, VerticalAlignment.Center, AnySubCategory_CheckedChanged, AnySubCategory_CheckedChanged);
        AddElement(anySubCategory);

        // Created with no items; LoadSubCategories fills it later.
        subCategoryList = ControlFactory.CreateItemComboBox(null, 100, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null);
        AddElement(subCategoryList);
    }

    private void CategoryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        LoadSubCategories();
    }

    private void AnySubCategory_CheckedChanged(object sender, RoutedEventArgs e)
    {
        EnableAllowAnyCategory();
        LoadSubCategories();
    }

    private void EnableAllowAnyCategory()
    {
        WpfUtil.SetVisibility(!AnySubCcategory(), new UIElement[] { subCategoryList });
    }

    private void LoadSubCategories()
    {
        // subCategoryList is created last in BuildContent, so handlers wired to the earlier
        // controls can run before it exists.
        if (subCategoryList == null)
            return;

        if (!String.IsNullOrEmpty(SelectedCategory()) && !AnySubCcategory())
        {
            subCategoryList.ItemsSource = ActionCategoryProvider.ActionSubCategoryNames(SelectedCategory());

            // Each reload selects the first sub-category, so any earlier choice is replaced.
            subCategoryList.SelectedIndex = 0;
            return;
        }

        subCategoryList.ItemsSource = null;
    }

    public override void LoadFromCondition() 
    {
        // Order matters: the category is set first so the list can be filled, then the check box,
        // which can trigger the checked handler and another reload that resets the list to index
        // 0, and only then is the saved sub-category selected so it is not overwritten.
        SelectedCategory(GetCategoryCondition().Category);

        LoadSubCategories();

        IsAnySubCategory(GetCategoryCondition().AnySubcategory);

        SelectedSubCategory(GetCategoryCondition().Subcategory);

        // Visibility is applied explicitly because the checked handler does not run when IsChecked
        // keeps its value.
        EnableAllowAnyCategory();
    }

    public override void SaveToCondition()
    {
        GetCategoryCondition().Category = SelectedCategory();
        GetCategoryCondition().Subcategory = SelectedSubCategory();
        // Saved as the inverse of the check box state.
        GetCategoryCondition().AnySubcategory = AnySubCcategory();
    }

    private string SelectedCategory() => categoryList.SelectedValue as String;

    private void SelectedCategory(string value)
    {
        categoryList.SelectedValue = value;
    }

    private string SelectedSubCategory() => subCategoryList.SelectedValue as String;

    private void SelectedSubCategory(string value)
    {
        subCategoryList.SelectedValue = value;
    }

    /// <summary>
    /// IsChecked.Value throws if the check box is in the indeterminate, null, state.
    /// </summary>
    private bool AnySubCcategory() => !anySubCategory.IsChecked.Value;

    private void IsAnySubCategory(bool value)
    {
        // Inverse mapping: AnySubcategory true leaves the box unchecked and hides the sub-category
        // list.
        anySubCategory.IsChecked = !value;
    }
}

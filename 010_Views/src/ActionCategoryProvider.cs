using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Morph.CSContracts.ActionCategories;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;

/// <summary>
/// The action categories of the catalogue tabs and the category search condition, read off the
/// <see cref="ActionCategoryAttribute"/> of the action types (the same types ActionRegistry.LoadActions
/// registers): one category per category name, in the order the types first name it, with the tags
/// of all its types as subcategories. Names and tags stay unlocalized (the search condition compares
/// them with the attribute); the views localize what they show.
/// </summary>
internal static class ActionCategoryProvider
{
    private static List<ActionCategory> s_categories;

    public static IEnumerable<ActionCategory> ActionCategories => s_categories ??= LoadCategories();

    public static List<string> ActionCategoryNames => ActionCategories.Select(category => category.Name).ToList();

    /// <summary>
    /// The tags of the named category; an unknown category has none.
    /// </summary>
    public static List<string> ActionSubCategoryNames(string categoryName) =>
        ActionCategories.FirstOrDefault(category => category.Name == categoryName)?.Tags.ToList() ?? new List<string>();

    private static List<ActionCategory> LoadCategories()
    {
        var tagsByCategory = new Dictionary<string, List<string>>();
        var names = new List<string>();
        var actionTypes = typeof(ActionBase).Assembly.GetExportedTypes().Where(type => type.IsSubclassOf(typeof(ActionBase)) && !type.IsAbstract);
        foreach (var actionType in actionTypes)
        {
            var attribute = actionType.GetCustomAttribute<ActionCategoryAttribute>();
            if (attribute == null || string.IsNullOrEmpty(attribute.CategoryName))
                continue;
            if (!tagsByCategory.TryGetValue(attribute.CategoryName, out var tags))
            {
                tags = new List<string>();
                tagsByCategory.Add(attribute.CategoryName, tags);
                names.Add(attribute.CategoryName);
            }
            foreach (var tag in attribute.Tags ?? Array.Empty<string>())
            {
                if (!tags.Contains(tag))
                    tags.Add(tag);
            }
        }
        // No description stands for a category apart from its name: the tab tooltip shows the name.
        return names.Select(name => new ActionCategory(name, name, tagsByCategory[name].ToArray())).ToList();
    }
}

/*
 * Class-only attribute that tags a class with a category name and any number of extra string tags.
 */
using System;

namespace Morph.CSContracts.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class ActionCategoryAttribute : Attribute {
    string categoryName = string.Empty;
    string[] tags = [];

    /// <summary>
    /// With no tags passed, params yields an empty array rather than null.
    /// </summary>
    public ActionCategoryAttribute(string categoryName, params string[] tags) {
        CategoryName = categoryName;
        Tags = tags;
    }

    public string CategoryName {
		get => categoryName;
		set => categoryName = value;
	}

    public string[] Tags {
		get => tags;
		set => tags = value;
	}
}

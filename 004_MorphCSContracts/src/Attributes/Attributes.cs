/*
 * Declares class-level attributes: three carry no data and act only as markers, while the fourth
 * attaches a list of strings to a class.
 */
namespace Morph.CSContracts.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
    public class ExportTransformationAttribute : Attribute
    {
        public ExportTransformationAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ImportTransformationAttribute : Attribute
    {
        public ImportTransformationAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StartTransformationAttribute : Attribute
    {
        public StartTransformationAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TagsAttribute : Attribute
    {
        private string[] tags;
        /// <summary>
        /// Because of params, applying the attribute with no arguments stores an empty array; the
        /// array passed in is kept as given, not copied.
        /// </summary>
        public TagsAttribute(params string[] tags)
        {
            Tags = tags;
        }

        public string[] Tags
        {
            get
            {
                return tags;
            }
            set
            {
                tags = value;
            }
        }
    }
}

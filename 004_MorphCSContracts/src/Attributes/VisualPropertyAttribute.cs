using System;

namespace Morph.CSContracts.Attributes
{
    /// <summary>
    /// This attribute marks a property as visual i.e. visible on the action properties form 
    /// (having an input usually).
    /// This matters when project is run in non-interactive mode, such as running it from
    /// TordaNix Gateway. In this case action with form show a default form and start execution
    /// without asking users, and those properties which are not marked with this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class VisualPropertyAttribute : Attribute
    {
    }
}

/*
 * Class-only attribute holding one help topic string, set by constructor or property.
 */
using System;

namespace Morph.CSContracts.Attributes;

[AttributeUsage(AttributeTargets.Class)]
public class HelpTopicAttribute : Attribute
{
    /// <summary>
    /// Always overwritten by the constructor, so a null argument leaves it null.
    /// </summary>
    private string helpTopic = string.Empty;

    public HelpTopicAttribute(string helpTopic)
    {
        HelpTopic = helpTopic;
    }

    public string HelpTopic
    {
        get => helpTopic;
        set => helpTopic = value;
    }
}

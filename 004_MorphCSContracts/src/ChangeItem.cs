using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
    /// <summary>
    /// One property change made in an editor: the edited object, the property (or its display name), and the values
    /// before and after.
    /// </summary>
    public sealed class ChangeItem
    {
        public ChangeItem(object target, string propertyName, object oldValue, object newValue)
        {
            Target = target;
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object Target { get; }

        public string PropertyName { get; }

        public object OldValue { get; }

        public object NewValue { get; }

        public string GetPropertyName() => PropertyName;

        /// <summary>The edited object.</summary>
        public object msd() => Target;

        /// <summary>The property name.</summary>
        public string msf() => PropertyName;

        /// <summary>Sets the named property of the edited object back to the value it had before the change (undo).</summary>
        public void ApplyOldValue() => ReflectionUtil.SetPropertyValue(Target, PropertyName, OldValue);

        /// <summary>Sets the named property of the edited object to the changed value again (redo).</summary>
        public void ApplyNewValue() => ReflectionUtil.SetPropertyValue(Target, PropertyName, NewValue);

        public override string ToString() => PropertyName + ": " + OldValue + " -> " + NewValue;
    }
}

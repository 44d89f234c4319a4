using System;

namespace Morph.Server.FSLogic.Models
{
    [Serializable]
    public sealed class IdPFormFieldConfiguration
    {
        public IdPFormFieldConfiguration(ConfiguredProviderFormFieldId fieldId, string label, string placeholderText, string hint)
        {
            FieldId = fieldId;
            Label = label;
            PlaceholderText = placeholderText;
            Hint = hint;
        }

        public ConfiguredProviderFormFieldId FieldId { get; }

        public string Label { get; }

        public string PlaceholderText { get; }

        public string Hint { get; }
    }
}

namespace Morph.Server.BusinessLogic.Boards.Issues {

    /// <summary>
    /// Represents a type of issue in a silo.
    /// </summary>
    public class IssueTypeEntity {

        /// <summary>
        /// Values are icon names passed through as-is; renaming one changes what stored issue types
        /// display.
        /// </summary>
        public static class KnownIcons {
            public const string Bell = "bell";
            public const string BoxSeam = "box-seam";
            public const string Broadcast = "broadcast";
            public const string Cart4 = "cart4";
            public const string ChatLeftText = "chat-left-text";
            public const string EmojiFrown = "emoji-frown";
            public const string Envelope = "envelope";
            public const string ExclamationTriangle = "exclamation-triangle";
            public const string FilePerson = "file-person";
            public const string FileEarmarkText = "file-earmark-text";
            public const string Fire = "fire";
            public const string Flag = "flag";
            public const string Globe2 = "globe2";
            public const string Lightbulb = "lightbulb";
            public const string LightningCharge = "lightning-charge";
            public const string PersonFill = "person-fill";
            public const string Question = "question";
            public const string Send = "send";
            public const string Speedometer = "speedometer";
            public const string ThermometerHalf = "thermometer-half";
        }
        /// <summary>
        /// Unique immutable identifier for this entity (among issue types in a given silo).
        /// Never null or empty, and at most 48 chars. Allowed chars are A-Za-z0-9 and dash, and it must not end with a dash.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Display label for the entity. Never null or empty, and at most 100 chars.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Badge icon name, based on https://icons.getbootstrap.com/.
        /// </summary>
        public string? Icon { get; set; }

        /// <summary>
        /// Parameterless constructor kept public for model binding.
        /// </summary>
        public IssueTypeEntity() {
            // required for binding
        }
    }
}

namespace Morph.CSContracts
{
    using System;

    internal sealed partial class HistoryRecord
    {
        public long Id
        {
            get => id;
            set => id = value;
        }

        public DateTime Timestamp
        {
            get => timestamp;
            set => timestamp = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public string Location
        {
            get => location;
            set => location = value;
        }

        public string Description
        {
            get => description;
            set => description = value;
        }
    }
}

/*
 * Represents a data connector collection in a faulted state: it keeps the error text given to its
 * constructor and throws it as an Exception from every lookup, enumeration and update. Clone
 * yields another faulted collection with the same cause. Documentation generation reports the
 * error in a section instead of listing connectors.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.DataConnectors
{
    public class FaultedDataConnectorCollection : DataConnectorCollection
    {
        private readonly string _faultCause;

        public FaultedDataConnectorCollection(string faultCause)
        {
            _faultCause = faultCause;
        }

        public string FaultCause => _faultCause;

        public override IEnumerable<string> Names
        {
            get
            {
                throw new Exception(FaultCause);
            }
        }

        public override void Update(string oldName, DataConnectorBase item)
        {
            throw new Exception(FaultCause);
        }

        public override bool KeyExists(string key)
        {
            throw new Exception(FaultCause);
        }

        public override IEnumerable<DataConnectorBase> OfClass(string className)
        {
            throw new Exception(FaultCause);
        }

        protected override void SetItem(int index, DataConnectorBase item)
        {
            throw new Exception(FaultCause);
        }

        protected override string GetKeyForItem(DataConnectorBase item)
        {
            // Even key derivation throws, so no item can be keyed in this collection.
            throw new Exception(FaultCause);
        }

        public override DataConnectorBase FindByKey(string key)
        {
            throw new Exception(FaultCause);
        }

        public override DataConnectorCollection Clone()
        {
            return new FaultedDataConnectorCollection(FaultCause);
        }

        public override Documentation.Section GenerateDocumentation(Project proj)
        {
            // IsShared chooses between "Shared" and "Modeling" in both the heading and the
            // message.
            Documentation.Section section = new Documentation.Section((IsShared ? "Shared" : "Modeling" ) + " Data Connectors", null);
            section.AddParagraph("Cannot generate " + (IsShared ? "shared" : "modeling") + " connectors documentation due to the following error: " + FaultCause);

            return section;
        }

    }
}

/*
 * The persisted form of a profiler facet: a field name plus a SelectionState that wraps
 * ProfilerFacetOptions. The selection is written to and read from an XML element named
 * "selection". There is no extra field metadata to save or read. Restoring builds a ProfileFacet
 * from the backing field and this saved state. Cloning copies the field name and shares the same
 * SelectionState object.
 */
using Morph.DataServices;
using System.Threading;
using System.Xml.Linq;
using static Morph.CSContracts.Facets.FacetLiterals;

namespace Morph.CSContracts.Facets
{
    public class ProfilerSavedState : FacetSavedStateBase, ISingleFieldSavedState
    {
        private string name;
        /// <summary>
        /// A fresh state starts with default options, meaning no flags selected.
        /// </summary>
        private SelectionState selectState = new SelectionState();

        public ProfilerSavedState()
        {
        }

        public string FieldName { get => name; set => name = value; }

        public override string Tag => "Profiler";

        public SelectionState State { get => selectState; set => selectState = value; }

        public class SelectionState : ISerializableSelectionState
        {
            private ProfilerFacetOptions options;

            public SelectionState()
            {
            }

            public ProfilerFacetOptions Options { get => options; set => options = value; }

            public void Read(XElement parent)
            {
                var e = parent.Element(__("selection"));
                // When the element is absent, the current options are kept rather than reset.
                if (e != null) {
                    Options = ProfilerFacetOptions.Read(e);
                }
            }

            public XElement Save()
            {
                // Uses the same element name that Read looks for.
                return Options.Save(__("selection"));
            }
        }

        internal override ISerializableSelectionState CreateSelectionState()
        {
            return State;
        }

        internal override void SaveSpecificFieldMetadata(XElement el)
        {
            //no-op
        }

        internal override void SpecificRead(XElement singleEl)
        {
            //no-op
        }

        internal override IFacetBackingField SpecificRestore(RestoreFacetArgs args, bool keepData,
                                                                    IFacetMemoryCache cache, CancellationToken cancel)
        {
            return ProfileFacet.Create(args.BackingField, keepData, this);
        }

        internal override void ApplySelection(ISerializableSelectionState selObj)
        {
            // The cast yields null for any other selection type, which leaves State null.
            State = selObj as SelectionState;
        }

        internal override FacetSavedStateBase SpecificClone()
        {
            // SelectionState is a class, so the clone and the original share one selection object.
            return new ProfilerSavedState() { FieldName = FieldName, State = State };
        }
    }
}

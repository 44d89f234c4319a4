/*
 * Persists a regex facet's settings (field name, pattern, case-insensitivity flag and a selection
 * option) to XML and rebuilds a live facet from them. The base-class hooks split the work:
 * SaveSpecificFieldMetadata and SpecificRead handle the attributes on the facet element, while the
 * nested SelectionState writes and reads its own child element. SpecificRestore passes this object
 * and the restore args' backing field to RegExFacet.Create. SpecificClone copies the values but
 * keeps the same SelectionState instance.
 */
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Facets;

public class RegexSavedState : FacetSavedStateBase, ISingleFieldSavedState
{
    string _fieldName;
    string _pattern;
    bool _caseInsensitive;
    /// <summary>
    /// Starts as a fresh instance so a parameterless-constructed state has a non-null State until
    /// something replaces it.
    /// </summary>
    SelectionState _state = new SelectionState();

    public RegexSavedState()
    {
    }

    public RegexSavedState(string fieldName, RegexSelection options, string pattern, bool isCaseInsensitive)
    {
        this.FieldName = fieldName;
        this.State = new SelectionState { Options = options };
        this.Pattern = pattern;
        this.CaseInsensitive = isCaseInsensitive;
    }

    public override string Tag => "Regex";

    public string FieldName
    {
        get => this._fieldName;
        set => this._fieldName = value;
    }

    public string Pattern
    {
        get => this._pattern;
        set => this._pattern = value;
    }

    public bool CaseInsensitive
    {
        get => this._caseInsensitive;
        set => this._caseInsensitive = value;
    }

    public SelectionState State
    {
        get => this._state;
        set => this._state = value;
    }

    internal override ISerializableSelectionState CreateSelectionState() => State;

    /// <summary>
    /// The `as` cast stores null when the incoming state is not a RegexSavedState.SelectionState.
    /// </summary>
    internal override void ApplySelection(ISerializableSelectionState state) =>
        State = state as SelectionState;

    internal override void SaveSpecificFieldMetadata(XElement xel)
    {
        // The attribute is written only when the flag is true, and SpecificRead falls back to
        // false, so an absent attribute reads back as false.
        if (this.CaseInsensitive)
        {
            XmlUtil.AddAttribute(xel, "CaseInsensitive", this.CaseInsensitive);
        }
        // A null or empty pattern writes no RegexpValue attribute at all.
        if (!string.IsNullOrEmpty(this.Pattern))
        {
            XmlUtil.AddStringAttribute(xel, "RegexpValue", this.Pattern, true);
        }
    }

    internal override void SpecificRead(XElement xel)
    {
        this.CaseInsensitive = XmlUtil.GetXAttributeBoolValue(xel, "CaseInsensitive", false);
        this.Pattern = XmlUtil.GetXAttributeValue(xel, "RegexpValue", true, true);
    }

    internal override IBasicFacet SpecificRestore(RestoreFacetArgs args, bool restoreSelectionFlag,
      IFacetMemoryCache cache, CancellationToken cancellationToken)
    {
        var f = args.BackingField;
        return RegExFacet.Create(f, this, restoreSelectionFlag, cancellationToken);
    }

    /// <summary>
    /// The clone and the original share one SelectionState object, so changing Options on either
    /// changes both.
    /// </summary>
    internal override FacetSavedStateBase SpecificClone() =>
        new RegexSavedState
        {
            FieldName = FieldName,
            State = State,
            Pattern = Pattern,
            CaseInsensitive = CaseInsensitive
        };

    /// <summary>
    /// Holds the single RegexSelection option, stored as a child element named SelectionState.
    /// </summary>
    public class SelectionState : ISerializableSelectionState
    {
        RegexSelection _options;

        public SelectionState()
        {
        }

        public RegexSelection Options
        {
            get => this._options;
            set => this._options = value;
        }

        public void Read(XElement parent)
        {
            var sel = parent.Element("SelectionState");
            // When the element is absent, Options keeps whatever value it already had.
            if (sel != null)
            {
                // A SelectionState element without the attribute reads as All, which matches Save
                // omitting the attribute for All.
                this.Options = XmlUtil.GetXAttributeEnumValue(sel, "Regex_Selection", RegexSelection.All);
            }
        }

        public XElement Save()
        {
            // None produces no element at all, so a later Read finds nothing and leaves Options
            // unchanged.
            if (this.Options == RegexSelection.None)
            {
                return null;
            }
            var ss = new XElement("SelectionState");
            XmlUtil.AddEnumAttributeIfNotDefault(ss, "Regex_Selection", this.Options, RegexSelection.All);
            return ss;
        }
    }
}

/*
 * Persists a numeric thresholds facet's settings: field name, sorted threshold values, sort order
 * and column, thresholds mode, and per-zone selection flags. Enum attributes are written only when
 * they differ from a chosen default, and on read they go through Enum.TryParse, which falls back
 * to the enum's zero value. Thresholds are stored as a comma-separated list in invariant culture,
 * while zone flags become a string of '0' and '1' characters inside a child SelectionState
 * element. SpecificRestore passes this object to ThresholdsFacet.Create, and SpecificClone shares
 * the thresholds array and State with the original.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Facets;

public class ThresholdsSavedState : FacetSavedStateBase, ISingleFieldSavedState
{
    string _fieldName;
    decimal[] _sortedThresholds = System.Array.Empty<decimal>();
    SortOrderWithNone _sortOrder;
    FilterSortColumn _sortColumn;
    ThresholdsMode _mode;
    SelectionState _state = new SelectionState();

    public ThresholdsSavedState()
    {
    }

    public override string Tag => "Numeric thresholds";

    public string FieldName
    {
        get => this._fieldName;
        set => this._fieldName = value;
    }

    public decimal[] SortedThresholds
    {
        get => this._sortedThresholds;
        set => this._sortedThresholds = value;
    }

    public SortOrderWithNone SortOrder
    {
        get => this._sortOrder;
        set => this._sortOrder = value;
    }

    public FilterSortColumn SortColumn
    {
        get => this._sortColumn;
        set => this._sortColumn = value;
    }

    public ThresholdsMode Mode
    {
        get => this._mode;
        set => this._mode = value;
    }

    public SelectionState State
    {
        get => this._state;
        set => this._state = value;
    }

    internal override ISerializableSelectionState CreateSelectionState() => State;

    /// <summary>
    /// The `as` cast stores null when the incoming state is not a
    /// ThresholdsSavedState.SelectionState.
    /// </summary>
    internal override void ApplySelection(ISerializableSelectionState state) =>
        State = state as SelectionState;

    internal override void SpecificRead(XElement xel)
    {
        // Enum.TryParse returns false for a missing (null) or unrecognised value, and that gives
        // default(T), the zero value.
        this.SortOrder = System.Enum.TryParse(xel.Attribute("SortOrder")?.Value, out SortOrderWithNone so) ? so : default;
        this.SortColumn = System.Enum.TryParse(xel.Attribute("SortColumn")?.Value, out FilterSortColumn sc) ? sc : default;
        this.Mode = System.Enum.TryParse(xel.Attribute("Mode")?.Value, out ThresholdsMode tm) ? tm : default;
        // When the attribute is absent or empty, SortedThresholds keeps its current value, which
        // is empty by default.
        var valueStr = xel.Attribute("SortedThresholds")?.Value;
        if (!string.IsNullOrEmpty(valueStr))
        {
            // "1.5, 10" splits into "1.5" and " 10", and decimal.Parse with an IFormatProvider
            // allows surrounding whitespace, so this yields {1.5, 10}, while a malformed entry
            // throws FormatException.
            this.SortedThresholds = valueStr.Split(',').Select(x => decimal.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        }
    }

    internal override void SaveSpecificFieldMetadata(XElement xel)
    {
        XmlUtil.AddEnumAttributeIfNotDefault(xel, "SortOrder", this.SortOrder, SortOrderWithNone.None);
        XmlUtil.AddEnumAttributeIfNotDefault(xel, "SortColumn", this.SortColumn, FilterSortColumn.None);
        // The mode is omitted when it is LowerInclusiveUpperExclusive, and reading then relies on
        // TryParse's default for a missing attribute.
        XmlUtil.AddEnumAttributeIfNotDefault(xel, "Mode", this.Mode, ThresholdsMode.LowerInclusiveUpperExclusive);
        // An empty array writes nothing, which leaves an empty array on read.
        if (this.SortedThresholds is { Length: > 0 })
        {
            var stringValues = this.SortedThresholds.Select(x => x.ToString(CultureInfo.InvariantCulture));
            // The join uses ", ", which the Split(',') in SpecificRead handles because of the
            // whitespace tolerance in parsing.
            var s = string.Join(", ", stringValues);
            XmlUtil.AddAttribute(xel, "SortedThresholds", s);
        }
    }

    internal override IBasicFacet SpecificRestore(RestoreFacetArgs args, bool restoreSelectionFlag,
      IFacetMemoryCache cache, CancellationToken cancellationToken)
    {
        return ThresholdsFacet.Create(args.BackingField, restoreSelectionFlag, this);
    }

    internal override FacetSavedStateBase SpecificClone() =>
        new ThresholdsSavedState
        {
          FieldName = FieldName
          , SortColumn = SortColumn
          , SortOrder = SortOrder
          , Mode = Mode
          , SortedThresholds = SortedThresholds
          , State = State
        };

    /// <summary>
    /// Holds one selected flag per threshold zone, in zone order.
    /// </summary>
    public class SelectionState : ISerializableSelectionState
    {
        bool[] _zoneFlags = System.Array.Empty<bool>();

        public SelectionState()
        {
        }

        public bool[] ZoneFlags
        {
            get => this._zoneFlags;
            set => this._zoneFlags = value;
        }

        public void Read(XElement parent)
        {
            var ss = parent.Element("SelectionState");
            var valueStr = ss?.Attribute("Selections")?.Value;
            if (!string.IsNullOrEmpty(valueStr))
            {
                // Each character maps to true only if it is '1', so "101" gives {true, false,
                // true} and any other character gives false.
                this.ZoneFlags = valueStr.Select(x => x == '1').ToArray();
            }
            else
            {
                // A missing element or attribute clears the flags to an empty array instead of
                // keeping the old ones.
                this.ZoneFlags = [];
            }
        }

        /// <summary>
        /// Always returns an element, even when there are no flags, in which case it has no
        /// Selections attribute.
        /// </summary>
        public XElement Save()
        {
            var ss = new XElement("SelectionState");
            if (ZoneFlags is { Length: > 0 })
            {
                var flagsS = string.Join(string.Empty, ZoneFlags.Select(x => x ? '1' : '0'));
                XmlUtil.AddAttribute(ss, "Selections", flagsS);
            }
            return ss;
        }
    }
}

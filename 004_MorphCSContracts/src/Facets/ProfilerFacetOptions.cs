/*
 * Holds the profiler facet's selection and its per-category counts. ProfilerFacetState pairs one
 * ProfilerFacetOptions with an array of CountPair values indexed by the numeric value of
 * CellCategory. ProfilerFacetOptions is a value type with one flag for each kind of cell and
 * sub-modes for text and numbers, and it compares by value. It writes itself to XML compactly, and
 * its parse helpers map missing or unreadable attributes back to the defaults that Save omits.
 */
using Morph.CSContracts.Util;
using System.Xml.Linq;
using static Morph.CSContracts.Facets.FacetLiterals;

namespace Morph.CSContracts.Facets
{
    public class ProfilerFacetState
    {
        private ProfilerFacetOptions mode;
        private CountPair[] counts;

        public ProfilerFacetState()
        {
            // Thirteen default pairs. GetTotal, GetCurrent and GetPair index this array by the
            // CellCategory value, so any id must be below its length.
            Init(new CountPair[13]);
            // Default options have every flag false and both modes at All, the first enum value,
            // so NoneSelected is true.
            Init(default(ProfilerFacetOptions));
        }

        /// <summary>
        /// Stores the caller's array reference without copying it.
        /// </summary>
        public ProfilerFacetState(CountPair[] counts, ProfilerFacetOptions mode)
        {
            Init(counts);
            Init(mode);
        }

        public ProfilerFacetOptions Mode => mode;

        private void Init(ProfilerFacetOptions m) => mode = m;

        public CountPair[] Counts => counts;

        private void Init(CountPair[] c) => counts = c;

        public int GetTotal(CellCategory id)
        {
            return Counts[(int)id].Total;
        }

        public int GetCurrent(CellCategory id)
        {
            return Counts[(int)id].Current;
        }

        public CountPair GetPair(CellCategory id)
        {
            return Counts[(int)id];
        }
    }

    public partial struct ProfilerFacetOptions : System.IEquatable<ProfilerFacetOptions>
    {
        public enum NumberCategory 
        {
           All,
           Integer,
           NonInteger,
           PositiveOrZero,
           Negative,
           Date,
           DateWithTime,
           None,
        }

        public bool Nulls;
        public bool Booleans;
        public bool Errors;
        public bool Text;
        public TextCategory TextMode;
        public bool Numbers;
        public NumberCategory NumbersMode;

        public enum TextCategory
        {
            All,
            Empty,
            NonEmpty,
            None,
        }

        /// <summary>
        /// A public static field that is not readonly, so callers can reassign it.
        /// </summary>
        public static ProfilerFacetOptions WithAllEnabled = new ProfilerFacetOptions()
        {
            Nulls = true,
            Booleans = true,
            Errors = true,
            Text = true,
            TextMode = TextCategory.All,
            Numbers = true,
            NumbersMode = NumberCategory.All,
        };

        /// <summary>
        /// Only the five flags are checked; TextMode and NumbersMode do not affect NoneSelected or
        /// AllSelected.
        /// </summary>
        public bool NoneSelected => !Nulls && !Booleans && !Errors && !Text && !Numbers;

        public bool AllSelected => Nulls && Booleans && Errors && Text && Numbers;

        public bool Equals(ProfilerFacetOptions other)
        {
            return Nulls == other.Nulls &&
                   Booleans == other.Booleans &&
                   Errors == other.Errors &&
                   Text == other.Text &&
                   TextMode == other.TextMode &&
                   Numbers == other.Numbers &&
                   NumbersMode == other.NumbersMode;
        }

        public XElement Save(string name)
        {
            var parent = new XElement(name);

            //we want to consume as little space as possible
            if (Nulls) parent.Add(new XAttribute(__("nulls"), Nulls));
            // False flags and All modes are left out. Reading then falls back to false and
            // default, which restores the same values.
            if (Booleans) parent.Add(new XAttribute(__("booleans"), Booleans));
            if (Errors) parent.Add(new XAttribute(__("errors"), Errors));
            if (Text) parent.Add(new XAttribute(__("text"), Text));
            parent.AddEnumAttributeIfNotDefault(__("textMode"), TextMode);
            if (Numbers) parent.Add(new XAttribute(__("numbers"), Numbers));
            parent.AddEnumAttributeIfNotDefault(__("numbsMode"), NumbersMode);

            return parent;
        }

        private static bool ReadBool(XAttribute attr)
        {
            // A missing or unparsable attribute reads as false, the same value Save leaves out.
            if (attr == null || !bool.TryParse(attr.Value, out var res)) {
                return false;
            }
            return res;
        }

        private static T ReadEnum<T>(XAttribute attr) where T : struct, System.Enum
        {
            // A missing or unknown name gives the enum default, which is All for both category
            // enums.
            if (attr == null || !System.Enum.TryParse<T>(attr.Value, out var res)) {
                return default;
            }
            return res;
        }
    }
}

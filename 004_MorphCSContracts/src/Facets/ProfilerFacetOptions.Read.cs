using System.Xml.Linq;
using static Morph.CSContracts.Facets.FacetLiterals;

namespace Morph.CSContracts.Facets
{
    public partial struct ProfilerFacetOptions
    {
        /// <summary>
        /// Reads what Save writes: a missing flag reads as false, a missing mode as its first member (All).
        /// </summary>
        public static ProfilerFacetOptions Read(XElement e)
        {
            return new ProfilerFacetOptions
            {
                Nulls = ReadBool(e.Attribute(__("nulls"))),
                Booleans = ReadBool(e.Attribute(__("booleans"))),
                Errors = ReadBool(e.Attribute(__("errors"))),
                Text = ReadBool(e.Attribute(__("text"))),
                TextMode = ReadEnum<TextCategory>(e.Attribute(__("textMode"))),
                Numbers = ReadBool(e.Attribute(__("numbers"))),
                NumbersMode = ReadEnum<NumberCategory>(e.Attribute(__("numbsMode"))),
            };
        }
    }
}

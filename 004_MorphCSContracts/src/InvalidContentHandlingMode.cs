/*
 * Choices for handling invalid content: report a meaningful error, pass on the XML/JSON parsing
 * error, or produce the set_info output named in the third Description.
 */
using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum InvalidContentHandlingMode
    {
        [Description("Meaningful error")] // Recommended
        MeaningfulError = 0,

        [Description("XML/JSON parsing error")] // No longer recommended
        XmlJsonParsingError = 1,

        [Description("Adhere to AUX 5.6.2 set_info output")] // Legacy behavior
        AdhereTo_AUX_5_6_2_set_info_output = 2
    }
}

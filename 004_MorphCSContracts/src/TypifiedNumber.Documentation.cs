using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
    public partial class TypifiedNumber
    {
        /// <summary>
        /// The thousand separator as a step's documentation names it, in lower case ("thousand separator is
        /// default (comma)").
        /// </summary>
        public static string ThousandSeparatorDescription(ThousandSeparator thousandSeparator, DecimalSeparator decimalSeparator)
        {
            return DocumentationUtil.GetThousandSeparatorDescription(thousandSeparator, decimalSeparator, false);
        }
    }
}

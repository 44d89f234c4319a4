using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Morph.DataDrivers.Xml
{
    /// <summary>
    /// Options used by <see cref="XmlParseDriver"/>.
    /// </summary>
    public struct XmlParseDriverOptions
    {
        /// <summary>
        /// Source text from which the data is read.
        /// </summary>
        public string ColumnName;

        /// <summary>
        /// Path to extract data from the source text.
        /// </summary>
        public string Path;

        /// <summary>
        /// The mode deciding what to do with DTD declarations in XML source.
        /// </summary>
        public DtdProcessing DtdProcessing;

        /// <summary>
        /// Decimal separator used when parsing values into fractional decimal number types
        /// </summary>
        public Char DecimalSeparator;

        /// <summary>
        /// Format provided used when parsing values into DateTime
        /// </summary>
        public CultureInfo CultureInfo;

        /// <summary>
        /// Indicates whether all values should be parsed as text.
        /// </summary>
        public bool ParseAllAsText;

        /// <summary>
        /// Tells how to create names for columns providing values from XML attributes.
        /// </summary>
        public ParseXmlColumnNamesMode ColumnNamesMode;

        /// <summary>
        /// Tells whether the original column must be left as is.
        /// </summary>
        public bool DontDeleteOriginalColumn;

        /// <summary>
        /// Tells whether all child paths shall be parsed.
        /// </summary>
        public bool ParseAllPaths;

        /// <summary>
        /// List of child paths which should be parsed.
        /// </summary>
        public System.Collections.Generic.List<string> SelectedChildPaths;

        /// <summary>
        /// Instantiates options by a given <see cref="ParseXmlAction"/>.
        /// </summary>
        /// <param name="action"><see cref="ParseXmlAction"/> to take action options from.</param>
        /// <param name="parameters">Parameters</param>
        public XmlParseDriverOptions(ParseXmlAction action, ParameterCollection parameters)
        {
            // A null action or parameter collection is rejected here, before any field is filled,
            // so a partly built options value never escapes.
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));
            ColumnName = action.ColumnName;
            // The path may hold parameter references, so it is resolved now against the parameters
            // and the first input; later code sees only the final text.
            Path = action.Path.GetTextValue(parameters, action.FirstInput, false);
            DtdProcessing = action.DtdProcessing;
            // The same decimal separator setting feeds both the single-character separator and the
            // culture below, which also takes the thousand separator, so the two stay consistent.
            DecimalSeparator = TextUtil.DecimalSeparatorToChar(action.DecimalSeparator);
            CultureInfo = TextUtil.CreateCultureInfo(action.DecimalSeparator, action.ThousandSeparator);
            // Only the exact ParseAllAsText value turns text-only parsing on; every other value
            // leaves typed parsing in effect.
            ParseAllAsText = action.ValueTypes == XmlValueTypes.AllText;
            ColumnNamesMode = action.ColumnNamesMode;
            DontDeleteOriginalColumn = action.DontDeleteOriginalColumn;
            ParseAllPaths = action.ParseAllPaths;
            // ToList makes a new list, so later edits to it do not change the action's ParsePaths.
            SelectedChildPaths = action.ParsePaths.ToList();
        }
    }
}

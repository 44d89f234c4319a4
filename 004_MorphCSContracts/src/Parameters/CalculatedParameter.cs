using System.Xml.Linq;
using Morph.FSContracts;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// Parameter whose value is calculated using other parameters
    /// </summary>
    public class CalculatedParameter : ParameterBase
    {
        private ColumnFormat _numberFormat;

        public CalculatedParameter()
        {
        }

        /// <summary>
        /// Create a calculated parameter that has no value
        /// </summary>
        public CalculatedParameter(string name) : base(name)
        {
        }

        /// <summary>
        /// Create a calculated parameter that has a name and value
        /// </summary>
        public CalculatedParameter(string name, string value) : base(name, value)
        {
        }

        /// <summary>
        /// Rounding and formatting instructions to be used when value is number
        /// </summary>
        public ColumnFormat NumberFormat
        {
            get { return _numberFormat; }
            set { _numberFormat = value; }
        }

        public override bool IsCalculated
        {
            get { return true; }
        }

        public override string Description
        {
            get { return "User-entered expression involving parameters, operators, and functions such as $Param + $Param2 or cos($Param)"; }
        }

        public override string DisplayValue
        {
            get
            {
                // Any evaluation failure is swallowed so that displaying the parameter never
                // throws. The user sees an empty string instead.
                try
                {
                    return EvaluatedValueToString();
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public override string EvaluatedValueToString()
        {
            // Numbers are formatted with NumberFormat, which is ColumnFormat.NoFormat when none was
            // read. Other results use the base formatting.
            if (IsEvaluatedNumber)
            {
                return ContractsUtil.FormatNumber(EvaluatedDecimalNumberValue, NumberFormat, null);
            }

            return base.EvaluatedValueToString();
        }

        public override void Read(XElement data)
        {
            base.Read(data);

            // A missing DisplayAs attribute reads as ColumnFormat.NoFormat.
            NumberFormat = XmlUtil.GetXAttributeEnumValue<ColumnFormat>(data, "DisplayAs", ColumnFormat.NoFormat);
            // Label is cleared on both read and save, so a calculated parameter never carries a
            // label, whatever the XML held.
            Label = string.Empty;
        }

        public override XElement Save(string name)
        {
            // Cleared before base.Save so no label gets written.
            Label = string.Empty;

            XElement element = base.Save(name);

            element.Add(XmlUtil.CreateAttribute("DisplayAs", NumberFormat));

            return element;
        }

        public override bool Equals(ParameterBase other, bool compareResults)
        {
            if (!base.Equals(other, compareResults))
            {
                return false;
            }

            CalculatedParameter p = other as CalculatedParameter;
            // The other parameter must also be a CalculatedParameter with the same format. A
            // base-equal parameter of another type compares unequal.
            return p != null && NumberFormat == p.NumberFormat;
        }

        public override ParameterBase Clone()
        {
            CalculatedParameter p = base.Clone<CalculatedParameter>();
            // NumberFormat belongs to this class, so it is copied here after the base clone.
            p.NumberFormat = NumberFormat;

            return p;
        }
    }
}

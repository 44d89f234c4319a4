/*
 * Edits the four XML import settings of an ImportXmlAction through four enum selection boxes.
 * ShowProperties copies the action's values into the boxes, and Apply writes the boxes back into
 * the action. GetPropertyChanges reports each box that differs from the action as a labelled pair
 * of old and new values, without changing anything. The action comes from the base class's Action
 * property and is cast on every access, so the panel only works while that property holds an
 * ImportXmlAction.
 */
using System.Xml;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Views
{
    sealed partial class XmlImportPropertiesPanel : ActionItemBase
    {
        #region constructors

        public XmlImportPropertiesPanel()
        {
            InitializeComponent();
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// A direct cast: a null Action yields null, while an Action of any other type throws
        /// InvalidCastException.
        /// </summary>
        public ImportXmlAction GetImportAction()
        {
            return (ImportXmlAction)Action;
        }

        #endregion properties

        #region methods

        public override void ShowProperties()
        {
            SetDecimalSeparator(GetImportAction().DecimalSeparator);
            SetThousandSeparator(GetImportAction().ThousandSeparator);
            SetDtdProcessing(GetImportAction().DtdProcessing);
            SetValueTypes(GetImportAction().ValueTypes);
        }

        /// <summary>
        /// Reads each box and assigns it to the action in the same order as ShowProperties. Nothing
        /// is checked for change first, so unchanged values are simply written again.
        /// </summary>
        public override void Apply()
        {
            GetImportAction().DecimalSeparator = GetDecimalSeparator();
            GetImportAction().ThousandSeparator = GetThousandSeparator();
            GetImportAction().DtdProcessing = GetDtdProcessing();
            GetImportAction().ValueTypes = GetValueTypes();
        }

        public override void SetInitialFocus()
        {
            DecimalSeparatorBox.Focus();
        }

        /// <summary>
        /// Compares the current box selections with the values the action still holds, so it only
        /// finds changes before Apply runs; after Apply every pair matches and nothing is added.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection a_ApplyParameterChangeValues)
        {
            // Without an action there is nothing to compare against, so the collection is left as
            // it was.
            if (GetImportAction() == null)
            {
                return;
            }
            if (GetDecimalSeparator() != GetImportAction().DecimalSeparator)
            {
                // Each entry carries a display label, then the action's current value, then the
                // box's value.
                a_ApplyParameterChangeValues.AddItem("Decimal Separator", GetImportAction().DecimalSeparator, GetDecimalSeparator());
            }
            if (GetThousandSeparator() != GetImportAction().ThousandSeparator)
            {
                a_ApplyParameterChangeValues.AddItem("Thousand Separator", GetImportAction().ThousandSeparator, GetThousandSeparator());
            }
            if (GetDtdProcessing() != GetImportAction().DtdProcessing)
            {
                a_ApplyParameterChangeValues.AddItem("Dtd Processing", GetImportAction().DtdProcessing, GetDtdProcessing());
            }
            if (GetValueTypes() != GetImportAction().ValueTypes)
            {
                a_ApplyParameterChangeValues.AddItem("Value Types", GetImportAction().ValueTypes, GetValueTypes());
            }
        }

        public override bool IsMultiSelectable
        {
            get
            {
                return false;
            }
        }

        #region delimiter

        public DecimalSeparator GetDecimalSeparator()
        {
            return DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();
        }

        public void SetDecimalSeparator(DecimalSeparator a_Value)
        {
            DecimalSeparatorBox.Initialize(a_Value);
        }

        public ThousandSeparator GetThousandSeparator()
        {
            return ThousandSeparatorBox.SelectedEnumValue<ThousandSeparator>();
        }

        public void SetThousandSeparator(ThousandSeparator a_Value)
        {
            ThousandSeparatorBox.Initialize(a_Value);
        }

        #endregion delimiter

        #region dtd processing

        /// <summary>
        /// DtdProcessing is the System.Xml enumeration that controls how an XmlReader treats a
        /// document type definition.
        /// </summary>
        public DtdProcessing GetDtdProcessing()
        {
            return DtdProcessingBox.SelectedEnumValue<DtdProcessing>();
        }

        public void SetDtdProcessing(DtdProcessing a_Value)
        {
            DtdProcessingBox.Initialize(a_Value);
        }

        #endregion dtd processing

        #region value types

        public XmlValueTypes GetValueTypes()
        {
            return ValueTypesBox.SelectedEnumValue<XmlValueTypes>();
        }

        public void SetValueTypes(XmlValueTypes a_Value)
        {
            ValueTypesBox.Initialize(a_Value);
        }

        #endregion value types

        #endregion methods
    }
}

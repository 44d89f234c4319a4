using System;
using System.Xml;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Controls;


namespace Views
{
    internal sealed class ParseXmlEditor : ActionItemBase, System.Windows.Markup.IComponentConnector
    {
        internal EnumComboBox DecimalSeparatorBox;
        internal EnumComboBox ThousandSeparatorBox;
        internal EnumComboBox DtdProcessingBox;
        internal EnumComboBox ValueTypesBox;

        private bool contentLoaded;

        public ParseXmlEditor()
        {
            InitializeComponent();
        }

        public ParseXmlAction GetParseXmlAction() => (ParseXmlAction)Action;

        public override void ShowProperties()
        {
            SetDecimalSeparator(GetParseXmlAction().DecimalSeparator);
            SetThousandSeparator(GetParseXmlAction().ThousandSeparator);
            SetDtdProcessing(GetParseXmlAction().DtdProcessing);
            SetValueTypes(GetParseXmlAction().ValueTypes);
        }


        public override void Apply()
        {
            GetParseXmlAction().DecimalSeparator = GetDecimalSeparator();
            GetParseXmlAction().ThousandSeparator = GetThousandSeparator();
            GetParseXmlAction().DtdProcessing = GetDtdProcessing();
            GetParseXmlAction().ValueTypes = GetValueTypes();
        }


        public override void SetInitialFocus() => DecimalSeparatorBox.Focus();


        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if (GetParseXmlAction() is null) return;

            if (GetDecimalSeparator() != GetParseXmlAction().DecimalSeparator)
                changes.AddItem(ResourceStrings.ResolveString(548615245), GetParseXmlAction().DecimalSeparator, GetDecimalSeparator());

            if (GetThousandSeparator() != GetParseXmlAction().ThousandSeparator)
                changes.AddItem(ResourceStrings.ResolveString(548615286), GetParseXmlAction().ThousandSeparator, GetThousandSeparator());

            if (GetDtdProcessing() != GetParseXmlAction().DtdProcessing)
                changes.AddItem(ResourceStrings.ResolveString(548621355), GetParseXmlAction().DtdProcessing, GetDtdProcessing());

            if (GetValueTypes() != GetParseXmlAction().ValueTypes)
                changes.AddItem(ResourceStrings.ResolveString(548619223), GetParseXmlAction().ValueTypes, GetValueTypes());
        }


        public override bool SupportsPreview() => false;


        public DecimalSeparator GetDecimalSeparator() => DecimalSeparatorBox.SelectedEnumValue<DecimalSeparator>();


        public void SetDecimalSeparator(DecimalSeparator value) => DecimalSeparatorBox.Initialize(value);


        public ThousandSeparator GetThousandSeparator() => ThousandSeparatorBox.SelectedEnumValue<ThousandSeparator>();
        

        public void SetThousandSeparator(ThousandSeparator value) => ThousandSeparatorBox.Initialize(value);


        public DtdProcessing GetDtdProcessing() => DtdProcessingBox.SelectedEnumValue<DtdProcessing>();


        public void SetDtdProcessing(DtdProcessing value) => DtdProcessingBox.Initialize(value);


        public XmlValueTypes GetValueTypes() => ValueTypesBox.SelectedEnumValue<XmlValueTypes>();


        public void SetValueTypes(XmlValueTypes value) => ValueTypesBox.Initialize(value);


        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0"), System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (contentLoaded) return;

            contentLoaded = true;

            var resourceLocator = new Uri(ResourceStrings.ResolveString(548649952), System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocator);
        }


        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0"), System.Diagnostics.DebuggerNonUserCode]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) => System.Delegate.CreateDelegate(delegateType, this, handler);


        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0"), System.Diagnostics.DebuggerNonUserCode, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    DecimalSeparatorBox = (EnumComboBox)target;
                    return;
                case 2:
                    ThousandSeparatorBox = (EnumComboBox)target;
                    return;
                case 3:
                    DtdProcessingBox = (EnumComboBox)target;
                    return;
                case 4:
                    ValueTypesBox = (EnumComboBox)target;
                    return;
                default:
                    contentLoaded = true;
                    return;
            }
        }
    }
}

using System.Windows.Markup;
using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Views
{
    /// <summary>
    /// Interaction logic for SplitFixedWidthTextEditor.xaml
    /// </summary>
    internal sealed class SplitFixedWidthTextEditor : ActionItemBase, IComponentConnector
    {
        #region MEMBERS
        internal Morph.Controls.EnumComboBox DecimalSeparatorInput;
        internal Morph.Controls.EnumComboBox ThousandSeparatorInput;
        internal Morph.Controls.EnumComboBox cbNumericValuesTreatmentOption;
        private bool _contentLoaded;

        #endregion

        #region CONSTRUCTORS

        public SplitFixedWidthTextEditor()
        {
            InitializeComponent();
        }


        #endregion

        #region METHODS

        public SplitFixedWidthTextAction GetAction()
        {
            return (SplitFixedWidthTextAction)this.Action;
        }

        public override void ShowProperties()
        {
            this.SetDecimalSeparator(this.GetAction().DecimalSeparator);
            this.SetThousandSeparator(this.GetAction().ThousandSeparator);

            this.SetNumericValuesTreatment(this.GetAction().NumericValuesTreatmentOption);
        }

        public override void Apply()
        {
            this.GetAction().DecimalSeparator = this.GetDecimalSeparator();
            this.GetAction().ThousandSeparator = this.GetThousandSeparator();

            this.GetAction().NumericValuesTreatmentOption = this.GetNumericValuesTreatment();
        }

        public override void SetInitialFocus() => this.DecimalSeparatorInput.Focus();

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if (this.GetAction() == null)
            {
                return;
            }

            if (this.GetDecimalSeparator() != this.GetAction().DecimalSeparator)
            {
                changes.AddItem("DecimalSeparator",
                    this.GetAction().DecimalSeparator,
                    this.GetDecimalSeparator());
            }

            if (this.GetThousandSeparator() != this.GetAction().ThousandSeparator)
            {
                changes.AddItem("ThousandSeparator",
                    this.GetAction().ThousandSeparator,
                    this.GetThousandSeparator());
            }

            if (this.GetNumericValuesTreatment() != this.GetAction().NumericValuesTreatmentOption)
            {
                changes.AddItem("NumericValuesTreatmentOption",
                    this.GetAction().NumericValuesTreatmentOption,
                    this.GetNumericValuesTreatment());
            }
        }

        public override bool IsMultiValueSupported()
        {
            return false;
        }

        #endregion

        #region PROPERTIES
        public DecimalSeparator GetDecimalSeparator()
        {
            return this.DecimalSeparatorInput.SelectedEnumValue<DecimalSeparator>();
        }

        public void SetDecimalSeparator(DecimalSeparator value)
        {
            this.DecimalSeparatorInput.Initialize(value);
        }

        public ThousandSeparator GetThousandSeparator()
        {
            return this.ThousandSeparatorInput.SelectedEnumValue<ThousandSeparator>();
        }

        public void SetThousandSeparator(ThousandSeparator value)
        {
            this.ThousandSeparatorInput.Initialize(value);
        }

        public NumericValuesTreatmentOption GetNumericValuesTreatment()
        {
            return this.cbNumericValuesTreatmentOption.SelectedEnumValue<NumericValuesTreatmentOption>();
        }

        public void SetNumericValuesTreatment(NumericValuesTreatmentOption value)
        {
            this.cbNumericValuesTreatmentOption
                .Initialize(value, new[] { NumericValuesTreatmentOption.Autodetect });
        }

        #endregion


        #region INITIALIZE COMPONENT
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph.Wpf.Common;V6.2.0.10;component/controls/splitfixedwithtextcontrol.xaml" +
                    "", System.UriKind.Relative);

#line 1 "../../Controls/SplitFixedWithTextControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.DecimalSeparatorInput = ((Morph.Controls.EnumComboBox)(target));
                    return;
                case 2:
                    this.ThousandSeparatorInput = ((Morph.Controls.EnumComboBox)(target));
                    return;
                case 3:
                    this.cbNumericValuesTreatmentOption = ((Morph.Controls.EnumComboBox)(target));
                    return;
            }
            this._contentLoaded = true;
        }

        #endregion
    }
}

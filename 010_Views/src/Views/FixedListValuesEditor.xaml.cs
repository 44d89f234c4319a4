namespace Morph.Parameters
{
    using Morph.CSContracts;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.PdfReporting;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using Morph.Parameters;
    using Morph.Properties;
    using Morph.Server.Sdk.Model;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Resources;
    
    
    /// <summary>
    /// Interaction logic for FixedListValuesEditor.xaml
    /// </summary>
    internal sealed partial class FixedListValuesEditor : ParameterEditor2
    {
        
        private FixedListParameterEditor listEditor;

        /// <summary>
        /// FixedListValuesEditor constructor
        /// </summary>
        public FixedListValuesEditor()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// inherited
        /// </summary>
        public override void ShowProperties()
        {
            this.SetValues(this.GetFixedListParameter().Values.Clone());
            this.SetSelectedItem(this.GetValues().FirstOrDefault(delegate (Morph.CSContracts.Parameters.ParameterValueListItem item)
            {
                return (item.Value == this.GetFixedListParameter().Value);
            }));
        }
        
        /// <summary>
        /// inherited
        /// </summary>
        public override void OnDeactivated()
        {
            this.valueListControl.TrimAll();
        }
        
        /// <summary>
        /// inherited
        /// </summary>
        public override bool CanNavigateAway(System.Action callback = default(System.Action))
        {
            return this.valueListControl.Validate(callback, false, null, (listEditor.GetSelectedValue() == Morph.CSContracts.NumericValuesTreatmentOption.AlwaysAsNumbers));
        }
        
        /// <summary>
        /// inherited
        /// </summary>
        public override void Apply()
        {
            this.GetFixedListParameter().Values = this.GetValues();
            Morph.CSContracts.Parameters.ParameterValueListItem item = this.GetSelectedItem();
            if ((item != null))
            {
                this.GetFixedListParameter().Value = item.Value;
            }
        }
        
        /// <summary>
        /// inherited
        /// </summary>
        public override bool HasChanges(Morph.CSContracts.Parameters.ParameterBase parameter)
        {
            if (base.HasChanges(parameter))
            {
                return true;
            }
            Morph.CSContracts.Parameters.FixedListParameter fixedList = (parameter as Morph.CSContracts.Parameters.FixedListParameter);
            return ((fixedList != null) 
                        && (this.GetValues().SequenceEqual(fixedList.Values, new Morph.CSContracts.Parameters.ParameterValueListItemComparer()) == false));
        }
        
        /// <summary>
        /// inherited
        /// </summary>
        public override string Value
        {
            get
            {
                Morph.CSContracts.Parameters.ParameterValueListItem item = this.GetSelectedItem();
                if ((item == null))
                {
                    return string.Empty;
                }
                return item.Value;
            }
        }
        public override string Title
        {
            get
            {
                return Morph.CSContracts.Localization.Localizer.Localize(ResourceStrings.ResolveString(548604610));
            }
        }

        private Morph.CSContracts.Parameters.FixedListParameter GetFixedListParameter()
        {
            return (this.GetParameter() as Morph.CSContracts.Parameters.FixedListParameter);
        }

        private Morph.CSContracts.Parameters.ParameterValueList GetValues()
        {
            return this.valueListControl.Values;
        }

        private void SetValues(Morph.CSContracts.Parameters.ParameterValueList values)
        {
            this.valueListControl.Values = values;
        }

        private Morph.CSContracts.Parameters.ParameterValueListItem GetSelectedItem()
        {
            return this.valueListControl.SelectedValue;
        }

        private void SetSelectedItem(Morph.CSContracts.Parameters.ParameterValueListItem item)
        {
            this.valueListControl.SelectedValue = item;
        }

        /// <summary>
        /// inherited
        /// </summary>
        public override void OnContextChanged(ParameterEditor3 editor)
        {
            this.listEditor = editor as FixedListParameterEditor;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Morph.Controls;
using Morph.CSContracts.Parameters;
using Morph.Util;

namespace Morph.Parameters
{
    /// <summary>
    /// A missable combo box of the names of the parameters that its ParametersProvider holds (only those of one
    /// parameter type when Initialize is given one); a selected name that no parameter has any more stays listed,
    /// marked as not found. The default provider (the open model's parameters) and the item that creates a new
    /// parameter (named NewParameterName, of NewParameterType, with NewParameterValue) stand in ParameterComboBox.Model.cs.
    /// </summary>
    internal partial class ParameterComboBox : MissableComboBox
    {
        private Type _parameterType;

        public ParameterEditorBase ParametersProvider { get; set; }

        public Type NewParameterType { get; set; } = typeof(TextParameter);

        public string NewParameterName { get; set; } = string.Empty;

        public string NewParameterValue { get; set; } = string.Empty;

        public void Initialize()
        {
            Initialize(null);
        }

        public void Initialize(string selectedName)
        {
            Initialize((Type)null, selectedName);
        }

        /// <summary>
        /// Lists the parameters of the given type (every parameter when it is null) and selects the given name.
        /// </summary>
        public void Initialize(Type parameterType, string selectedName)
        {
            _parameterType = parameterType;
            base.Initialize(GetParameterNames(), selectedName);
            AddNewParameterItem();
        }

        public bool HasSomeParameters()
        {
            return GetParameterNames().Any();
        }

        /// <summary>
        /// False, with the message that the field is not specified, when no parameter is selected; onInvalid runs
        /// before the message.
        /// </summary>
        public bool ValidateRequired(string fieldName, Action onInvalid)
        {
            return DesktopValidationUtil.ValidateRequiredComboBox(this, fieldName, onInvalid);
        }

        private IEnumerable<string> GetParameterNames()
        {
            ParameterCollection parameters = GetParametersProvider()?.GetParameters();
            if (parameters == null)
            {
                return Enumerable.Empty<string>();
            }
            return parameters.Where(p => _parameterType == null || _parameterType.IsInstanceOfType(p)).Select(p => p.Name).ToList();
        }

        private ParameterEditorBase GetParametersProvider()
        {
            ParameterEditorBase provider = ParametersProvider;
            GetDefaultParametersProvider(ref provider);
            return provider;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            bool handled = false;
            OnNewParameterItemSelected(ref handled);
            if (!handled)
            {
                base.OnSelectionChanged(e);
            }
        }

        /// <summary>
        /// The parameters of the open model when no provider is given.
        /// </summary>
        partial void GetDefaultParametersProvider(ref ParameterEditorBase provider);

        partial void AddNewParameterItem();

        partial void OnNewParameterItemSelected(ref bool handled);
    }
}

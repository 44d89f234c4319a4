/*
 * Builds and edits the list of call parameters, each a name paired with a typed value that is
 * either a column or text. InitializeCallParameters rebuilds the list from the non-calculated
 * entries of _parameters. For each entry it first reuses a value from _prevCallParameters with the
 * same name. Otherwise, when columns are allowed, it looks for a dataset field with the same name.
 * The add, remove, reorder and caption overrides work on the same collection through
 * CallParameters.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Morph.Actions
{
    internal class CallParametersControl : CallParametersControlBase
    {
        public CallParametersControl()
            : base()
        {
        }

        /// <summary>
        /// New rows use the same value type as InitializeCallParameters: Column when AllowColumns
        /// is set, otherwise Text.
        /// </summary>
        protected override CallParameterBase AddItem()
        {
            var item = new CallParameter(AllowColumns ? TypifiedTextType.Column : TypifiedTextType.Text);
            CallParameters.Add(item);
            return item;
        }

        protected override void RemoveItem(CallParameterBase item)
        {
            // The explicit cast throws InvalidCastException if the base passes any other
            // CallParameterBase subtype.
            CallParameters.Remove((CallParameter)item);
        }

        protected override bool Reorder()
        {
            // The result is whatever the dialog reports; the owner window is the one hosting this
            // control.
            bool changed = ListReorderDialog<CallParameter>.Reorder(
                CallParameters,
                nameof(Localized.ReorderCallParametersCaption),
                null,
                Localizer.Localize<CallParametersControlBase>("Reorder_CallParameters"),
                null,
                null,
                Window.GetWindow(this));

            return changed;
        }

        protected override void SetAssignText()
        {
            // The columns caption is shown if either flag is set; only when both are false does
            // the values caption appear.
            tbAssign.Text = AllowColumns ||
                            AllowFirstValue 
                ? Localizer.Localize(Localized.AssignColumnsCaption)
                : Localizer.Localize(Localized.AssignValuesCaption);
        }

        protected override string ValidationParameterMessage
        {
            get
            {
                return Localized.CheckParameterCountMessage;
            }
        }

        public void InitializeCallParameters()
        {
            var callParameters = new CallParameterCollection(AllowColumns);

            // When _parameters is null, an empty collection is still assigned, and the layout and
            // control availability are still refreshed.
            if (_parameters is not null)
            {
                HashSet<string>? allColumnNames = null;

                // Field names are gathered only for a calculated dataset in column mode; otherwise
                // the set stays null and no field name matching happens.
                if (AllowColumns && MetaDataset.IsCalculated(MetaDataset))
                {
                    allColumnNames = [];
                    foreach (var column in MetaDataset!.Dataset!.FieldNames)
                        allColumnNames.Add(column);
                }

                using var calledContractParameters = _parameters
                    .ExceptCalculated()
                    .GetEnumerator();

                while (calledContractParameters.MoveNext())
                {
                    var calledContractParameter = calledContractParameters.Current;

                    TypifiedText value = new(AllowColumns ? TypifiedTextType.Column : TypifiedTextType.Text);
                    // A previous value with the same name wins and keeps its own type;
                    // FirstOrDefault takes the first match if names repeat.
                    var prevParamValue = _prevCallParameters.FirstOrDefault(b => b.Item1.Name == calledContractParameter.Name);
                    if (prevParamValue is not null)
                        value = prevParamValue.Item2;
                    else
                    {
                        if (AllowColumns)
                        {
                            var columnName = string.Empty;
                            // For example, a parameter "Region" maps to column "Region" only if
                            // the dataset has that field; otherwise the value is an empty string.
                            if (allColumnNames is not null &&
                                allColumnNames.Contains(calledContractParameter.Name))
                                columnName = calledContractParameter.Name;

                            value.Value = columnName;
                        }
                    }

                    callParameters.Add(new CallParameter(calledContractParameter.Name, value));
                }
            }

            CallParameters = callParameters;

            Container?.Resize();
            SetAvailabilityOfControls();
        }

        public CallParameterCollection CallParameters
        {
            get
            {
                // The as-cast yields null if Items holds some other collection type.
                return Items as CallParameterCollection;
            }
            set
            {
                Items = value;
            }
        }
    }
}

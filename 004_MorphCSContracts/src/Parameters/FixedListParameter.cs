/*
 * Implements a parameter whose value must be one entry of a fixed list, held in Values with at
 * most MaxValues entries. Read and Save persist the list and NumericValuesTreatmentOption next to
 * the base data, and Read rejects a stored Value that the list does not contain. Evaluate and
 * AssignText resolve text by item value and then by label, through GetCell. AssignCell and
 * Deconstruct accept a cell only when it matches an item value, with no label lookup. The
 * treatment option decides whether matching and the produced cells use plain text or Cell.New's
 * own typing.
 */
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.FSContracts;
using Microsoft.FSharp.Core;

namespace Morph.CSContracts.Parameters {
    public class FixedListParameter : ConstantParameter  {
        public const int MaxValues = 200;

        public FixedListParameter(): base() {}
        public FixedListParameter(string name) : base(name) {}
        public FixedListParameter(string name, string value) : base(name, value) {}

        private ParameterValueList values = new();
        public ParameterValueList Values {get {return values; } set { values = value; }}

        private NumericValuesTreatmentOption numericValuesTreatmentOption;
        public NumericValuesTreatmentOption NumericValuesTreatmentOption {get {return numericValuesTreatmentOption; } set { numericValuesTreatmentOption = value; }}    

        public override string Description => "Parameter with a value from a fixed list";
        public override void Read(XElement data) {
            base.Read(data);
            Values.Read(data.Element("Values"));
            // The count limit is checked right after the list is read and before Value is checked,
            // so an oversized list fails with this message even when Value is valid.
            if (Values.Count > MaxValues) throw new Exception($"Fixed list parameters can contain a maximum of {MaxValues} values. The Fixed List parameter '{ContractsUtil.ParameterName(Name)}' does not comply with this requirement.");
            if (!Values.Contains(Value)) throw new Exception($"The value {StringUtil.InDoubleQuotes(Value)} does not exist in the fixed list of the parameter {ContractsUtil.ParameterName(Name)}");
            // Read last and defaulting to AlwaysAsNumbers when absent, so neither check above
            // depends on the option.
            NumericValuesTreatmentOption = XmlUtil.GetXAttributeEnumValue(data, "NumericValuesTreatmentOption", NumericValuesTreatmentOption.AlwaysAsNumbers);
        }
        public override XElement Save(string name) {
            XElement result = base.Save(name);
            result.Add(
                Values.Save("Values"),
                XmlUtil.CreateAttribute("NumericValuesTreatmentOption", NumericValuesTreatmentOption));
            return result;
        }
        /// <summary>
        /// Base fields must match first, then the type. Values are compared item by item in order,
        /// so the same items in a different order count as unequal.
        /// </summary>
        public override bool Equals(ParameterBase other, bool compareResults) {
            if (!base.Equals(other, compareResults)) return false;
            if (other is FixedListParameter otherFixedListParameter) 
                return 
                    Values.SequenceEqual(otherFixedListParameter.Values, new ParameterValueListItemComparer()) &&
                    NumericValuesTreatmentOption == otherFixedListParameter.NumericValuesTreatmentOption;
            return false;
         }
        public override ParameterBase Clone() {
            FixedListParameter parameterCopy = base.Clone<FixedListParameter>();
            // Values.Clone gives the copy its own list, so editing the copy's values does not
            // change this instance through a shared reference.
            parameterCopy.Values = Values.Clone();
            parameterCopy.NumericValuesTreatmentOption = NumericValuesTreatmentOption;
            return parameterCopy;
        }
        public string GetValue(string valueOrLabel) {
            return Values.GetValue(valueOrLabel);
        }
        public string GetValueOrLabel(string value) {
            return Values.GetValueOrLabel(value);
        }
        public bool TreatmentNumericValuesAlwaysAsText => NumericValuesTreatmentOption == NumericValuesTreatmentOption.AlwaysAsText;
        /// <summary>
        /// Text mode looks the text up as a plain string; otherwise Cell.New(text) is matched
        /// against the item values. A miss in either mode falls back to a label lookup. The
        /// returned cell is built from the found item's Value, not from the input, so text that
        /// matches a label yields that item's value. In text mode it is always a text cell.
        /// </summary>
        private FSharpResult<Cell, Error> GetCell(string text) {
            ParameterValueListItem? foundItem = TreatmentNumericValuesAlwaysAsText ? Values.GetItemByStringValue(text) : Values.GetItemByCellValue(Cell.New(text));
            foundItem = foundItem == null? Values.GetItemByLabel(text): foundItem;
            if (foundItem == null) return FSharpResult<Cell, Error>.NewError(new Error(ErrorText(text)));
            return FSharpResult<Cell, Error>.NewOk(TreatmentNumericValuesAlwaysAsText? Cell.NewText(foundItem.Value): Cell.New(foundItem.Value));
        }
        public override FSharpResult<Cell, Error> Evaluate() {
            return GetCell(Value);
        }
        /// <summary>
        /// The resolved cell is stored through base.AssignCell, not the raw text, so a label is
        /// stored as its item value. On failure nothing is assigned.
        /// </summary>
        public override FSharpOption<Error> AssignText(string text) {
            FSharpResult<Cell, Error> cellResult = GetCell(text);
            if (cellResult.IsError) return FSharpOption<Error>.Some(cellResult.ErrorValue);
            base.AssignCell(cellResult.ResultValue);
            return FSharpOption<Error>.None;
        }
        public override FSharpOption<Error> AssignCell(Cell value) {
            // && binds tighter than ||, so the test reads: text mode with a Text cell whose string
            // matches an item, or numeric mode with a cell matching an item value. Labels are not
            // accepted here.
            if (TreatmentNumericValuesAlwaysAsText && value is Cell.Text t && Values.GetItemByStringValue(t.Item) != null || !TreatmentNumericValuesAlwaysAsText && Values.GetItemByCellValue(value) != null) {
                base.AssignCell(value);
                return FSharpOption<Error>.None;
            }
            return FSharpOption<Error>.Some(new Error(ErrorText(value.Content)));
        }
        /// <summary>
        /// Unlike AssignCell, failures throw instead of returning an error. In text mode only a
        /// Text cell that matches an item is accepted, and Value takes the cell's string. In the
        /// other mode Value takes the matched item's Value.
        /// </summary>
        public override void Deconstruct(Cell value) {
            if (TreatmentNumericValuesAlwaysAsText && value is Cell.Text t) {
                if (Values.GetItemByStringValue(t.Item) != null) {
                    Value = t.Item;
                } else throw new Exception(ErrorText(value.Content));
            } else if (TreatmentNumericValuesAlwaysAsText) throw new Exception(ErrorText(value.Content));
            if (!TreatmentNumericValuesAlwaysAsText) {
                ParameterValueListItem? found = Values.GetItemByCellValue(value);
                if (found != null) Value = found.Value;
                else throw new Exception(ErrorText(value.Content));
            }
        }
        /// <summary>
        /// Only the first 20 characters of the rejected text, as cut by StringUtil.Left, appear in
        /// the message.
        /// </summary>
        private string ErrorText(string text) => $"Value {Name} needs to be set to one of the allowed values (not to {Util.StringUtil.InDoubleQuotes(Util.StringUtil.Left(text, 20))}).";
    }
}

/*
 * Implements a parameter whose Value is a separator-joined string of entries chosen from the fixed
 * Values list. Read checks the list size and that every stored entry exists. Evaluate, AssignText
 * and AssignCell parse their input into list items, then GetCell applies the required and
 * duplicate checks, converts the items to cells per NumericValuesTreatmentOption and combines them
 * into one cell. Each successful call also records the individual cells in SelectedCells.
 * Deconstruct writes Value back from a cell, and the static helpers convert between stored values
 * and labels.
 */
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions;
using System.Xml.Linq;
using System.Collections.Generic;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using System;

namespace Morph.CSContracts.Parameters {
    public class MultipleChoiceParameter : ConstantParameter  {
        public const int MaxValues = 1000;

        public MultipleChoiceParameter(): base() {}
        public MultipleChoiceParameter(string name) : base(name) {}
        public MultipleChoiceParameter(string name, string value) : base(name, value) {}

        /// <summary>
        /// When true, VerifyNoDuplicates rejects an empty selection.
        /// </summary>
        private bool isRequired;
        public bool IsRequired {get => isRequired; set => isRequired = value;}

        private ParameterValueList values = new();
        public ParameterValueList Values {get {return values; } set { values = value; }}

        /// <summary>
        /// Its ToString text is the delimiter for both splitting and joining the selection.
        /// </summary>
        private TextSeparator separator = new TextSeparator();
        public TextSeparator Separator {get => separator; set {separator = value; }}

        private NumericValuesTreatmentOption numericValuesTreatmentOption;
        public NumericValuesTreatmentOption NumericValuesTreatmentOption {get {return numericValuesTreatmentOption; } set { numericValuesTreatmentOption = value; }}    

        /// <summary>
        /// Replaced by Evaluate, AssignText and AssignCell only when they succeed. A failing call
        /// keeps the previous selection, and Deconstruct never changes it.
        /// </summary>
        Cell[] selectedCells = Array.Empty<Cell>();
        public Cell[] SelectedCells => selectedCells;
        private void SetSelectedCells(Cell[] value) => selectedCells = value;

        public override string Description => "Parameter for selecting one or several values from a fixed list";

        public override void Read(XElement data) {
            base.Read(data);
            Values.Read(data.Element("Values"));
            // The separator is read before the check below, because splitting the stored Value
            // needs it.
            Separator.Read(data.Element("Separator"));
            if (Values.Count > MaxValues) throw new Exception($"Multiple choice parameters can contain a maximum of {MaxValues} values. The Multiple Choice parameter '{ContractsUtil.ParameterName(Name)}' does not comply with this requirement.");
            // Splitting drops empty entries, so a Value such as "a;;b" with separator ";" passes
            // when "a" and "b" exist. Duplicates and IsRequired are not checked here.
            if (GetSelectedValuesFromValue(Value, Separator).Any(v => !Values.Contains(v))) throw new Exception("The Multiple Choice parameter " + ContractsUtil.ParameterName(Name) + " contains values that are not available in the Values list.");
            IsRequired = XmlUtil.GetXAttributeBoolValue(data, "IsRequired", false);
            NumericValuesTreatmentOption = XmlUtil.GetXAttributeEnumValue(data, "NumericValuesTreatmentOption", NumericValuesTreatmentOption.AlwaysAsNumbers);
        }
        public override XElement Save(string name) {
            XElement result = base.Save(name);
            result.Add(
                Values.Save("Values"),
                XmlUtil.CreateAttribute("IsRequired", IsRequired),
                Separator.Save("Separator"),
                XmlUtil.CreateAttribute("NumericValuesTreatmentOption", NumericValuesTreatmentOption));
            return result;
        }
        /// <summary>
        /// SelectedCells is not compared, so two parameters with the same settings and Value are
        /// equal even if they evaluated differently.
        /// </summary>
        public override bool Equals(ParameterBase other, bool compareResults) {
            if (!base.Equals(other, compareResults)) return false;
            if (other is MultipleChoiceParameter otherMultipleChoiceParameter) 
                return 
                    Values.SequenceEqual(otherMultipleChoiceParameter.Values, new ParameterValueListItemComparer()) &&
                    IsRequired == otherMultipleChoiceParameter.IsRequired &&
                    Separator.Equals(otherMultipleChoiceParameter.Separator) &&
                    NumericValuesTreatmentOption == otherMultipleChoiceParameter.NumericValuesTreatmentOption;
            return false;
         }
        public override ParameterBase Clone() {
            MultipleChoiceParameter parameterCopy = base.Clone<MultipleChoiceParameter>();
            parameterCopy.Values = Values.Clone();
            parameterCopy.IsRequired = IsRequired;
            parameterCopy.Separator = Separator.Clone();
            parameterCopy.NumericValuesTreatmentOption = NumericValuesTreatmentOption;
            return parameterCopy;
        }
        /// <summary>
        /// Any exception from the conversion yields an empty list instead of propagating.
        /// </summary>
        public List<string> SafeGetSelectedValuesOrLabelsFromValue() {
            try {
                return GetSelectedValuesOrLabelsFromValue();
            } catch {
                return new List<string>();
            }
        }
        public List<string> GetSelectedValuesOrLabelsFromValue() {
            return GetSelectedValuesOrLabelsFromValue(Value, Separator, Values);
        }
        /// <summary>
        /// RemoveEmptyEntries drops empty pieces, so "a;;b" with separator ";" gives ["a","b"].
        /// </summary>
        public static List<string> GetSelectedValuesFromValue(string value, TextSeparator separator) {
            return value.Split(new[]{separator.ToString()}, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
        /// <summary>
        /// Each stored entry is replaced by what GetValueOrLabel returns for it. When that is null
        /// or empty, the raw entry is kept. A null or empty value yields an empty list.
        /// </summary>
        public static List<string> GetSelectedValuesOrLabelsFromValue(string value, TextSeparator separator, ParameterValueList allValues) {
            List<string> valuesOrLabels = new List<string>();
            if (!string.IsNullOrEmpty(value)) {
                string[] selectedValues = value.Split(new[]{separator.ToString()}, StringSplitOptions.RemoveEmptyEntries);
                for (int i=0; i<=selectedValues.Length-1; i++) {
                    string selectedValueLabel = allValues.GetValueOrLabel(selectedValues[i]);
                    if (!string.IsNullOrEmpty(selectedValueLabel)) valuesOrLabels.Add(selectedValueLabel);
                    else valuesOrLabels.Add(selectedValues[i]);
                }
            }
            return valuesOrLabels;
        }
        /// <summary>
        /// This reverses the method above: each entry is mapped through GetValue, falls back to
        /// itself when the result is empty, and the results are joined with the separator. A null
        /// or empty list gives an empty string.
        /// </summary>
        public static string GetValueFromSelectedValuesOrLabels(List<string> selectedValues, TextSeparator separator, ParameterValueList allValues) {
            if (selectedValues.IsListNullOrEmpty()) return string.Empty;
            string[] valuesOfSelectedText = new string[selectedValues.Count];
            for (int i=0; i<=selectedValues.Count-1; i++) {
                valuesOfSelectedText[i] = allValues.GetValue(selectedValues[i]);
                if (string.IsNullOrEmpty(valuesOfSelectedText[i])) valuesOfSelectedText[i] = selectedValues[i];
            }
            return string.Join(separator.ToString(), valuesOfSelectedText);
        }
        public static string GetValueFromSelectedItems(List<ParameterValueListItem> selectedItems, TextSeparator separator) {
            if (selectedItems.IsListNullOrEmpty()) return string.Empty;
            return string.Join(separator.ToString(), selectedItems.Select(v => v.Value));
        }    
        /// <summary>
        /// Items are matched by exact string equality on Value. An entry with no match adds null to
        /// the list, so the result keeps one slot per entry.
        /// </summary>
        public static List<ParameterValueListItem> GetSelectedItemsFromValue(string value, TextSeparator separator, ParameterValueList allValues) {
            List<ParameterValueListItem> selectedItems = new List<ParameterValueListItem>();
            if (!string.IsNullOrEmpty(value)) {
                foreach (string selectedValue in GetSelectedValuesFromValue(value, separator)) {
                    selectedItems.Add(allValues.FirstOrDefault(v => v.Value == selectedValue));
                }
            }
            return selectedItems;
        }    

        /// <summary>
        /// StringSplitOptions.None keeps empty pieces, unlike GetSelectedValuesFromValue. "a;;b"
        /// gives ["a","","b"], and the empty piece must then match an item or the lookup fails.
        /// </summary>
        private string[] SplitText(string text) => text.Split(new[] { Separator.ToString() }, StringSplitOptions.None);
        /// <summary>
        /// Also enforces IsRequired: an empty selection is rejected when required. Duplicates are
        /// detected by the default equality of ParameterValueListItem, and their message quotes the
        /// whole input text.
        /// </summary>
        private FSharpOption<Errors.Error> VerifyNoDuplicates(ParameterValueListItem[] cells, string afterText) {
            if (cells.Length == 0 && IsRequired) return FSharpOption<Error>.Some(new Error(ErrorTextRequired()));
            if (cells.Distinct().Count() != cells.Length) return FSharpOption<Error>.Some(new Error(ErrorText(afterText)));
            return FSharpOption<Error>.None;
        }
        /// <summary>
        /// With one selection the cell is returned as is, so a numeric cell stays numeric. Only two
        /// or more selections are joined into a text cell from each cell's Content.
        /// </summary>
        private Cell BuildTextCell(Cell[] selectedCells) {
            return selectedCells.Length switch
            {
                0 => Cell.Nothing,
                1 => selectedCells[0],
                _ => Cell.NewText(string.Join(Separator.ToString(), selectedCells.Select(c => c.Content))),
            };
        }
        /// <summary>
        /// Cells are built from each item's Value, so a selection made by label still produces the
        /// item's value.
        /// </summary>
        private Cell[] SaveSelectedCells(ParameterValueListItem[] selectedValues) {
            return NumericValuesTreatmentOption == NumericValuesTreatmentOption.AlwaysAsText ?
                selectedValues.Select(v => Cell.NewText(v.Value)).ToArray() :
                selectedValues.Select(v => Cell.New(v.Value)).ToArray();
        }
        /// <summary>
        /// Parses free text: null or empty means no selection. Otherwise each piece is matched by
        /// string value in text mode, or by Cell.New(piece) in the other mode, then by label. The
        /// first unmatched piece returns an error quoting the whole text.
        /// </summary>
        private FSharpResult<ParameterValueListItem[], Error> GetItemFromTextParameter(string text) {
            string[] textValues = string.IsNullOrEmpty(text) ? Array.Empty<string>() : SplitText(text);
            var foundItems = new List<ParameterValueListItem>(textValues.Length);
            Func<string, ParameterValueListItem?> getItemFunc = 
                NumericValuesTreatmentOption == NumericValuesTreatmentOption.AlwaysAsText ? 
                s => Values.GetItemByStringValue(s) ?? Values.GetItemByLabel(s) :
                s => Values.GetItemByCellValue(Cell.New(s)) ?? Values.GetItemByLabel(s);
            foreach (var text1 in textValues) { 
                var foundItem = getItemFunc(text1);
                if (foundItem != null) foundItems.Add(foundItem);
                else return FSharpResult<ParameterValueListItem[], Error>.NewError(new Error(ErrorText(text)));
            }
            return FSharpResult<ParameterValueListItem[], Error>.NewOk([.. foundItems]);
        }
        /// <summary>
        /// Unlike text parsing, no label lookup is done here. Cell.Nothing means an empty
        /// selection. In text mode only a Text cell is accepted, split and matched by string value.
        /// </summary>
        private FSharpResult<ParameterValueListItem[], Error> GetItemFromCell(Cell cell) {
            if (cell.IsNothing) return FSharpResult<ParameterValueListItem[], Error>.NewOk(Array.Empty<ParameterValueListItem>());
            if (NumericValuesTreatmentOption == NumericValuesTreatmentOption.AlwaysAsText && cell is Cell.Text t) {
                string[] stringValues = SplitText(t.Item);
                var foundItems = new List<ParameterValueListItem>(stringValues.Length); 
                foreach (string stringValue in stringValues) {
                    var foundItem = Values.GetItemByStringValue(stringValue);
                    if (foundItem != null) foundItems.Add(foundItem); 
                    else return FSharpResult<ParameterValueListItem[], Error>.NewError(new Error(ErrorText(t.Item)));
                }
                return FSharpResult<ParameterValueListItem[], Error>.NewOk([.. foundItems]);
            }
            if (NumericValuesTreatmentOption == NumericValuesTreatmentOption.AlwaysAsText) return FSharpResult<ParameterValueListItem[], Error>.NewError(new Error(ErrorText(cell.Content)));
            // In numeric mode a Text cell is split only when it contains the separator. With ";"
            // as the separator, "1;2" becomes Cell.New("1") and Cell.New("2"); any other cell is
            // matched whole.
            Cell[] cellValues = (cell is Cell.Text t1) && (t1.Item.Contains(Separator.ToString())) ? SplitText(t1.Item).Select(Cell.New).ToArray() : new[] { cell };
            var resultItems = new List<ParameterValueListItem>(cellValues.Length);
            foreach (var cellValue in cellValues) {
                var resultItem = Values.GetItemByCellValue(cellValue);
                if (resultItem == null) {
                    return FSharpResult<ParameterValueListItem[], Error>.NewError(new Error(ErrorText(cell.Content)));
                }
                resultItems.Add(resultItem);
            }
            return FSharpResult<ParameterValueListItem[], Error>.NewOk([.. resultItems]);
        }
        /// <summary>
        /// Both the parsing error and the required/duplicate error pass through unchanged. An F#
        /// None option is null in .NET, which is why the check compares with null.
        /// </summary>
        private FSharpResult<(Cell, Cell[]), Error> GetCell(FSharpResult<ParameterValueListItem[], Error> parameterValuesResult, string text) {
            if (parameterValuesResult.IsError) return FSharpResult<(Cell, Cell[]), Error>.NewError(parameterValuesResult.ErrorValue);
            FSharpOption<Error> noDuplicatesResult = VerifyNoDuplicates(parameterValuesResult.ResultValue, text);
            if (noDuplicatesResult != null) return FSharpResult<(Cell, Cell[]), Error>.NewError(noDuplicatesResult.Value);
            Cell[] cells = SaveSelectedCells(parameterValuesResult.ResultValue);
            return FSharpResult<(Cell, Cell[]), Error>.NewOk((BuildTextCell(cells), cells));
        }
        /// <summary>
        /// Evaluate leaves Value unchanged but replaces SelectedCells on success.
        /// </summary>
        public override FSharpResult<Cell, Error> Evaluate() {
            FSharpResult<(Cell, Cell[]), Error> cellResult = GetCell(GetItemFromTextParameter(Value), Value);
            if (cellResult.IsError) return FSharpResult<Cell, Error>.NewError(cellResult.ErrorValue);
            (Cell cell, Cell[] selectedCells) = cellResult.ResultValue;
            SetSelectedCells(selectedCells);
            return FSharpResult<Cell, Error>.NewOk(cell);
        }
        public override FSharpOption<Error> AssignText(string text) {
            FSharpResult<(Cell, Cell[]), Error> cellResult = GetCell(GetItemFromTextParameter(text), text);
            if (cellResult.IsError) return FSharpOption<Error>.Some(cellResult.ErrorValue);
            (Cell parameterCell, Cell[] selectedCells) = cellResult.ResultValue;
            SetSelectedCells(selectedCells);
            // The combined cell from BuildTextCell is stored, not the input text, so labels are
            // stored as item values.
            base.AssignCell(parameterCell);
            return FSharpOption<Error>.None;
        }
        public override FSharpOption<Error> AssignCell(Cell value) {
            // The cell's Content serves as the text quoted in the duplicate message.
            FSharpResult<(Cell, Cell[]), Error> cellResult = GetCell(GetItemFromCell(value), value.Content);
            if (cellResult.IsError) return FSharpOption<Error>.Some(cellResult.ErrorValue);
            (Cell parameterCell, Cell[] selectedCells) = cellResult.ResultValue;
            SetSelectedCells(selectedCells);
            base.AssignCell(parameterCell);
            return FSharpOption<Error>.None;
        }        
        /// <summary>
        /// Failures throw with the error's message instead of returning it. On success Value
        /// becomes the matched items' values joined by Separator. An empty cell gives an empty
        /// Value unless IsRequired rejects it.
        /// </summary>
        public override void Deconstruct(Cell value) {
            FSharpResult<ParameterValueListItem[], Error> getItemResult = GetItemFromCell(value);
            if (getItemResult.IsError) throw new Exception(getItemResult.ErrorValue.Message);
            FSharpOption<Error> noDuplicatesResult = VerifyNoDuplicates(getItemResult.ResultValue, value.Content);
            if (noDuplicatesResult != null) throw new Exception(noDuplicatesResult.Value.Message);
            Value = GetValueFromSelectedItems(getItemResult.ResultValue.ToList(), Separator);
        }
        /// <summary>
        /// Only the first 20 characters of the rejected text, as cut by StringUtil.Left, appear in
        /// the message.
        /// </summary>
        private string ErrorText(string text) => $"Cell {Name} needs to be set to one or several of the allowed values (not to {Util.StringUtil.InDoubleQuotes(Util.StringUtil.Left(text, 20))}).";
        private string ErrorTextRequired() => $"The required cell {Name} needs to be set to one or several of the allowed values.";

    }
}

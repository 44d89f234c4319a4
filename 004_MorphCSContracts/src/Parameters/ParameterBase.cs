using System;
using System.Xml.Linq;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Error = Morph.CSContracts.Errors.Error;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// A named project or module parameter. Value holds the text the user entered (for a calculated parameter, its
    /// expression). The engine evaluates the parameter and stores the outcome in Result (or Error); ResultOverride,
    /// when set, wins over the evaluation. A parameter is saved as one element named after its class, with the
    /// attributes Name, Value, Label, Note and ResultType (the kind of the last result), and a ValidationRules child
    /// when the parameter has validation rules.
    /// </summary>
    public abstract class ParameterBase : IXmlPersistable
    {
        private string name = string.Empty;
        private string value = string.Empty;
        private string label = string.Empty;
        private string note = string.Empty;
        private RuleCollection validationRules = new RuleCollection();

        protected ParameterBase()
        {
        }

        protected ParameterBase(string name)
        {
            Name = name;
        }

        protected ParameterBase(string name, string value)
        {
            Name = name;
            Value = value;
        }

        #region Properties

        public string Name
        {
            get { return name; }
            set { name = value ?? string.Empty; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value ?? string.Empty; }
        }

        /// <summary>
        /// Text shown beside the parameter's value in forms; empty means the name is shown.
        /// </summary>
        public string Label
        {
            get { return label; }
            set { label = value ?? string.Empty; }
        }

        public string Note
        {
            get { return note; }
            set { note = value ?? string.Empty; }
        }

        /// <summary>
        /// The rules the evaluated value is checked against: each rule's If is a condition on this parameter and its
        /// Then gives the message shown when the condition holds.
        /// </summary>
        public RuleCollection ValidationRules
        {
            get { return validationRules; }
            set { validationRules = value ?? new RuleCollection(); }
        }

        /// <summary>
        /// The label when one is set, else the name.
        /// </summary>
        public string Header => string.IsNullOrEmpty(Label) ? Name : Label;

        /// <summary>
        /// The name the desktop editors show for the parameter: its Header.
        /// </summary>
        public string DisplayName => Header;

        /// <summary>
        /// True when the parameter has a note to show beside its editor.
        /// </summary>
        public bool HasNote => !string.IsNullOrEmpty(Note);

        /// <summary>
        /// The parameter as "Name = value" (the value as shown), as a call error lists the overridden parameters.
        /// </summary>
        public string NameAndValue => Name + " = " + DisplayValue;

        public abstract bool IsCalculated { get; }

        public virtual string Description => string.Empty;

        /// <summary>
        /// The name a newly added parameter of this kind starts with.
        /// </summary>
        public virtual string NewParameterName => "Parameter";

        public virtual string DefaultValue => string.Empty;

        /// <summary>
        /// The text shown for the parameter's value: the stored value for a plain parameter.
        /// </summary>
        public virtual string DisplayValue => GetContentNotCalculated();

        #endregion

        #region Evaluation state

        /// <summary>
        /// The result of the last evaluation; None (null) when not evaluated or when it failed.
        /// </summary>
        public FSharpOption<Cell> Result { get; set; }

        /// <summary>
        /// A result assigned from outside (a run's parameter assignment); when set, evaluation takes it as the result.
        /// </summary>
        public FSharpOption<Cell> ResultOverride { get; set; }

        /// <summary>
        /// The error of the last evaluation; None (null) when it succeeded.
        /// </summary>
        public FSharpOption<Error> Error { get; set; }

        public bool IsEvaluated => Result != null;

        private Cell EvaluatedCell => Result != null ? Result.Value : null;

        public bool IsEvaluatedText => EvaluatedCell is Cell.Text;

        public bool IsEvaluatedNumber => EvaluatedCell is Cell.Number;

        public bool IsEvaluatedBoolean => EvaluatedCell is Cell.Boolean;

        public bool IsEvaluatedNothing => EvaluatedCell != null && EvaluatedCell.IsNothing;

        public bool IsEvaluatedError => EvaluatedCell != null && EvaluatedCell.IsError;

        /// <summary>
        /// A number result that is a valid OLE Automation date (dates are numbers of days).
        /// </summary>
        public bool IsEvaluatedDate => EvaluatedCell is Cell.Number n && ContractsUtil.IsOADate(n.Item);

        public string EvaluatedTextValue => EvaluatedCell is Cell.Text t ? t.Item : null;

        public decimal? EvaluatedDecimalNumberValue => EvaluatedCell is Cell.Number n ? n.Item : null;

        /// <summary>
        /// The whole-number result; null for a result that is not a whole number within the int range.
        /// </summary>
        public int? EvaluatedIntNumberValue
        {
            get
            {
                decimal? number = EvaluatedDecimalNumberValue;
                if (number.HasValue && decimal.Truncate(number.Value) == number.Value && number.Value >= int.MinValue && number.Value <= int.MaxValue)
                {
                    return (int)number.Value;
                }
                return null;
            }
        }

        public bool? EvaluatedBooleanValue => EvaluatedCell is Cell.Boolean b ? b.Item : null;

        /// <summary>
        /// The number result read as a date; throws when the result is not a number or not a valid date.
        /// </summary>
        public DateTime EvaluatedDateValue
        {
            get
            {
                if (EvaluatedCell is Cell.Number n)
                {
                    return DateTime.FromOADate((double)n.Item);
                }
                throw new InvalidOperationException("Parameter " + Name + " is not evaluated as a date.");
            }
        }

        public string EvaluatedErrorValue => EvaluatedCell is Cell.Error e ? e.Content : null;

        /// <summary>
        /// The result as text: the cell's content, or an empty string when not evaluated.
        /// </summary>
        public virtual string EvaluatedValueToString()
        {
            Cell cell = EvaluatedCell;
            return cell == null ? string.Empty : cell.Content;
        }

        /// <summary>
        /// The content shown for a parameter that is not calculated: its stored value.
        /// </summary>
        public virtual string GetContentNotCalculated()
        {
            return Value;
        }

        #endregion

        #region IXmlPersistable

        public virtual void Read(XElement data)
        {
            Name = (string)data.Attribute("Name") ?? string.Empty;
            Value = (string)data.Attribute("Value") ?? string.Empty;
            Label = (string)data.Attribute("Label") ?? string.Empty;
            Note = (string)data.Attribute("Note") ?? string.Empty;
            ValidationRules = new RuleCollection();
            XElement rules = data.Element("ValidationRules");
            if (rules != null)
            {
                ValidationRules.Read(rules);
            }
        }

        public virtual XElement Save(string name)
        {
            Cell cell = EvaluatedCell;
            string resultType = cell == null ? string.Empty : cell.GetType().Name;

            XElement element = new XElement(name,
                new XAttribute("Name", Name),
                new XAttribute("Value", Value),
                new XAttribute("Label", Label),
                new XAttribute("Note", Note),
                new XAttribute("ResultType", resultType));
            if (ValidationRules.Count > 0)
            {
                element.Add(ValidationRules.Save("ValidationRules"));
            }
            return element;
        }

        #endregion

        #region Equality and copies

        /// <summary>
        /// Compares kind, name, value, label, note and validation rules; with compareResults also the evaluated results.
        /// </summary>
        public virtual bool Equals(ParameterBase other, bool compareResults)
        {
            if (other == null || other.GetType() != GetType())
            {
                return false;
            }

            if (Name != other.Name || Value != other.Value || Label != other.Label || Note != other.Note
                || !ValidationRules.SequenceEqual(other.ValidationRules, new RuleComparer()))
            {
                return false;
            }

            if (compareResults)
            {
                return object.Equals(EvaluatedCell, other.EvaluatedCell);
            }

            return true;
        }

        public abstract ParameterBase Clone();

        /// <summary>
        /// A new parameter of type T with the name, value, label, note, validation rules and evaluation state of this one; derived
        /// classes copy their own settings after it.
        /// </summary>
        protected T Clone<T>() where T : ParameterBase, new()
        {
            T p = new T();
            p.Name = Name;
            p.Value = Value;
            p.Label = Label;
            p.Note = Note;
            p.ValidationRules = ValidationRules.Clone();
            p.Result = Result;
            p.ResultOverride = ResultOverride;
            p.Error = Error;
            return p;
        }

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Creation

        /// <summary>
        /// A new parameter of the given class (a class derived from ParameterBase with a parameterless constructor).
        /// </summary>
        public static ParameterBase Create(Type type)
        {
            if (type == null || !typeof(ParameterBase).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("Not a parameter type: " + type, nameof(type));
            }
            return (ParameterBase)Activator.CreateInstance(type);
        }

        /// <summary>
        /// A new parameter of the given class that keeps a name, a note and validation rules (the add parameter
        /// dialog changes the type of the parameter it makes); its label and value start empty.
        /// </summary>
        public static ParameterBase Create(Type type, string name, string note, RuleCollection validationRules)
        {
            ParameterBase parameter = Create(type);
            parameter.Name = name;
            parameter.Note = note;
            parameter.ValidationRules = validationRules;
            return parameter;
        }

        /// <summary>
        /// A new parameter whose class is named by the element name it is saved under.
        /// </summary>
        public static ParameterBase Create(string typeName)
        {
            Type type = typeof(ParameterBase).Assembly.GetType(typeof(ParameterBase).Namespace + "." + typeName);
            if (type == null)
            {
                throw new Exception("Unknown parameter type: " + typeName);
            }
            return Create(type);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Morph.CSContracts.Parameters
{
    /// <summary>
    /// The parameters of a project or module, in the order the user arranged them. Names are matched exactly
    /// (ordinal, case-sensitive). The collection is saved as one element holding one element per parameter, named
    /// after the parameter's class, so that Read can recreate each parameter's kind.
    /// </summary>
    public class ParameterCollection : ObservableCollection<ParameterBase>, IXmlPersistable
    {
        public ParameterCollection()
        {
        }

        public ParameterCollection(IEnumerable<ParameterBase> items)
        {
            if (items != null)
            {
                foreach (ParameterBase item in items)
                {
                    Add(item);
                }
            }
        }

        public IEnumerable<string> Names => this.Select(p => p.Name);

        /// <summary>
        /// The parameter of the given name, or null.
        /// </summary>
        public ParameterBase FindByName(string name)
        {
            if (name == null)
            {
                return null;
            }
            return this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.Ordinal));
        }

        public ParameterBase GetByName(string name) => FindByName(name);

        public ParameterBase FindByKey(string key) => FindByName(key);

        public ParameterBase GetParameter(string name) => FindByName(name);

        public bool KeyExists(string name) => FindByName(name) != null;

        public bool HasCalculated() => this.Any(p => p.IsCalculated);

        // Whether any parameter is not calculated (a constant value the user sets); the parameter values panel reads it.
        public bool HasConstant() => this.Any(p => !p.IsCalculated);

        /// <summary>
        /// A new collection of the same parameter objects, without the calculated ones.
        /// </summary>
        public ParameterCollection ExceptCalculated()
        {
            return new ParameterCollection(this.Where(p => !p.IsCalculated));
        }

        /// <summary>
        /// A new collection of the same parameter objects that take a value (IWriteableParameter), as the launcher
        /// offers the start module parameters a job may set.
        /// </summary>
        public ParameterCollection OnlyWriteable()
        {
            return new ParameterCollection(this.Where(p => p is IWriteableParameter));
        }

        /// <summary>
        /// A copy of every parameter, in the same order.
        /// </summary>
        public ParameterCollection Clone()
        {
            return new ParameterCollection(this.Select(p => p.Clone()));
        }

        /// <summary>
        /// Replaces every parameter reference written as {Name} in the text by the parameter's value: the text
        /// valueToText gives for it, or else its evaluated value as text. A reference to an unknown parameter is
        /// left as written when ignoreMissingParams is set, else it throws. A name cannot span lines, and "{}" is no
        /// reference.
        /// </summary>
        public string InsertInText(string text, bool ignoreMissingParams = true, Func<ParameterBase, string> valueToText = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            StringBuilder result = new StringBuilder(text.Length);
            int index = 0;
            while (index < text.Length)
            {
                int open = text.IndexOf('{', index);
                if (open < 0)
                {
                    break;
                }

                int close = text.IndexOf('}', open + 1);
                if (close < 0)
                {
                    break;
                }

                // A further '{' before the '}' starts the name anew, as a line break cancels it.
                int reopen = text.LastIndexOf('{', close - 1, close - open - 1);
                if (reopen > open)
                {
                    result.Append(text, index, reopen - index);
                    index = reopen;
                    continue;
                }

                string name = text.Substring(open + 1, close - open - 1);
                if (name.Length == 0 || name.IndexOf('\r') >= 0 || name.IndexOf('\n') >= 0)
                {
                    result.Append(text, index, close + 1 - index);
                    index = close + 1;
                    continue;
                }

                result.Append(text, index, open - index);
                ParameterBase parameter = FindByName(name);
                if (parameter == null)
                {
                    if (!ignoreMissingParams)
                    {
                        throw new Exception("Parameter " + name + " is not defined.");
                    }
                    result.Append(text, open, close + 1 - open);
                }
                else
                {
                    result.Append(valueToText != null ? valueToText(parameter) : parameter.EvaluatedValueToString());
                }
                index = close + 1;
            }

            result.Append(text, index, text.Length - index);
            return result.ToString();
        }

        #region IXmlPersistable

        public void Read(XElement data)
        {
            Clear();

            if (data == null)
            {
                return;
            }

            foreach (XElement element in data.Elements())
            {
                ParameterBase parameter = ParameterBase.Create(element.Name.LocalName);
                parameter.Read(element);
                Add(parameter);
            }
        }

        public XElement Save(string name)
        {
            XElement result = new XElement(name);
            foreach (ParameterBase parameter in this)
            {
                result.Add(parameter.Save(parameter.GetType().Name));
            }
            return result;
        }

        #endregion
    }
}

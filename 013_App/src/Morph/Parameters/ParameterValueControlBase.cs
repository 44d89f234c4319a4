/*
 * Common surface for parameter value editors. Subclasses supply the string Value, may override
 * ProjectFilePath, Validate and the name properties, and report edits by calling OnValueChanged,
 * which raises ValueChanged with this control as sender.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Morph.Parameters
{
    /// <summary>
    /// Управляет редактированием значения соответствующего примитива.
    /// </summary>
    internal abstract class ParameterValueControlBase : UserControl
    {
        #region Properties

        /// <summary>
        /// Значение параметра или выходного результата.
        /// </summary>
        public abstract string Value { get; set; }

        /// <summary>
        /// The default setter discards the value, so editors that do not override it are unaffected
        /// by it.
        /// </summary>
        public virtual string ProjectFilePath
        {
            set { }
        }

        /// <summary>
        /// By default the value is always valid and beforeMessageCallback is never called.
        /// </summary>
        public virtual bool Validate(Action beforeMessageCallback = null)
        {
            return true;
        }

        public virtual string CurrentParameterName { get; set; } = string.Empty;

        public virtual IEnumerable<string> ParameterNames { get; set; }

        #endregion // Properties

        #region Events

        public event EventHandler ValueChanged;

        protected virtual void OnValueChanged(EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(this, e);
        }

        #endregion // Events
    }
}

/*
 * A read-only single-line text box that shows a parameter's result override. The bindable
 * Parameter dependency property routes every new value through SetParameter, which copies the
 * override's Content into Text, or clears Text when there is no override.
 */
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;
using Microsoft.FSharp.Core;

namespace Morph.Parameters
{
    internal class ParameterResultViewControl : TextBox
    {
        #region Fields

        /// <summary>
        /// Registered two-way by default, so a binding to Parameter writes back without
        /// Mode=TwoWay. The static change callback casts the sender back to this control.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(
            "Parameter", typeof(ParameterBase), typeof(ParameterResultViewControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(ParameterChangedCallback)));

        private ParameterBase _parameter;

        #endregion // Fields

        #region Constructors

        public ParameterResultViewControl()
        {
            Height = 23;
            // FindResource throws when the key cannot be resolved, so this style must be reachable
            // from the control at construction.
            Style = (Style)FindResource("MorphSingleLineTextBoxStyle");
            IsReadOnly = true;
        }

        #endregion // Constructors

        #region Methods

        private static void ParameterChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ParameterResultViewControl)obj).SetParameter((ParameterBase)args.NewValue);
        }

        #endregion // Methods

        #region Public Methods

        public ParameterBase Parameter
        {
            get { return (ParameterBase)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }

        /// <summary>
        /// A null parameter and a parameter whose ResultOverride is None both give empty Text.
        /// Calling this directly updates only _parameter and Text, not the Parameter property.
        /// </summary>
        public void SetParameter(ParameterBase value)
        {
            _parameter = value;
            if (_parameter != null && _parameter.ResultOverride != FSharpOption<FSContracts.Cell>.None)
            {
                Text = _parameter.ResultOverride.Value.Content;
            }
            else
            {
                Text = string.Empty;
            }
        }

        #endregion // Public Methods
    }
}

/*
 * Provides three WPF controls. An Image plays the frames of a GIF by animating its FrameIndex
 * dependency property, and it runs only while the control is visible. A read-only TextBox shows a
 * parameter's evaluated value and opens an expression editor when its template border is clicked
 * or F4 is pressed. After an edit it re-evaluates the global parameters, refreshes its text and
 * raises ValueChanged. A second read-only TextBox shows a parameter's result override. Both text
 * boxes copy their Parameter dependency property into a private field through a change callback,
 * and that field drives the displayed text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using Morph.CSContracts.DataConnectors.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Charting;
using Morph.CSContracts.DataTable;
using Morph.CSContracts.Internal;
using Morph.CSContracts;
using Morph.Controls;
using Morph.CSContracts.Util;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using System.Windows.Threading;

namespace Views
{
    /// <summary>
    /// Image that cycles through the frames of a GIF by animating FrameIndex, whose change callback
    /// swaps Source to the matching decoded frame.
    /// </summary>
    internal sealed class CirclingProgressIndicator : Image
    {
        private string imagePath = String.Empty;
        /// <summary>
        /// Setting the path decodes the GIF at once and rebuilds the frame animation.
        /// </summary>
        public string ImagePath
        {
            get { return imagePath; }
            set { imagePath = value; LoadImages(); }
        }

        private int frameRate = 10;
        public int FrameRate
        {
            get { return frameRate; }
            // Also reloads, but only once ImagePath has been set.
            set { frameRate = value; if (!String.IsNullOrEmpty(imagePath)) LoadImages(); }
        }

        /// <summary>
        /// Visibility drives the animation, so showing the control starts playback and hiding it
        /// stops playback.
        /// </summary>
        public CirclingProgressIndicator()
            : base()
        {
            this.IsVisibleChanged += OnIsVisibleChanged;
        }

        public static readonly DependencyProperty FrameIndexProperty =
            DependencyProperty.Register("FrameIndex", typeof(int), typeof(CirclingProgressIndicator), new UIPropertyMetadata(0, OnFrameIndexChangedCallback));

        void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var self = (CirclingProgressIndicator)sender;
            if ((bool)e.NewValue)
                self.StartAnimation();
            else
                self.StopAnimation();
        }

        /// <summary>
        /// Both are created by LoadImages and are null until ImagePath has been set.
        /// </summary>
        GifBitmapDecoder gbd;
        Int32Animation framesAnimation;

        /// <summary>
        /// Decodes the GIF from a resource-string prefix joined with ImagePath, then builds a
        /// looping 0..Count-1 animation whose length is Count/FrameRate seconds, split into whole
        /// seconds and milliseconds. Example: 25 frames at FrameRate 10 gives overallSeconds 2 by
        /// integer division, then (25 - 20) * 1000 / 10 = 500 ms, so one loop lasts 2.5 s.
        /// </summary>
        void LoadImages()
        {
            gbd = new GifBitmapDecoder(new Uri(ResourceStrings.Lookup(1419662084) + ImagePath), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);

            var overallSeconds = gbd.Frames.Count / FrameRate;

            framesAnimation = new Int32Animation(0, gbd.Frames.Count - 1, new Duration(new TimeSpan(0, 0, 0, overallSeconds, ((gbd.Frames.Count - overallSeconds * FrameRate) * 1000) / FrameRate)));
            framesAnimation.RepeatBehavior = RepeatBehavior.Forever;

            // Shows the first frame straight away, so the image is not blank before the animation
            // starts.
            this.Source = gbd.Frames[0];
        }

        /// <summary>
        /// Gets or sets the FrameIndex property. This dependency property 
        /// indicates the current frame of the animation.
        /// </summary>
        public int FrameIndex
        {
            get { return (int)GetValue(FrameIndexProperty); }
            set { SetValue(FrameIndexProperty, value); }
        }

        /// <summary>
        /// Handles changes to the FrameIndex property.
        /// </summary>
        private static void OnFrameIndexChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Every change of FrameIndex, whether animated or set directly, replaces Source; this
            // expects the decoder to exist and the index to lie within its frame count.
            var cpi = ((CirclingProgressIndicator)obj);
            cpi.Source = cpi.GetFrame((int)args.NewValue);
        }

        public BitmapFrame GetFrame(int time)
        {
            return gbd.Frames[time];
        }

        /// <summary>
        /// If ImagePath was never set, framesAnimation is null, and this call only clears any
        /// animation on FrameIndex.
        /// </summary>
        public void StartAnimation()
        {
            BeginAnimation(FrameIndexProperty, framesAnimation);
        }

        /// <summary>
        /// Passing null removes the animation, so FrameIndex falls back to its non-animated value.
        /// </summary>
        public void StopAnimation()
        {
            BeginAnimation(FrameIndexProperty, null);
        }
    }

    /// <summary>
    /// Read-only box that displays a parameter's evaluated value and edits its expression through a
    /// dialog.
    /// </summary>
    internal sealed class ParameterTextBox : TextBox
    {
        public ParameterTextBox()
            : base()
        {
            // The template resource must contain a Border named PART_Border for click-to-edit to
            // work; OnApplyTemplate looks for it.
            Template = (ControlTemplate)FindResource("parExpressionTemplate");
            IsReadOnly = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        #region Parameter
        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register("Parameter", typeof(Parameter), typeof(ParameterTextBox),
            new FrameworkPropertyMetadata((Parameter)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnParameterChangedCallback));

        /// <summary>
        /// Collection handed to the expression editor as context; it may stay null if SetParameters
        /// is never called.
        /// </summary>
        ParameterCollection parameters;
        public ParameterCollection GetParameters()
        {
            return parameters;
        }
        public void SetParameters(ParameterCollection value)
        {
            parameters = value;
        }

        public override void OnApplyTemplate()
        {
            var border = (Border)GetTemplateChild("PART_Border");
            if (border != null)
            {
                border.MouseLeftButtonUp += (o, e) =>
                {
                    EditParameter();
                };
            }

            base.OnApplyTemplate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 opens the editor, and the key is still passed on to the base handler afterwards.
            if (e.Key == Key.F4)
            {
                EditParameter();
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Reads the Parameter dependency property rather than the private field. Only a non-null
        /// expression that differs from the current value is stored; any other result leaves the
        /// parameter untouched and raises no event.
        /// </summary>
        void EditParameter()
        {
            if (Parameter == null)
                return;
            // display a Dialog to input an Expression for this Parameter
            var newExpression = SimpleControlCreator.EditExpression(Parameter.Value, null, GetParameters(), ExpressionContext.EditParameters);

            if (newExpression != null && newExpression != Parameter.Value)
            {
                Parameter.Value = newExpression;
                // Re-evaluates the global parameters so that the new expression has an evaluated
                // value before the text is refreshed.
                Morph.Engine.Parameters.Evaluate(Morph.Engine.EvaluationContext.GlobalExpressionContext(AppServices.GetDefault()));
                SetCurrentParameter(Parameter);

                OnValueChanged(EventArgs.Empty);
            }
        }

        static void OnParameterChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ParameterTextBox)obj).SetCurrentParameter((Parameter)args.NewValue);
        }

        public Parameter Parameter
        {
            get { return (Parameter)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }
        #endregion

        /// <summary>
        /// Mirror of the dependency property, updated by the change callback and by EditParameter.
        /// </summary>
        private Parameter parameter;

        public Parameter GetCurrentParameter()
        {
            return parameter;
        }

        public void SetCurrentParameter(Parameter value)
        {
            parameter = value;
            // A null parameter or one that is not evaluated shows a placeholder. Otherwise the
            // evaluated value is formatted with no SQL dialect.
            if (parameter != null && parameter.IsEvaluated)
            {
                Text = parameter.EvaluatedValueToString((SqlDialectBase)null);
            }
            else
            {
                Text = "(unevaluated)";
            }
        }

        public event EventHandler ValueChanged;

        protected void OnValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Read-only box showing a parameter's result override.
    /// </summary>
    internal sealed class ParameterResultTextBox : TextBox
    {
        public ParameterResultTextBox()
            : base()
        {
            Height = 23;
            Style = (Style)FindResource("nextParObservedValue");
            IsReadOnly = true;
        }

        #region Parameter
        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register("Parameter", typeof(Parameter), typeof(ParameterResultTextBox),
            new FrameworkPropertyMetadata((Parameter)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnParameterChangedCallback));

        static void OnParameterChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((ParameterResultTextBox)obj).SetCurrentParameter((Parameter)args.NewValue);
        }

        public Parameter Parameter
        {
            get { return (Parameter)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }
        #endregion

        private Parameter parameter;

        public void SetCurrentParameter(Parameter value)
        {
            parameter = value;
            // Shows the override cell's content when one is present; a null parameter or a missing
            // override gives empty text.
            if (parameter != null && parameter.ResultOverride != FSharpOption<Morph.FSContracts.Cell>.None)
            {
                Text = parameter.ResultOverride.Value.Content;
            }
            else
            {
                Text = String.Empty;
            }
        }
    }
}

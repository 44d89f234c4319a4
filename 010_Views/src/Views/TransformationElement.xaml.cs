using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Transformations;

namespace Views 
{
    /// <summary>
    /// A component in the UI that represents the available transformation types
    /// </summary>
    internal sealed partial class TransformationView
    {
        private DisplayState m_Mode;

        /// <summary>
        /// Constructor
        /// </summary>
        public TransformationView()
        {
            InitializeComponent();
        }

        #region Bindable Properties

        // TRANSFORMATION PROPERTIES
        public static readonly DependencyProperty TransformationProperty =
            DependencyProperty.Register(
                StringTable.fsk(-891152208),
                typeof(TransformationBase),
                typeof(TransformationView),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, v) => ((TransformationView)d).ShowTransformation((TransformationBase)v.NewValue)));

        /// <summary>
        /// Allows for the binding of this control
        /// </summary>
        public TransformationBase Transformation
        {
            get { return (TransformationBase)GetValue(TransformationProperty); }
            set { SetValue(TransformationProperty, value); }
        }
        #endregion

        /// <summary>
        /// Puts this element into either disabled, single-selected,
        /// multi-selected or exceled modes.
        /// </summary>
        /// <param name="mode">The mode value to change to</param>
        public void ApplyState(DisplayState mode)
        {
            // The mode is stored before the visual updates because each branch reads it back
            // through GetState.
            m_Mode = mode;

            if(GetState() == DisplayState.Selected)
            {
                StatusOverlay.Visibility = Visibility.Collapsed;
                // Only the Selected and Exceled looks set the background; Multiple and Disabled
                // keep whatever background was last set.
                RootCanvas.Background = (Brush)FindResource(StringTable.fsk(-891152227));
                // Every branch except Disabled restores full opacity, undoing the 0.3 that
                // Disabled sets.
                Thumbnail.Opacity = 1.0f;

                // The picture is swapped only when the resolver accepts the current
                // transformation; otherwise the image set by ShowTransformation stays.
                if(ActionIconResolver.brc(Transformation))
                {
                    Thumbnail.Source =
                        ActionIconResolver.brd(Transformation);
                }
            }
            else if(GetState() == DisplayState.Multiple)
            {
                StatusOverlay.Visibility = Visibility.Visible;
                Thumbnail.Opacity = 1.0f;
            }
            else if(GetState() == DisplayState.Disabled)
            {
                StatusOverlay.Visibility = Visibility.Collapsed;
                Thumbnail.Opacity = 0.3;
            }
            else if(GetState() == DisplayState.Exceled)
            {
                StatusOverlay.Visibility = Visibility.Collapsed;
                RootCanvas.Background = (Brush)FindResource(StringTable.fsk(-891156616));
                Thumbnail.Opacity = 1.0f;
            }
        }

        /// <summary>
        /// Returns the current mode of this element
        /// </summary>
        public DisplayState GetState()
        {
            return m_Mode;
        }

        /// <summary>
        /// Called whenever the bound Transformation changes; a new transformation always starts in
        /// the disabled look until ApplyState is called again.
        /// </summary>
        public void ShowTransformation(TransformationBase value)
        {
            ApplyState(DisplayState.Disabled);
            Thumbnail.Source = 
                ActionIconResolver.brd(value);
            // Binding null to Transformation leaves the tooltip empty.
            Thumbnail.ToolTip = value != null ? value.DisplayName : null;
        }
    }
}

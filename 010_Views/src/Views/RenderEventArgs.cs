using System;
using System.Windows.Media;

namespace Views {

    /// <summary>
    /// The drawing context a control renders into, handed to the subscribers of its Rendered
    /// event so that they can draw over the control's own rendering.
    /// </summary>
    internal class RenderEventArgs : EventArgs {

        public RenderEventArgs(DrawingContext drawingContext) {
            DrawingContext = drawingContext;
        }

        public DrawingContext DrawingContext { get; }

    }
}

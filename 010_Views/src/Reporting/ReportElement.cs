using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PdfSharp.Drawing;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// The element that shows one report object on a report page. The designer places it on its
    /// surface at the object's position and size, and listens to its drag and selector events to
    /// move and resize the object.
    /// </summary>
    public abstract class ReportElement : UserControl
    {
        private ReportObject reportObject;
        private bool isDragging;

        private MouseButtonEventHandler dragStart;
        private MouseEventHandler drag;
        private MouseButtonEventHandler dragEnd;
        private MouseButtonEventHandler selectorStart;
        private MouseButtonEventHandler selectorEnd;

        public ReportObject GetReportObject()
        {
            return reportObject;
        }

        public void SetReportObject(ReportObject value)
        {
            reportObject = value;
        }

        /// <summary>
        /// The smallest width and height the designer lets a resize leave the element.
        /// </summary>
        public abstract double GetMinSize();

        /// <summary>
        /// Draws the element's report object on a PDF page.
        /// </summary>
        public abstract void PrintPdf(XGraphics graphics);

        /// <summary>
        /// Takes over the project's page setup after the page layout changed.
        /// </summary>
        public abstract void SetPageSetup();

        public abstract bool IsHighlighted();

        public void AddDragStart(MouseButtonEventHandler handler) { dragStart += handler; }
        public void RemoveDragStart(MouseButtonEventHandler handler) { dragStart -= handler; }
        public void AddDrag(MouseEventHandler handler) { drag += handler; }
        public void RemoveDrag(MouseEventHandler handler) { drag -= handler; }
        public void AddDragEnd(MouseButtonEventHandler handler) { dragEnd += handler; }
        public void RemoveDragEnd(MouseButtonEventHandler handler) { dragEnd -= handler; }
        public void AddSelectorStart(MouseButtonEventHandler handler) { selectorStart += handler; }
        public void RemoveSelectorStart(MouseButtonEventHandler handler) { selectorStart -= handler; }
        public void AddSelectorEnd(MouseButtonEventHandler handler) { selectorEnd += handler; }
        public void RemoveSelectorEnd(MouseButtonEventHandler handler) { selectorEnd -= handler; }

        /// <summary>
        /// Raised by a resize handle of the element; the sender the designer expects is the
        /// pair of this element and the edge being dragged.
        /// </summary>
        protected void RaiseSelectorStart(object sender, MouseButtonEventArgs e)
        {
            selectorStart?.Invoke(sender, e);
        }

        protected void RaiseSelectorEnd(object sender, MouseButtonEventArgs e)
        {
            selectorEnd?.Invoke(sender, e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            dragStart?.Invoke(this, e);
            isDragging = CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (isDragging)
            {
                drag?.Invoke(this, e);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (isDragging)
            {
                isDragging = false;
                ReleaseMouseCapture();
                dragEnd?.Invoke(this, e);
            }
        }
    }
}

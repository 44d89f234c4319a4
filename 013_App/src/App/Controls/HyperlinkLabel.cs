/*
 * Puts one Hyperlink holding one Run inside an ellipsis text block and turns the link's own events
 * into three handler lists: clicks, key presses and drags. The LinkText dependency property passes
 * its value to the Run through a change callback. The mouse preview handlers share the nullable
 * dragStart point: a left press records it, a release clears it, and a move far enough from it
 * while the button is still down raises the drag handlers once. Space on the link counts as a
 * click, and other keys go to the key-down handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.Wpf.Common.Utils;
// ReSharper disable once ArrangeNamespaceBody

namespace App.Controls
{
    /// <summary>
    /// A text block holding a single hyperlink that reports clicks, key presses and drags
    /// </summary>
    internal sealed class HyperlinkLabel : EllipsisTextBlock
    {
        #region Private Fields

        private readonly Hyperlink link;
        private readonly Run linkRun;
        /// <summary>
        /// Null when no left press is being tracked, including after a drag has already been raised
        /// for the current press.
        /// </summary>
        private Point? dragStart;
        /// <summary>
        /// These handler chains are built with Delegate.Combine and Delegate.Remove and are null
        /// when empty, so each raise uses a null-conditional invoke.
        /// </summary>
        private MouseEventHandler? dragInitiated;
        private RoutedEventHandler? linkClicked;
        private KeyEventHandler? linkKeyDown;

        #endregion Private Fields

        #region Public Fields

        /// <summary>
        /// Binds two-way by default and has a null default value; OnLinkTextChanged runs only when
        /// the value actually changes.
        /// </summary>
        public static readonly DependencyProperty LinkTextProperty =
            DependencyProperty.Register(ResourceStrings.Get(-1182741851), typeof(string), typeof(HyperlinkLabel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLinkTextChanged));

        #endregion Public Fields

        #region Public Constructors

        public HyperlinkLabel()
        {
            Padding = new Thickness(0);

            link = new Hyperlink();
            link.Click += OnLinkClick;
            link.KeyDown += OnLinkKeyDown;
            link.PreviewMouseDown += OnLinkPreviewMouseDown;
            link.PreviewMouseUp += OnLinkPreviewMouseUp;
            link.PreviewMouseMove += OnLinkPreviewMouseMove;

            // The link's text lives in linkRun, so SetLinkText can swap the text without
            // rebuilding the inlines.
            linkRun = new Run();
            link.Inlines.Add(linkRun);

            Inlines.Add(link);
        }

        #endregion Public Constructors

        #region Public Methods

        public void FocusLink()
        {
            link.Focus();
        }

        public Style GetLinkStyle()
        {
            return link.Style;
        }

        public void SetLinkStyle(Style style)
        {
            link.Style = style;
        }

        private void OnLinkPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only the left button starts tracking; a right or middle press leaves dragStart
                // as it was.
                dragStart = e.GetPosition(link);
            }
        }

        private void OnLinkPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            dragStart = null;
        }

        private void OnLinkPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // User still holding down the mouse button
            if (e.LeftButton == MouseButtonState.Pressed && dragStart.HasValue)
            {
                // And watch to see if they dragged at spot away from original press
                // If so, do a thing!
                if (WpfHelpers.IsDragBeyondThreshold(dragStart.Value, e.GetPosition(this), 20, 20))
                {
                    // dragStart is cleared before raising, so further moves during the same press
                    // raise nothing more; a new left press is needed.
                    dragStart = default;
                    RaiseDragInitiated(e);
                }
            }
        }

        public void AddDragInitiatedHandler(MouseEventHandler handler)
        {
            // Adding the same handler twice makes it run twice, and Delegate.Remove takes out only
            // the last added copy.
            dragInitiated = (MouseEventHandler?)Delegate.Combine(dragInitiated, handler);
        }

        public void RemoveDragInitiatedHandler(MouseEventHandler handler)
        {
            dragInitiated = (MouseEventHandler?)Delegate.Remove(dragInitiated, handler);
        }

        #endregion Public Methods

        #region Protected Methods

        protected void RaiseDragInitiated(MouseEventArgs e)
        {
            dragInitiated?.Invoke(this, e);
        }

        #endregion Protected Methods

        #region Static Methods

        /// <summary>
        /// Runs only for changes made through LinkText; calling SetLinkText directly changes the
        /// Run but leaves LinkText unchanged, so the two can differ.
        /// </summary>
        private static void OnLinkTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HyperlinkLabel)d).SetLinkText((string)e.NewValue);
        }

        #endregion Static Methods

        #region Public Properties

        public string LinkText
        {
            get => (string)GetValue(LinkTextProperty);
            set => SetValue(LinkTextProperty, value);
        }
        #endregion Public Properties

        public void SetLinkText(string text)
        {
            linkRun.Text = text;
        }

        public string GetLinkText()
        {
            return linkRun.Text;
        }

        #region Events

        /// <summary>
        /// The custom accessors keep handlers in linkClicked, so both the mouse click path and the
        /// Space key path in RaiseLinkKeyDown reach them.
        /// </summary>
        public event RoutedEventHandler? LinkClicked
        {
            add => linkClicked = (RoutedEventHandler?)Delegate.Combine(linkClicked, value);
            remove => linkClicked = (RoutedEventHandler?)Delegate.Remove(linkClicked, value);
        }

        #endregion Events

        #region Public Methods

        public void AddLinkKeyDownHandler(KeyEventHandler handler)
        {
            linkKeyDown = (KeyEventHandler?)Delegate.Combine(linkKeyDown, handler);
        }

        public void RemoveLinkKeyDownHandler(KeyEventHandler handler)
        {
            linkKeyDown = (KeyEventHandler?)Delegate.Remove(linkKeyDown, handler);
        }

        #endregion Public Methods

        #region Protected Methods

        protected void RaiseLinkClicked(RoutedEventArgs e)
        {
            linkClicked?.Invoke(this, e);
        }

        protected void RaiseLinkKeyDown(KeyEventArgs e)
        {
            // Space raises the click handlers with the key event args and marks the event handled,
            // so the key-down handlers never see Space. Every other key goes only to linkKeyDown,
            // which decides about Handled.
            if (e.Key == Key.Space)
            {
                RaiseLinkClicked(e);
                e.Handled = true;
            }
            else
            {
                linkKeyDown?.Invoke(this, e);
            }
        }

        #endregion Protected Methods

        #region Private Methods

        private void OnLinkClick(object sender, RoutedEventArgs e)
        {
            RaiseLinkClicked(e);
        }

        private void OnLinkKeyDown(object sender, KeyEventArgs e)
        {
            RaiseLinkKeyDown(e);
        }

        #endregion Private Methods
    }
}

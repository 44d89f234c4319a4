/*
 * Shows one image at a time from a list of pages, each pairing an image with optional link text
 * and a URL, with previous and next buttons and a link label above the image. The index field
 * selects the current page. Moving it fades the image out and back in, and the link reappears only
 * after the fade-in ends. Clicking the image advances like the next button. Each move that changes
 * the image raises the changed event, while the first page added is shown at once without
 * animation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Morph.CSContracts.Util;

namespace Workbench
{
    internal sealed class ImageCarousel : UserControl
    {
        /// <summary>
        /// The previous, next and link controls share the top row, and the image fills the row
        /// below.
        /// </summary>
        private ConditionRowControl btnPrevious;
        private ConditionRowControl btnNext;
        private LinkLabel lnk;
        private Image img;
        /// <summary>
        /// Multicast delegate behind the changed event, replaced through compare-exchange loops.
        /// </summary>
        private EventHandler ev;
        /// <summary>
        /// Starts at 0, and the first page added is the one shown, so the buttons reflect
        /// position 0.
        /// </summary>
        private int index = 0;

        /// <summary>
        /// Item1 is the image, Item2 the link text and Item3 the link URL. Adding to this list
        /// directly skips the first-page display and the button refresh that AddPage performs.
        /// </summary>
        public List<Tuple<ImageSource, string, string>> pages = new List<Tuple<ImageSource, string, string>>();

        public ImageCarousel()
        {
            Grid grid = new Grid();
            WpfUtil.AddGridRows(grid, new GridLength[] { GridLength.Auto, new GridLength(1, GridUnitType.Star) });
            // The third column is star sized, so the right-aligned link sits at the far edge after
            // the two auto-sized buttons.
            WpfUtil.AddGridColumns(grid, new GridLength[] { GridLength.Auto, GridLength.Auto, new GridLength(1, GridUnitType.Star) });
            Content = grid;

            btnPrevious = MenuItemFactory.CreateImageButton(ResourceKeys.Get(155864203), AppContext.GetColor(ResourceKeys.Get(155864254)), null, 25, 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, ResourceKeys.Get(155905744), OnPreviousClick);
            WpfUtil.AddToGrid(btnPrevious, grid, 0, 0, 1, 1);

            btnNext = MenuItemFactory.CreateImageButton(ResourceKeys.Get(155864235), AppContext.GetColor(ResourceKeys.Get(155864922)), null, 25, 16, 16, new Thickness(10, 0, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Center, ResourceKeys.Get(155905744), OnNextClick);
            btnNext.IsDisabled = true;
            WpfUtil.AddToGrid(btnNext, grid, 1, 0, 1, 1);

            lnk = MenuItemFactory.CreateLinkLabel(string.Empty, new Thickness(10, 0, 10, 0), OnLinkClickClick, HorizontalAlignment.Right, VerticalAlignment.Center, null, null, false, false, null);
            WpfUtil.AddToGrid(lnk, grid, 2, 0, 1, 1);

            img = MenuItemFactory.CreateImage(null, 16, 16, new Thickness(0, 10, 0, 0), HorizontalAlignment.Left, VerticalAlignment.Center, null);
            img.MouseDown += new System.Windows.Input.MouseButtonEventHandler(OnImageClicked);
            WpfUtil.AddToGrid(img, grid, 0, 1, 3, 1);
        }

        /// <summary>
        /// With 3 pages, index 0 disables previous and enables next, and index 2 disables next.
        /// </summary>
        private void SetImageButtonStates()
        {
            btnPrevious.IsEnabled = HasPrevious();
            btnNext.IsEnabled = HasNext();
        }

        /// <summary>
        /// At index 0 nothing moves, but the buttons are still refreshed.
        /// </summary>
        public void ShowPrevious()
        {
            var prevIndex = index - 1;
            if (prevIndex >= 0)
            {
                index = prevIndex;
                FadeImageSource(img, pages[index].Item1, new TimeSpan(0, 0, 0, 0, 250), new TimeSpan(0, 0, 0, 0, 250));
            }
            SetImageButtonStates();
        }

        public void ShowNext()
        {
            var nextIndex = index + 1;
            // With an empty page list the bound is -1, so nothing moves.
            if (nextIndex <= pages.Count - 1)
            {
                index = nextIndex;
                FadeImageSource(img, pages[index].Item1, new TimeSpan(0, 0, 0, 0, 250), new TimeSpan(0, 0, 0, 0, 250));
            }
            SetImageButtonStates();
        }

        /// <summary>
        /// Empty link text hides the label. The Tag keeps the URL for the click handler, and the
        /// tooltip shows it.
        /// </summary>
        private void SetLink(string linkText, string url)
        {
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(linkText),lnk);
            lnk.LinkText = linkText;
            lnk.Tag = url;
            lnk.ToolTip = url;
        }

        /// <summary>
        /// The link stays hidden during the transition. When the fade-in completes, it reads
        /// pages[index] at that moment, so after a quick second move it shows the newest page's
        /// link. An image already shown fades out and is swapped only when that fade ends; an empty
        /// image starts at opacity 0 and only fades in.
        /// </summary>
        private void FadeImageSource(Image image, ImageSource source, TimeSpan fadeOutDuration, TimeSpan fadeInDuration)
        {
            WpfUtil.SetVisibility(false, lnk);

            var fadeInAnimation = new DoubleAnimation(1, fadeInDuration);
            fadeInAnimation.Completed += (sender, e) => SetLink(pages[index].Item2, pages[index].Item3);

            if (image.Source != null)
            {
                var fadeOutAnimation = new DoubleAnimation(0, fadeOutDuration);
                fadeOutAnimation.Completed += (sender, e) =>
                {
                    image.Source = source;
                    image.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
                };
                image.BeginAnimation(UIElement.OpacityProperty, fadeOutAnimation);
            }
            else
            {
                // The fade-in has only a target value, so it starts from the current opacity;
                // setting 0 here makes it rise from invisible.
                image.Opacity = 0;
                image.Source = source;
                image.BeginAnimation(UIElement.OpacityProperty, fadeInAnimation);
            }

            OnChanged();
        }

        #region Events

        private void OnImageClicked(object sender, MouseButtonEventArgs e)
        {
            ShowNext();
        }

        private void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            ShowPrevious();
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            ShowNext();
        }

        private void OnLinkClickClick(object sender, RoutedEventArgs e)
        {
            // The Tag holds whatever URL the current page supplied, so a page without one gives no
            // navigation.
            if (lnk.Tag != null)
                AppContext.GoToLink(lnk.Tag.ToString());
        }

        #endregion

        #region Public Methods

        public bool HasPrevious()
        {
            return index > 0;
        }

        public bool HasNext()
        {
            // False for an empty list, since 0 is not below -1.
            return index < pages.Count - 1;
        }

        /// <summary>
        /// A null image adds no page and is not shown.
        /// </summary>
        public void AddPage(ImageSource image, string linkText, string linkUrl)
        {
            if (image != null)
            {
                pages.Add(new Tuple<ImageSource, string, string>(image, linkText, linkUrl));
            }
            
            // set display for first item added
            if (image != null && pages.Count == 1)
            {
                // The first page is shown directly, without a fade and without raising the changed
                // event.
                img.Source = image;
                SetLink(linkText, linkUrl);
                index = 0;
            }
            
            // The index is set to the first page only when that page is shown.
            SetImageButtonStates();
        }

        /// <summary>
        /// Replaces the 16 by 16 size set in the constructor.
        /// </summary>
        public void SetImageSize(double width, double height)
        {
            img.Width = width;
            img.Height = height;
        }

        #endregion

        /// <summary>
        /// Combines and swaps only if the field is unchanged, retrying otherwise, so concurrent
        /// adds are not lost.
        /// </summary>
        public void AddChangedHandler(EventHandler handler)
        {
            EventHandler EV, EV_tmp;
            EV = ev;
            do
            {
                EV_tmp = EV;
                EventHandler NEV = (EventHandler)Delegate.Combine(EV_tmp, handler);
                EV = System.Threading.Interlocked.CompareExchange(ref ev, NEV, EV_tmp);
            }

            while (EV != EV_tmp);
        }

        /// <summary>
        /// Same retry loop with Delegate.Remove; a handler never added leaves the list as it was.
        /// </summary>
        public void RemoveChangedHandler(EventHandler handler)
        {
            EventHandler TMPev;
            EventHandler TMPev_tmp;
            TMPev = ev;
            do
            {
                TMPev_tmp = TMPev;
                EventHandler TMPnev = (EventHandler)Delegate.Remove(TMPev_tmp, handler);
                TMPev = System.Threading.Interlocked.CompareExchange(ref ev, TMPnev, TMPev_tmp);
            }

            while (TMPev != TMPev_tmp);
        }

        /// <summary>
        /// Raises with this carousel as sender and does nothing when no handler is registered.
        /// </summary>
        protected void OnChanged()
        {
            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }
    }
}

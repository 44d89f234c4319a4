/*
 * Edits a WebRequestHeaderCollection bound as the ItemsSource of headersList, with one row per
 * header. The add, edit, remove and clear handlers change that collection and then raise the
 * changed event, which outside code joins through AddChangedHandler and RemoveChangedHandler. Each
 * time the rows are regenerated, OnContainerStatusChanged sets up every row's item control from
 * the editor context and IsEditMode. Because that context is used without a null check,
 * SetSelectedAction must be called before rows are generated or added. ValidateHeaders walks the
 * rows and stops at the first problem, then runs one check over all header names.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal sealed partial class WebRequestHeadersEditor : UserControl
    {
        private  EditorContext context;
        private  bool isEditMode;
        private  IEnumerable<string> headerNames;
        /// <summary>
        /// Subscribers to the changed notification; it is null when there are none, which
        /// RaiseChanged allows.
        /// </summary>
        private  EventHandler changed;
        public WebRequestHeadersEditor()
        {
            InitializeComponent();
            // Generation and item-count changes are watched so rows can be set up once they exist
            // and the clear button follows the count.
            headersList.ItemContainerGenerator.StatusChanged += new EventHandler(this.OnContainerStatusChanged);
            ((INotifyCollectionChanged)headersList.Items).CollectionChanged += new NotifyCollectionChangedEventHandler(OnItemsCollectionChanged);
        }

        public EditorContext GetSelectedAction()
        {
            return context;
        }

        public void SetSelectedAction(EditorContext e)
        {
            context = e;
        }

        public bool IsEditMode
        {
            get
            {
                return isEditMode;
            }
            set
            {
                isEditMode = value;
            }
        }

        private void OnContainerStatusChanged(object e, EventArgs s)
        {
            // The generator reports several status changes; only at ContainersGenerated can the
            // row controls be found.
            if (headersList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                foreach (WebRequestHeader a in headersList.Items)
                {
                    dje_z6SYAMUBS6MF8ZR4JAPAA978CH43ZY5XDYA_ejd b = WpfUtil.FindItemControl<dje_z6SYAMUBS6MF8ZR4JAPAA978CH43ZY5XDYA_ejd>(headersList, a, StringLookup.ehv(1634176343), true);
                    b.oiy(GetSelectedAction().kzr());
                    // Outside edit mode the row receives the action's first input, which is null
                    // when the context has no action; in edit mode it receives a localized label
                    // and the current header names.
                    if (!IsEditMode)
                    {
                        b.oje();
                        b.oja(GetSelectedAction()?.Action?.FirstInput);
                    }
                    else
                    {
                        b.oji();
                        b.dje_zFU67KZXX_ejd = Localize(StringLookup.ehv(1634180670));
                        b.oib(GetHeaderNames());
                    }
                }
            }
        }

        /// <summary>
        /// Add, remove and reset change the item count, so they refresh the button state.
        /// </summary>
        private void OnItemsCollectionChanged(object e, NotifyCollectionChangedEventArgs s)
        {
            if (s.Action == NotifyCollectionChangedAction.Add || s.Action == NotifyCollectionChangedAction.Remove || s.Action == NotifyCollectionChangedAction.Reset)
            {
                UpdateButtonState();
            }
        }

        private void OnAddClick(object e, RoutedEventArgs s)
        {
            GetHeaders().Add(new WebRequestHeader());
            // GetSelectedAction().tfc() runs after every add or remove, before subscribers hear of
            // the change.
            GetSelectedAction().tfc();
            RaiseChanged(EventArgs.Empty);
        }

        private void OnEditClick(object e, RoutedEventArgs s)
        {
            WebRequestHeader a = (WebRequestHeader)((ImageButton)e).Tag;
            // The clicked button's Tag holds its row's header. Only a true result from rva copies
            // a.Header into the row's name box, notifies the row control and raises changed.
            if (HeaderEditDialog.rva(a, IsEditMode, GetHeaderNames(), GetSelectedAction()?.Action?.FirstInput, Window.GetWindow(this)))
            {
                WpfUtil.FindItemControl<ColumnNameTextBox>(headersList, a, StringLookup.ehv(1634143190), true).Text = a.Header;
                WpfUtil.FindItemControl<dje_z6SYAMUBS6MF8ZR4JAPAA978CH43ZY5XDYA_ejd>(headersList, a, StringLookup.ehv(1634176343), true).ohr();
                RaiseChanged(EventArgs.Empty);
            }
        }

        private void OnRemoveClick(object e, RoutedEventArgs s)
        {
            ImageButton a = (ImageButton)e;
            GetHeaders().Remove((WebRequestHeader)a.Tag);
            GetSelectedAction().tfc();
            RaiseChanged(EventArgs.Empty);
        }

        private void OnClearClick(object e, RoutedEventArgs s)
        {
            // changed is raised only when hex returns true.
            if (DialogService3<WebRequestHeader>.hex(GetHeaders(), Localize(StringLookup.ehv(1634177903)), null, StringLookup.ehv(1634143174), null, null, Window.GetWindow(this)))
            {
                RaiseChanged(EventArgs.Empty);
            }
        }

        private void OnHeaderValueChanged(object e, EventArgs s)
        {
            RaiseChanged(EventArgs.Empty);
        }

        private void OnHeaderTextChanged(object e, TextChangedEventArgs s)
        {
            RaiseChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Returns true only when every header has a non-blank name, every missing value is
        /// accepted by its row control, and the check over HeadersInLowerCase passes; e, when
        /// given, runs before an error is shown.
        /// </summary>
        public bool ValidateHeaders(Action e)
        {
            foreach (WebRequestHeader a in GetHeaders())
            {
                // A blank name stops validation at once: its name box is highlighted and an error
                // message is shown.
                if (String.IsNullOrWhiteSpace(a.Header))
                {
                    if (e != null)
                    {
                        e();
                    }
                    ErrorHighlighter.csb(headersList, a, StringLookup.ehv(1634143190));
                    Dialogs.diz(Localize(StringLookup.ehv(1634142248)), this);
                    return false;
                }
                else if (!a.Value.HasValue)
                {
                    dje_z6SYAMUBS6MF8ZR4JAPAA978CH43ZY5XDYA_ejd b = WpfUtil.FindItemControl<dje_z6SYAMUBS6MF8ZR4JAPAA978CH43ZY5XDYA_ejd>(headersList, a, StringLookup.ehv(1634176343), true);
                    // A header without a value is left to its row control, and its ohw result
                    // decides whether validation goes on.
                    if (!b.ohw(Localize(StringLookup.ehv(1634142219)), e))
                    {
                        return false;
                    }
                }
            }
            if (!TextBoxBehaviors.grj(GetHeaders().HeadersInLowerCase, delegate(string s)
            {
                // Matches the name ignoring case, so a name reported in lowercase finds its row.
                WebRequestHeader a = GetHeaders().FirstOrDefault((WebRequestHeader x) => String.Equals(x.Header, s, StringComparison.OrdinalIgnoreCase));
                return WpfUtil.FindItemControl<ColumnNameTextBox>(headersList, a, StringLookup.ehv(1634143190), false);
            }, Localize(StringLookup.ehv(1634142334)), StringLookup.ehv(1634142317), null))
            {
                return false;
            }
            return true;
        }

        private void UpdateButtonState()
        {
            // Add stays enabled whatever the number of items. clearButton opens the order dialog
            // (as the Reorder button of WebRequestHeaderCollectionControl), which needs at least
            // two headers.
            clearButton.IsEnabled = headersList.Items.Count > 1;
        }

        public WebRequestHeaderCollection GetHeaders()
        {
            // The headers are read back from ItemsSource, so this is the object passed to
            // SetHeaders, and null before that call.
            return (WebRequestHeaderCollection)headersList.ItemsSource;
        }

        public void SetHeaders(WebRequestHeaderCollection e)
        {
            // Clearing ItemsSource first makes WPF rebuild the rows even when the same collection
            // is passed again, since assigning an equal value raises no property change.
            headersList.ItemsSource = null;
            headersList.ItemsSource = e;
            UpdateButtonState();
        }

        public IEnumerable<string> GetHeaderNames()
        {
            return headerNames;
        }

        public void SetHeaderNames(IEnumerable<string> e)
        {
            // Rebinding the same collection regenerates the rows, so OnContainerStatusChanged
            // hands the new names to each row.
            headerNames = e;
            WebRequestHeaderCollection a = GetHeaders();
            headersList.ItemsSource = null;
            headersList.ItemsSource = a;
        }

        public void AddChangedHandler(EventHandler e)
        {
            // Lock-free add: Combine builds a new delegate from the snapshot b, and
            // CompareExchange stores it only if changed still equals b; if another thread swapped
            // changed in the meantime, a holds the newer value and the loop retries.
            EventHandler a = changed;
            EventHandler b;
            do
            {
                b = a;
                EventHandler c = (EventHandler)Delegate.Combine(b, e);
                a = System.Threading.Interlocked.CompareExchange(ref changed, c, b);
            }
            while ((System.Object)a != (System.Object)b);
        }

        public void RemoveChangedHandler(EventHandler e)
        {
            EventHandler a = changed;
            EventHandler b;
            do
            {
                b = a;
                // Same retry loop with Delegate.Remove; removing a handler that was never added
                // leaves the list unchanged.
                EventHandler c = (EventHandler)Delegate.Remove(b, e);
                a = System.Threading.Interlocked.CompareExchange(ref changed, c, b);
            }
            while ((System.Object)a != (System.Object)b);
        }

        protected  void RaiseChanged(EventArgs e)
        {
            // The null-conditional call reads changed once, so with no handlers nothing runs.
            changed?.Invoke(this, e);
        }

        protected  string Localize(string e)
        {
            // A missing translation yields an empty string, never null.
            return Localizer.Localize(this, e) ?? String.Empty;
        }
    }
}

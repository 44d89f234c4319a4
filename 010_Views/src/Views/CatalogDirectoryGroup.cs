/*
 * A user control that shows one action link button and a list of items, and turns clicks into two
 * requests for listeners. Clicking the link asks for the settings of the action whose Guid is in
 * the clicked element's Tag. Clicking the other button asks for parameters, using the id stored on
 * ElementButton. Outside code subscribes through the Add and Remove methods because both events
 * are private.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.CSContracts;

namespace Views
{
    internal sealed partial class CatalogDirectoryGroup : UserControl
    {
        /// <summary>
        /// Private, so handlers are attached and detached only through AddWantsActionSettings and
        /// RemoveWantsActionSettings.
        /// </summary>
        private event ObjectEventHandler<Guid> WantsActionSettings;    
        private event ObjectEventHandler<Guid?> WantsActionParameters;

        public CatalogDirectoryGroup()
        {
            InitializeComponent();
        }

        #region Event handling

        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            // The sender's Tag must hold a Guid. A null or any other value makes this unboxing
            // cast throw.
            Guid actionId = (Guid)((LinkTextBlock)sender).Tag;
            OnWantsActionSettings(new ObjectEventArgs<Guid>(actionId));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnWantsActionParameters(new ObjectEventArgs<Guid?>(GetActionId()));
        }

        #endregion

        public string GetLinkText()
        {
            return ElementButton.LinkText;
        }

        public void SetLinkText(string text)
        {
            // Null or empty text shows Strings.Undefined, so GetLinkText then returns that
            // placeholder rather than the empty input.
            ElementButton.LinkText = string.IsNullOrEmpty(text) ? Strings.Undefined : text;
        }

        public Guid? GetActionId()
        {
            // Returns null when no id was set.
            return (Guid?)ElementButton.Tag;
        }

        public void SetActionId(Guid? id)
        {
            ElementButton.Tag = id;
        }

        public IEnumerable GetItemsSource()
        {
            return Items.ItemsSource;
        }

        public void SetItemSource(IEnumerable items)
        {
            Items.ItemsSource = items;
        }

        public void AddWantsActionSettings(ObjectEventHandler<Guid> handler)
        {
            WantsActionSettings += handler;
        }

        public void RemoveWantsActionSettings(ObjectEventHandler<Guid> handler)
        {
            WantsActionSettings -= handler;
        }

        public void AddWantsActionParameters(ObjectEventHandler<Guid?> handler)
        {
            WantsActionParameters += handler;
        }

        public void RemoveWantsActionParameters(ObjectEventHandler<Guid?> handler)
        {
            WantsActionParameters -= handler;
        }

        protected void OnWantsActionSettings(ObjectEventArgs<Guid> e)
        {
            // With no subscribers the invocation is skipped.
            WantsActionSettings?.Invoke(this, e);
        }

        protected void OnWantsActionParameters(ObjectEventArgs<Guid?> e)
        {
            WantsActionParameters?.Invoke(this, e);
        }

    }

}

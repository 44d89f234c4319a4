/*
 * Builds a panel of action tiles from a list of action descriptors and, when a tile is clicked,
 * turns its descriptor into a new action placed in a new table in the selected workspace.
 * PopulateActions makes one button per descriptor, keeps the descriptor in the button's Tag and
 * then marks the panel as populated, which IsPopulated reports. ButtonClick reads that Tag back,
 * hides the start screen, creates the action and adds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Morph.Interop
{
    /// <summary>
    /// UserControl that holds a collection of Action tiles.
    /// </summary>
    internal sealed partial class ActionButtonPanel
    {
        private bool actionCatalogInitialized = false;

        public ActionButtonPanel()
        {
            this.InitializeComponent();
        }

        #region Initialization methods

        public bool IsPopulated()
        {
            return this.actionCatalogInitialized;
        }

        private void SetInitialized(bool initialized)
        {
            this.actionCatalogInitialized = initialized;
        }

        /// <summary>
        /// Builds the buttons from the action definitions.
        /// </summary>
        public void PopulateActions(List<ActionDescriptor> actions)
        {
            foreach (ActionDescriptor action in actions)
            {
                ImageSource icon = action.Image;
                string text = action.DisplayName;
                string miniHelp = action.MiniHelp;
                double? width = 350;
                Thickness? imageStackMargin = new Thickness(0, 5, 0, 0);
                Thickness? buttonMargin = new Thickness(3);
                // The click handler casts Tag back to ActionDescriptor, so the Tag must stay the
                // descriptor itself.
                object tag = action;
                RoutedEventHandler routedEventHandler = this.ButtonClick;

                ActionButton imgBtn = ActionButtonFactory.CreateImageButton(icon, text, miniHelp, width, null, imageStackMargin, buttonMargin, HorizontalAlignment.Left, VerticalAlignment.Center, tag, routedEventHandler);

                // Inserting at Count - 1 keeps the grid's existing last child at the end, and the
                // tiles go in front of it in list order. The grid must already hold at least one
                // child, or the index is -1 and Insert throws.
                this.ActionGrid.Children.Insert(this.ActionGrid.Children.Count - 1, imgBtn);
            }

            // The flag is set only after every tile is inserted. An empty list still marks the
            // panel as populated.
            this.SetInitialized(true);
        }

        #endregion Initialization methods

        #region Add buttons

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            Morph.Global.WorkflowAppControl.HideStartScreen(true);
            // The sender must be a Button whose Tag was set by PopulateActions.
            ActionDescriptor action = (ActionDescriptor)((Button)sender).Tag;
            Type actionType = action.GetActionType();
            // Activator.CreateInstance needs a public parameterless constructor on the action
            // type.
            Morph.CSContracts.Actions.ActionBase actionInstance = (Morph.CSContracts.Actions.ActionBase)Activator.CreateInstance(actionType);
            actionInstance.AutoStatus = ActionCatalog2.GetActionStatus(action);
            Morph.Global.WorkArea.AddTableToSelectedWorkspace(new List<Morph.CSContracts.Actions.ActionBase> { actionInstance }, PointResolver.GetStartPositionForNewTableInView(Morph.Global.WorkArea.SelectedWorkspace, null), columnProperties: null, showAddActionButtons: true);
        }

        private void ImportImage(object sender, RoutedEventArgs e)
        {
            Morph.Global.WorkArea.AddAction(true, "Paste Clipboard Image", "Clipboard");
        }

        #endregion Add buttons
    }
}

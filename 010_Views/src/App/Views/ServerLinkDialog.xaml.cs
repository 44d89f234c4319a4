/*
 * Edits the list of server links in a modal dialog. When loaded, it clones the links from
 * LicenseEvents and hands one link to the view model, which holds the panel's edits; New and
 * Delete first ask whether unsaved panel edits should be kept. On OK, MyValidate applies the panel
 * to a link, merges it into or adds it to the cloned list, settles the selected link and space,
 * and only then writes the list back through LicenseEvents. Closing the window cancels pending
 * view-model work.
 */
#nullable disable
using Morph.CSContracts;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for ServerLinkDialog.xaml
    /// </summary>
    internal sealed partial class ServerLinkDialog : DialogWindowBase
    {
        /// <summary>
        /// The working list of links; it stays null until MyLoaded runs, and the handlers below
        /// read it.
        /// </summary>
        ServerLinkCollection myServerLinks = null;

        /// <summary>
        /// Instantiates a new dialog.
        /// </summary>
        public ServerLinkDialog()
        {
            this.InitializeComponent();
            this.Loaded += this.MyLoaded;
        }

        /// <inheridoc />
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Set after the base call: the window is sized by hand and resized through a grip.
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <inheridoc />
        protected override void OnClosed(EventArgs e)
        {
            // Pending view-model work is cancelled before the base close logic runs.
            this.ViewModel.CancelPending();
            base.OnClosed(e);
        }

        void MyLoaded(object sender, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            WpfUtil.RemoveWindowMaximizeButton(this);
            // The handlers edit this clone; the list reaches LicenseEvents again only in
            // MyValidate.
            this.myServerLinks = LicenseEvents.GetServerLinks().Clone();
            // Starts on the selected link, or on a blank link when none is selected.
            this.ViewModel.SetServerLink(this.myServerLinks.SelectedServerLink is not null ? this.myServerLinks.SelectedServerLink : new ServerLink());
            this.UpdateSetDefaultLink();
        }

        void HandleNew(object sender, RoutedEventArgs e)
        {
            // Stops when the user cancels, or chose to save and saving did not succeed.
            if (!this.PromtUserForLinksToBeSaved())
            {
                return;
            }

            // A blank link; it joins the list only when saved through GetOrAddCurrentServerLink.
            this.ViewModel.SetServerLink(new ServerLink());
            this.UpdateSetDefaultLink();
        }

        void HandleDelete(object sender, RoutedEventArgs e)
        {
            if (!this.PromtUserForLinksToBeSaved())
            {
                return;
            }

            // Offers every other link to choose from; the list itself is not changed here, and
            // choosing nothing leaves the panel as it is.
            var restORes = this.myServerLinks.Except(new ServerLink[] { this.ViewModel.GetServerLink() });
            object selectedURes = null;
            ServerLinkChooser.Display(restORes, ref selectedURes, Strings.PromptTitle, Strings.ExchangeServerLinkSelectPromptMessage, this);
            if (selectedURes is not null)
            {
                this.ViewModel.SetServerLink((ServerLink)selectedURes);
            }
        }

        void HandleDeleteSingle(object sender, RoutedEventArgs e)
        {
            if (!ErrorReporter.AskOkCancel(Strings.AskOkCancel, this))
            {
                return;
            }

            // Removes the edited link from the working list, then starts a blank link and
            // refreshes the remove button.
            this.myServerLinks.Remove(this.ViewModel.GetServerLink());
            this.ViewModel.SetServerLink(new ServerLink());
            this.UpdateSetDefaultLink();
        }

        void MyValidate(object sender, RoutedEventArgs e)
        {
            // A panel with no host and no spaces saves no selected link, and the list is still
            // written back below.
            if ((string.IsNullOrEmpty(this.ViewModel.GetHost()) && CollectionUtil.IsListNullOrEmpty(this.ViewModel.GetSpaces())))
            {
                this.myServerLinks.SelectedServerLink = null;
            }
            else
            {
                ServerLink sl;
                bool yes = this.GetOrAddCurrentServerLink(out sl);
                // A failed apply or a declined overwrite keeps the dialog open without writing
                // anything back.
                if (!yes)
                {
                    return;
                }

                this.myServerLinks.SelectedServerLink = sl;
                // A missing or unknown space name is replaced by the default space when present,
                // otherwise by the first space's name, or by null when the link has no spaces.
                if ((string.IsNullOrEmpty(sl.SelectedSpaceName)) || !sl.Spaces.ContainsName(sl.SelectedSpaceName))
                {
                    if (sl.Spaces.ContainsName(Strings.MorphConstDefaultSpaceName))
                    {
                        sl.SelectedSpaceName = Strings.MorphConstDefaultSpaceName;
                    }
                    else
                    {
                        sl.SelectedSpaceName = sl.Spaces.FirstOrDefault()?.Name;
                    }
                }
            }

            LicenseEvents.SetServerLinks(this.myServerLinks);

            this.DialogResult = true;
        }

        /// <summary>
        /// Remove is enabled when the list has more than one link, or when its single link is not
        /// the one being edited: with [A] while editing A it is disabled, and with [A] while
        /// editing a blank link it is enabled.
        /// </summary>
        void UpdateSetDefaultLink()
          => WpfUtil.EnableControls(!CollectionUtil.IsListNullOrEmpty(this.myServerLinks) && ((this.myServerLinks.Count > 1) || this.myServerLinks[0] != this.ViewModel.GetServerLink()), this.RemoveControl);

        bool PromtUserForLinksToBeSaved()
        {
            // With nothing unsaved, the caller may go on at once.
            if (!this.ViewModel.HasChanges())
            {
                return true;
            }

            // Yes saves and No restores the panel from the link. Cancel (null) stops, without
            // saving.
            bool? answer = ErrorReporter.AskYesNoCancel("Do you want to save the current link?", this);
            if (answer is true)
            {
                // Saving may still fail or be declined, which stops the caller.
                return this.GetOrAddCurrentServerLink(out _);
            }
            else if (answer is false)
            {
                this.ViewModel.ShowServerLink();
                return true;
            }
            else
            {
                return false;
            }
        }

        bool GetOrAddCurrentServerLink(out ServerLink result)
        {
            result = null;
            // Links are matched by host and port.
            var found = this.myServerLinks.Find(this.ViewModel.GetHost(), this.ViewModel.GetPort());

            // A different link object already has this host and port.
            if (found is not null && found != this.ViewModel.GetServerLink())
            {
                if (ErrorReporter.AskOkCancel("Do you want to overwrite the target link?", this))
                {
                    if (this.ViewModel.ApplyToServerLink())
                    {
                        // Only the spaces of the edited link are merged into the found one; the
                        // found link stays in the list, and the edited one is not added.
                        this.TransplantSpaceSettings(this.ViewModel.GetServerLink(), found);
                        result = found;
                        return true;
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // No other link has this host and port, so the edited link is applied and added
                // unless it is already in the list.
                if (this.ViewModel.ApplyToServerLink())
                {
                    this.myServerLinks.AddIfNotContains(this.ViewModel.GetServerLink());
                    result = this.ViewModel.GetServerLink();
                    return true;
                }

                return false;
            }
        }

        void TransplantSpaceSettings(ServerLink target, ServerLink source)
        {
            // Spaces are matched by name: spaces of the first argument that are missing from the
            // second are added as they are, matching ones take the password and access
            // restriction, and spaces only in the second argument are left alone.
            foreach (var mysp in target.Spaces)
            {
                var foundSp = source.Spaces.FindByName(mysp.Name);
                if (foundSp is null)
                {
                    source.Spaces.Add(mysp);
                }
                else
                {
                    foundSp.Password = mysp.Password;
                    foundSp.AccessRestriction = mysp.AccessRestriction;
                }
            }
        }

        /// <summary>
        /// Gets whether the license action of the settings panel is visible.
        /// </summary>
        public bool GetAllowSharing()
          => this.ViewModel.IsLicenseActionVisible();

        /// <summary>
        /// Sets whether the license action of the settings panel is visible.
        /// </summary>
        public void SetAllowSharing(bool ou)
          => this.ViewModel.SetLicenseActionVisible(ou);

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="fixedLink">Passed on to <see cref="SetAllowSharing"/>.</param>
        /// <param name="owner">
        /// Optional owner window.
        ///       "null" for the main window of the application.
        /// </param>
        /// <returns>Whether the dialog was closed with OK.</returns>
        public static bool ShowSharingDialog(bool fixedLink, Window owner)
        {
            bool dialogResult = true;
            ServerLinkDialog dialog = new ServerLinkDialog();
            // fixedLink only controls whether the license action is visible.
            dialog.SetAllowSharing(fixedLink);
            // A null owner falls back to the main window.
            dialog.Owner = owner ?? AppShell.GetMainWindow();
            if (dialog.ShowDialog() == dialogResult)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

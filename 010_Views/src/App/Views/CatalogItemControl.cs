/*
 * Shows one catalog entry as an icon, a title and at most one action button, chosen by the entry's
 * result type. The constructor stores the entry and then fills the visuals from it. Each click
 * handler re-checks the result type before acting.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Catalog;
using Morph.CSContracts.Util;

namespace App.Views {
    internal sealed partial class CatalogItemControl : UserControl {
	    //Public members
        public CatalogItemControl(CatalogItem newsItem) {
            // Must run first so that IconImage, TitleText and the buttons exist before
            // InitializeData sets them.
            this.InitializeComponent();
            // The item is stored before InitializeData, because that method reads it back through
            // CurrentItem().
            this.LoadNewsItem(newsItem);
            this.InitializeData();
        }
        public CatalogItem CurrentItem() {
            return _NewsItem;
        }

        //Private members
        private CatalogItem _NewsItem;

        //Methods
        private void LoadNewsItem(CatalogItem NewsItem) {
            _NewsItem = NewsItem;
        }
        private void InitializeData() {
            IconImage.Source = IconRegistry.GetIcon(CurrentItem().IconName).Image;
            TitleText.Text = CurrentItem().Name;
            this.DisplayNewsItemBasicProperties();
        }
        private void DisplayNewsItemBasicProperties() {
            // OpenSubmissionWindow shows only the Open button, and either launch type shows only
            // the Run button; any other result type hides both.
            WpfUtil.SetVisibility(CurrentItem().ResultType == CatalogResultType.OpenSubmissionWindow, OpenButton);
            WpfUtil.SetVisibility(HelperUtil.IsOneOf(CurrentItem().ResultType, CatalogResultType.LaunchSubmission, CatalogResultType.LaunchSubmissionToManualSettings), RunButton);
        }

        private void OpenSubmissionHyperlink_Click(Object sender, RoutedEventArgs e) {
            if(CurrentItem().ResultType == CatalogResultType.OpenSubmissionWindow) {
                FileItemOpener.Display(CurrentItem(), true, Window.GetWindow(this));
            }
        }

        private void LaunchSubmissionHyperlink_Click(object sender, RoutedEventArgs e) {
            if(CurrentItem().ResultType == CatalogResultType.LaunchSubmission) {
                // Manual-settings launches go through the async service, with this control's
                // window as the owner.
                AppContext2.MainWindow().OpenSubmission(CurrentItem());
            }
            else if(CurrentItem().ResultType == CatalogResultType.LaunchSubmissionToManualSettings) {
                this.LaunchSubmissionToSettingsAsync(CurrentItem());
            }
        }

        /// <summary>
        /// Returns void, so the click handler that calls it moves on without waiting for the launch
        /// to finish.
        /// </summary>
        async private void LaunchSubmissionToSettingsAsync(CatalogItem NewsItem) {
            await CatalogService.LaunchWithSettingsAsync(NewsItem, Window.GetWindow(this));
        }
    }
}

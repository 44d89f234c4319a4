namespace Morph.AppBar
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CatalogBrowser;
    using Morph.CSContracts;
    using Morph.CSContracts.Localization;

    /// <summary>
    /// Форма панели "О программе"
    /// </summary>
    internal partial class AboutToolBar : AppBarBase
    {
        /// <summary>
        /// Конструктор класса
        /// </summary>
        public AboutToolBar()
        {
            this.InitializeComponent();
            // Must come after InitializeComponent, because the text blocks it fills are created
            // when the XAML loads.
            this.ShowAbout();
        }

        #region event handlers

        private void imgIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Global.OpenProductPage();
        }

        private void linkedInIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Global.OpenLinkedInPage();
        }

        private void twitterIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Global.OpenTwitterPage();
        }

        #endregion

        /// <summary>
        /// Вывод информации о программе
        /// </summary>
        private void ShowAbout()
        {
            this.tbProductName.Text = AppUtil.GetApplicationProductName();
            this.tbCopyright.Text = AppUtil.GetApplicationCopyright();
            // The localized template keeps its {0} placeholder, and the application version string
            // is put in its place.
            this.tbVersion.Text = string.Format(Localizer.Localize(this, "Версия {0}"),
                AppUtil.GetApplicationVersionString());
        }
    }
}

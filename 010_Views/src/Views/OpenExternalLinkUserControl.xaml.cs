/*
 * Edits the URL of a catalog item's UrlResult. Initialize copies the URL into the text box, Reset
 * writes the trimmed text back into the result, and TryRun validates the box before a run.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using System;

namespace Views
{
    /// <summary>
    /// Interaction logic for UrlEditor.xaml
    /// </summary>
    internal sealed partial class UrlEditor : CatalogItemViewBase
    {
        public UrlEditor(CatalogItem catalogItem, CatalogResultBase result)
            : base(catalogItem, result)
        {
            InitializeComponent();
        }

        public UrlResult GetUrlResult() => (UrlResult)GetResult();

        public override void Initialize()
        {
            SetUrlText(GetUrlResult().Url);
        }

        public override void Reset()
        {
            GetUrlResult().Url = GetUrlText();
        }

        /// <summary>
        /// The result comes only from ValidateInput, and the optional action is passed through to
        /// it.
        /// </summary>
        public override bool TryRun(Action action = null)
        {
            if (!urlTextBox.ValidateInput(@"URL", false, action, false))
                return false;
            return true;
        }

        /// <summary>
        /// Surrounding whitespace is trimmed, so Reset stores the URL without it.
        /// </summary>
        public string GetUrlText() => urlTextBox.Text.Trim();

        public void SetUrlText(string value) => urlTextBox.Text = value;
    }
}

/*
 * Edits the Url of a catalog result through the UrlBox text box: ReadValue copies the stored Url
 * into the box, ValidateInput checks it with sbc, and WriteValue stores the trimmed text back.
 */
using System;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;

namespace App.Views
{
    internal sealed partial class UrlParameterEditor : ParameterEditorBase
    {
        public UrlParameterEditor(CatalogItem item, CatalogResultBase result) : base(item, result)
        {
            InitializeComponent();
        }

        public UrlResult GetUrlResult()
        {
            // Casts whatever ciu returns to UrlResult, so another result type throws
            // InvalidCastException.
            return (UrlResult)ciu();
        }

        public override void ReadValue()
        {
            SetUrlText(GetUrlResult().Url);
        }

        public override void WriteValue()
        {
            GetUrlResult().Url = GetUrlText();
        }

        public override bool ValidateInput(Action onError = null)
        {
            if (!UrlBox.sbc(StringResources.bcp(1620355032), false, onError))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Leading and trailing whitespace is trimmed, so WriteValue never stores it.
        /// </summary>
        public string GetUrlText()
        {
            return UrlBox.Text.Trim();
        }

        public void SetUrlText(string url)
        {
            UrlBox.Text = url;
        }
    }
}

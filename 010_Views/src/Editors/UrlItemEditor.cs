/*
 * Edits the Url of a catalog item's UrlResult: LoadValues copies it into the text box and
 * SaveValues writes back the trimmed text.
 */
namespace Editors
{
	using System;
	using Morph.CSContracts.Catalog;
	using Morph.CSContracts.Catalog.Results;


	internal sealed partial class UrlItemEditor : CatalogItemEditorBase
	{
		public UrlItemEditor(CatalogItem item, CatalogResultBase result) : base(item, result)
		{
			InitializeComponent();
		}

		public UrlResult GetUrlResult()
		{
			// The cast throws InvalidCastException if iwa() returns something other than a
			// UrlResult.
			return (UrlResult)iwa();
		}

		public override void LoadValues()
		{
			SetUrlText(GetUrlResult().Url);
		}

		public override void SaveValues()
		{
			GetUrlResult().Url = ReadUrlText();
		}

		public override bool Validate(Action onInvalid = null)
		{
			// Validation is left to UrlTextBox.yhr, with onInvalid passed through.
			if (!UrlTextBox.yhr(StringTable.bgw(1647307566), false, onInvalid))
			{
				return false;
			}
			return true;
		}

		public string ReadUrlText()
		{
			return UrlTextBox.Text.Trim();
		}

		public void SetUrlText(string url)
		{
			UrlTextBox.Text = url;
		}
	}
}

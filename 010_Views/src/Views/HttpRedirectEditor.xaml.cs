/*
 * Edits an HTTP redirect response's code and target URL with the same load, compare and save steps
 * as the other editors: LoadState fills the controls with a copy of the URL, CollectChanges
 * records each differing field as an old/new pair, and SaveState writes both back.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions.HttpResponse;

namespace Views
{
	internal sealed partial class HttpRedirectEditor
	{
		public HttpRedirectEditor(HttpResponseRedirect feature) :
			base(feature)
		{
			InitializeComponent();
			_redirectUrl.HideListOption();
		}

		public HttpResponseRedirect GetRedirect()
		{
			return (HttpResponseRedirect)GetResponse();
		}

		public override void LoadState()
		{
			setResponseCode(GetRedirect().ResponseCode);
			setRedirectUrl(GetRedirect().RedirectUrl.Clone());
		}

		public override void CollectChanges(NamedItemCollection changes)
		{
			if (getResponseCode() != GetRedirect().ResponseCode)
			{
				changes.AddItem(GetRedirect(), "ResponseCode", GetRedirect().ResponseCode, getResponseCode());
			}
			if (!getRedirectUrl().Equals(GetRedirect().RedirectUrl))
			{
				changes.AddItem(GetRedirect(), "RedirectUrl", GetRedirect().RedirectUrl, getRedirectUrl());
			}
		}

		public override void SaveState()
		{
			GetRedirect().ResponseCode = getResponseCode();
			GetRedirect().RedirectUrl = getRedirectUrl();
		}

		private HttpResponseCode getResponseCode()
		{
			// Reads the enum value itself rather than casting an index, so it does not depend on
			// the order of the offered codes.
			return responseCodeSelector.SelectedEnumValue<HttpResponseCode>();
		}

		private void setResponseCode(HttpResponseCode value)
		{
			// Only the four redirect codes the response reads are offered, as the success editor
			// offers the success codes.
			responseCodeSelector.InitializeInclude(value, new[] { HttpResponseCode.Found, HttpResponseCode.SeeOther, HttpResponseCode.TemporaryRedirect, HttpResponseCode.PermanentRedirect });
		}

		private TypifiedText getRedirectUrl()
		{
			return _redirectUrl.TypifiedText;
		}

		private void setRedirectUrl(TypifiedText value)
		{
			_redirectUrl.SetValueWithColumns(value, GetFirstInput());
		}
	}
}

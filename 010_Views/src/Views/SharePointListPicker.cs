/*
 * Lets the user pick a list by title from a SharePoint list driver. SetListDriver stores the
 * driver and enables picking only when it is non-null. The data loader fetches the titles
 * asynchronously under a fresh cancellation source and returns them sorted. The pick action
 * cancels any load still running. Failures come back as the second item of a tuple rather than as
 * a thrown exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.SharePoint;

namespace Views;

internal sealed class SharePointListPicker : ParameterEditor2
{
	private System.Threading.CancellationTokenSource cancellationSource;

	private Morph.DataDrivers.SharePoint.SharePointListDriver listDriver;

	public SharePointListPicker()
	{
		HideListOption();
		SetParameterKind(HelperKind.Pick);
		SetTitle(ResourceStrings.ResolveString(548642494));
		SetPattern(ResourceStrings.ResolveString(548642472));
		SetDataLoader(LoadListTitlesAsync);
		SetPickAction(CancelLoad);
		ParameterName = ResourceStrings.ResolveString(548642376);
		ValidationEnabled = true;
	}
	private async System.Threading.Tasks.Task<System.Tuple<System.Collections.IEnumerable, System.Exception>> LoadListTitlesAsync()
	{
		System.Threading.CancellationTokenSource source = null;
		try
		{
			if (GetListDriver() != null)
			{
				// Cancels any earlier load first, so the shared field holds only the newest
				// request's source.
				CancelLoad();
				cancellationSource = source = new System.Threading.CancellationTokenSource();
				string[] listTitlesAsync = await listDriver.GetListTitlesAsync(cancellationSource.Token);
				if (CollectionUtil.IsListNullOrEmpty(listTitlesAsync))
				{
					// A null or empty title list counts as a failure; the catch below turns it
					// into an error tuple.
					throw new Exception(ResourceStrings.ResolveString(548642614));
				}
				List<string> list = listTitlesAsync.ToList();
				list.Sort();
				return new Tuple<IEnumerable, Exception>(list, null);
			}
			// With no driver there are no items and no error.
			return new Tuple<IEnumerable, Exception>(null, null);
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			Loggers.Ui.Error(ex, ResourceStrings.ResolveString(548642518));
			return new Tuple<IEnumerable, Exception>(null, new Exception(ResourceStrings.ResolveString(548642534) + ex.Message));
		}
		finally
		{
			// Clears the field only if it still holds this call's source, so a newer load keeps
			// its own.
			if (cancellationSource == source)
			{
				cancellationSource = null;
			}
		}
		// Reached only after cancellation, because every other path returns earlier.
		return new Tuple<IEnumerable, Exception>(null, new Exception(ResourceStrings.ResolveString(548642534) + ResourceStrings.ResolveString(548642564)));
	}
	public void CancelLoad()
	{
		cancellationSource?.Cancel();
	}

	public Morph.DataDrivers.SharePoint.SharePointListDriver GetListDriver()
	{
		return listDriver;
	}
	public void SetListDriver(Morph.DataDrivers.SharePoint.SharePointListDriver b)
	{
		listDriver = b;
		SetPickEnabled(listDriver != null);
	}
}

/*
 * Hosts report content for a report presenter and view, leaving the subclass to load content,
 * report availability and draw to PDF. The base class handles a delayed loading message.
 * ShowLoadingAsync puts the loading text up only if no cancellation arrives within 50 ms.
 * CancelAndShowDefault cancels the pending message and swaps in the subclass's default content.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.PdfReporting;
using Morph.Wpf.Common.Utils;
using PdfSharp.Drawing;

internal abstract class ReportHostControl :
	UserControl
{
	private ReportTablePresenter reportSource;
	private ReportViewBase? reportView;

	/// <summary>
	/// Starts empty and is replaced only through SetMetaDataset; it is separate from
	/// GetSourceDataset, which comes from the presenter.
	/// </summary>
	private MetaDataset metaDataset = new MetaDataset();
	private bool isLoading;
	private CancellationTokenSource? loadingCancellation;
	private readonly Views.MessageTextBox loadingText = new Views.MessageTextBox
	{
		Text = Localizer.Localize("StandardReporting_DataGrid_DetailRenderer_AbstractHost_DelayedWaitingText"),
		VerticalAlignment = VerticalAlignment.Center,
		BorderThickness = new Thickness(0)
	};

	public ReportHostControl(ReportTablePresenter source, ReportViewBase view)
	{
		SetReportSource(source);
		View = view;
	}

	public ReportTablePresenter GetReportSource()
	{
		return reportSource;
	}

	private void SetReportSource(ReportTablePresenter source)
	{
		reportSource = source;
	}

	public abstract Task LoadContentAsync();
	public abstract bool IsReportAvailable();
	public abstract void DrawPdf(XGraphics graphics, PageSetupBase pageSetup, double left, double top, double width, double height);

	public ReportViewBase? View
	{
		get
		{
			return reportView;
		}
		private set
		{
			reportView = value;
		}
	}

	public ReportTable? GetReportTable()
	{
		return View?.ReportTable;
	}

	public MetaDataset GetSourceDataset()
	{
		return GetReportSource().GetMetaDataset();
	}

	public MetaDataset GetMetaDataset()
	{
		return metaDataset;
	}

	protected void SetMetaDataset(MetaDataset dataset)
	{
		metaDataset = dataset;
	}

	public bool GetIsLoading()
	{
		return isLoading;
	}

	public void SetIsLoading(bool loading)
	{
		isLoading = loading;
	}

	/// <summary>
	/// The 50 ms delay keeps fast loads from flashing the text: if CancelAndShowDefault runs after
	/// 20 ms, Task.Delay throws OperationCanceledException, which is caught, and the default
	/// content stays. Each call replaces loadingCancellation, so only the latest pending message
	/// can be cancelled.
	/// </summary>
	protected async void ShowLoadingAsync()
	{
		if (Content == loadingText)
		{
			return;
		}
		loadingCancellation = new CancellationTokenSource();
		try
		{
			await Task.Delay(50, loadingCancellation.Token);
			// The token is checked again after the delay so a cancellation that arrives as the
			// delay ends still keeps the loading text off.
			if (!loadingCancellation.Token.IsCancellationRequested)
			{
				Content = loadingText;
			}
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception)
		{
		}
	}

	protected abstract FrameworkElement CreateDefaultContent();

	/// <summary>
	/// The cancel comes before the content swap so a pending ShowLoadingAsync cannot replace the
	/// default content afterwards.
	/// </summary>
	protected void CancelAndShowDefault()
	{
		loadingCancellation?.Cancel();
		Content = CreateDefaultContent();
		DispatcherUtils.DoEvents();
	}
}

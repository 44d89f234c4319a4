/*
 * A popup that displays a ReportModel. SetReportModel puts the model into ModelPresenter and fills
 * in the icon, name, description and an action label. The label text depends on whether the
 * model's artifact is a ReportModelObject, and for such objects a link to it is also set up.
 * UpdateHeight caps the presenter's height to the space the window leaves free. It runs on load,
 * on every size change, after a model is set and on RefreshContent.
 */
using System.Windows;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;

namespace App
{
	/// <summary>Interaction logic for SendPopup.xaml</summary>
	internal sealed partial class SendPopup
	{
		public SendPopup()
		{
			InitializeComponent();
			Loaded += WpfWindow_Loaded;
			SizeChanged += (object e, SizeChangedEventArgs s) => { UpdateHeight(); };
		}

		private void WpfWindow_Loaded(object e, RoutedEventArgs s)
		{
			UpdateHeight();
		}

		public ReportModel GetReportModel()
		{
			return (ReportModel)ModelPresenter.Content;
		}

		public void SetReportModel(ReportModel modelArtifactCommand)
		{
			// A null model is ignored, so any previously shown model stays.
			if (modelArtifactCommand == null)
			{
				return;
			}

			// Content must be set first, because GetReportModel and UpdateHeight read the model
			// back from ModelPresenter.Content.
			ModelPresenter.Content = modelArtifactCommand;
			ModelIcon.Source = modelArtifactCommand.GetWindowImage();
			NameText.Text = modelArtifactCommand.GetFileName();
			DescriptionText.Text = modelArtifactCommand.GetHeaderText();
			modelArtifactCommand.SourceTargetPopup(this);
			modelArtifactCommand.UpdatePopup();
			bool isReportModelObject = (GetReportModel().GetModelArtifact() is ReportModelObject);
			ActionLabel.Text = isReportModelObject ? ResourceStrings.Get(-1152372155) : ResourceStrings.Get(-1152360538);
			ActionLabel.ToolTip = ActionLabel.Text;
			ActionLabel.Image = isReportModelObject ? AppServices.GetImage(ResourceStrings.Get(-1152372155)) : AppServices.GetImage(ResourceStrings.Get(-1152360538));
			WpfUtil.SetVisibility(isReportModelObject, DetailText);

			if (isReportModelObject)
			{
				ReportModelObject rmo = (ReportModelObject)GetReportModel().GetModelArtifact();
				OpenLink.Inlines.Clear();
				OpenLink.Inlines.Add(rmo.DisplayName);
				// The Tag holds the object that LinkToReportGalleryOn casts back when the link is
				// clicked.
				OpenLink.Tag = rmo;
			}

			WpfUtil.SetVisibility(GetReportModel().CanSend(), SendButton);

			UpdateHeight();
		}

		public void UpdateHeight()
		{
			// Skips the call before layout has given the window a height, or when no model is set.
			if (ActualHeight > 0 && GetReportModel() != null)
			{
				// Example: with a height of 600, a header of 100, a title bar of 30 and a label of
				// 25, maxSize is 600 - 210 = 390, so a desired height of 450 + 2 is cut to 390.
				double maxSize = ActualHeight - (HeaderGrid.ActualHeight + TitleBar.Height + ActionLabel.Height + 55);
				GetReportModel().UpdateLayout();
				double size = GetReportModel().DesiredSize.Height + 2;

				if (maxSize < 0)
				{
					maxSize = 0;
				}

				if (size > maxSize)
				{
					size = maxSize;
				}

				ModelPresenter.Height = size;
			}
		}

		private void OpenGalleryButtonClick(object e, RoutedEventArgs s)
		{
			OpenInGallery();
		}

		private void LinkToReportGalleryOn(object e, RoutedEventArgs s)
		{
			ReportModelObject rmo = (ReportModelObject)OpenLink.Tag;
			GetMainView().TryLinkToReportViewerPopup(rmo.ModelObject);
		}

		private void SendButtonClick(object e, RoutedEventArgs s)
		{
			// Does nothing unless a report viewer popup exists and the artifact is a
			// ReportModelObject.
			if (GetMainView().GetReportViewerPopup() != null && GetReportModel().GetModelArtifact() is ReportModelObject)
			{
				GetMainView().GetReportViewerPopup().ExecuteReport((ReportModelObject)GetReportModel().GetModelArtifact());
			}
		}

		private void SaveAsButtonClick(object e, RoutedEventArgs s)
		{
			GetMainView().ShowSaveAsModelPopup();
		}

		public override void RefreshContent()
		{
			if (GetReportModel() != null)
			{
				GetReportModel().UpdatePopup();
				UpdateHeight();
			}
		}

		private void OpenInGallery()
		{
			bool? closed = GetGalleryView().ConfirmClose(false);

			// The gallery is opened when ConfirmClose returns true or null, and only false stops
			// it.
			if (closed != false)
			{
				GetGalleryView().SetSelection(null);
				GetGalleryView().ShowGallery();
			}
		}
	}
}

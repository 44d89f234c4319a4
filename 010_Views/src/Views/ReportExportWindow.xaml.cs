/*
 * Builds one PDF from a project's report tabs and saves it next to the project or under a custom
 * name. Each tab marked for the report is loaded into the preview, laid out and flushed with
 * DoEvents, and becomes one page only if the preview has objects. If no page results, no file is
 * written.
 */
using PdfSharp;
using PdfSharp.Pdf;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed partial class ReportExportWindow : Window
	{
		public ReportExportWindow()
		{
			InitializeComponent();
			this.Icon = global::AppServices.GetApplicationIcon();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.preview.UpdatePageLayout();
		}

		public void ExportToPdf(Project project)
		{
			WpfUtil.DoEvents();

			string outputFile = string.Empty;
			string customFileNameForPdfExport = project.UseCustomFileNameForPdfExport ? project.PdfExportFileName : string.Empty;
			if (project.UseCustomFileNameForPdfExport)
			{
				if (project.UseExpressionForPdfExportFileName)
				{
					bool isExpressionError;
					outputFile = global::ClipboardHelper.ProcessCustomPdfFileNameExpression(customFileNameForPdfExport, project, out isExpressionError);
					if (isExpressionError)
					{
						throw new Exception(WpfGui.ExpressionMessages.ExpressionValidationErrors);
					}
				}
				else
				{
					outputFile = ContractsUtil.GetFullPath(customFileNameForPdfExport, project.FilePath);
				}
				// A custom name resolved from an expression or relative to the project path gets
				// ".pdf" only if it lacks it. The default swaps the project's extension, e.g.
				// C:\a\b.proj becomes C:\a\b.pdf.
				outputFile = StringUtil.AppendIfNotEndsWith(outputFile, ".pdf", true);
			}
			else
			{
				string folder = System.IO.Path.GetDirectoryName(project.FilePath);
				string basename = System.IO.Path.GetFileNameWithoutExtension(project.FilePath);
				outputFile = System.IO.Path.Combine(folder, basename + ".pdf");
			}

			// Tabs are matched by name, so two tabs sharing a name are both included if either is
			// marked.
			var tabsToInclude = project.Tabs.Where(add => add.IncludeInReport).Select(e => e.Name).ToList();

			PdfDocument document = new PdfDocument();

			foreach (Tab tab in project.Tabs)
			{
				if (!tabsToInclude.Contains(tab.Name))
				{
					continue;
				}

				this.preview.SetReport(tab);
				global::ActionQueries.SaveCurrentTabToMetaDataset(tab);
				
				this.preview.SyncObjectViews();

				this.preview.UpdatePageLayout();
				WpfUtil.DoEvents();

				// The check follows layout and DoEvents so it sees the preview for this tab.
				if (this.preview.HasObjects())
				{
					PdfPage page = document.AddPage();
					page.Size = IconProvider.GetPdfPageSize(project.PageSetup);
					page.Orientation = IconProvider.GetPdfPageOrientation(project.PageSetup);
					this.preview.RenderToPdfPage(page, false);
				}
			}

			if (document.PageCount == 0)
			{
				return;
			}

			// An IOException triggers up to ten attempts 250 ms apart, with the last one rethrown.
			int maxAttempts = 10;
			for (int n = 1; n <= maxAttempts; n++)
			{
				try
				{
					if (File.Exists(outputFile))
					{
						File.Delete(outputFile);
					}
					document.Save(outputFile);
				}
				catch (IOException ioe)
				{
					if (n == maxAttempts)
					{
						throw ioe;
					}
					Thread.Sleep(250);
					continue;
				}
				break;
			}
		}
	}
}

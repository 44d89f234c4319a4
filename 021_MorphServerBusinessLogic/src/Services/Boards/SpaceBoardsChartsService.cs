/*
 * Produces a dataset for a single board chart. It loads a dataset file and finds the named chart
 * in either the file's own analysis view or a custom view sent with the request. It runs that
 * chart's definition over the file's fields and exports the result, with a single-chart view, into
 * an in-memory stream. GetChartDataset is the entry point and wraps the stream with content
 * metadata and a derived file name.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.Analysis;
using Morph.DataDrivers.Hibc;
using Morph.FSContracts;
using Morph.DataServices;
using Morph.Server.BusinessLogic.Boards;

#nullable enable

namespace Morph.Server.BusinessLogic.Services.Boards;

/// <summary>
/// Service for retrieving chart datasets for Boards Dashboard widgets.
/// This service provides specialized functionality for board charts,
/// executing chart definitions against datasets.
/// </summary>
public class SpaceBoardsChartsService : ISpaceBoardsChartsService
{
    /// <summary>
    /// Each call creates a new import driver bound to the request's token.
    /// </summary>
    private DatasetImportResult ReadDatasetFromFile(string filePath, CancellationToken token)
    {
        var driver = new DatasetImportDriver(token);
        return driver.LoadDatasetFromFile(filePath, true);
    }

    private AnalysisView GetAnalysisView(
        DatasetImportResult sourceDataset,
        BoardChartDatasetRequest request)
    {
        // When UseCustomAnalysisView is set, CustomAnalysisView is expected to hold XML that
        // parses into an AnalysisView.
        if (!request.UseCustomAnalysisView)
            return sourceDataset.AnalysisView;

        var analysisView = new AnalysisView();
        analysisView.Read(XElement.Parse(request.CustomAnalysisView!), false);
        return analysisView;
    }

    #nullable disable

    /// <summary>
    /// Executes the chart's configuration over the source fields and wraps the fields it produces
    /// in a new Dataset.
    /// </summary>
    private Dataset CalculateDatasetProjection(Field[] dataset, Morph.CSContracts.Charting.ChartCore chartDefinition,
        CancellationToken token)
    {
        chartDefinition.BuildColumnNameMappings();
        var config = chartDefinition.ToChartConfig();

        var result = Morph.DataServices.Charting.Execute(new Dataset(dataset), config, token);
        return new Dataset(result);
    }

    #nullable enable

    private Stream CreateChartDataset(
        DatasetImportResult sourceDataset,
        BoardChartDatasetRequest request,
        CancellationToken token)
    {
        var analysisView = GetAnalysisView(sourceDataset, request);
        // Matches the exact name and takes the first object with it. If that object is not an
        // AnalysisChart, the cast yields null and the request fails just as it would for a missing
        // name.
        var chart = analysisView.AnalysisObjects.FirstOrDefault(o =>
            o.Name == request.ChartName) as AnalysisChart;
        if (chart == null)
            throw new KeyNotFoundException("Chart not found");

        // Get refreshed dataset
        var chartData = CalculateDatasetProjection(sourceDataset.Fields, chart.Core, token);

        // Create analysis view from the chart
        var singleChartView = AnalysisView.ForSingleAnalysisObject(chart);

        // Generate output DSET
        var exportDriver = new DatasetExportDriver(
            chartData,
            singleChartView,
            DatasetEncryptionSetting.Disabled,
            null); // fileMetadata

        // On success the stream belongs to the caller; if the export throws, it is disposed here
        // before the exception is rethrown.
        var outputStream = new MemoryStream();
        try
        {
            exportDriver.ExportToStream(outputStream, token);
            return outputStream;
        }
        catch (System.Exception)
        {
            outputStream.Dispose();
            throw;
        }
    }

    /// <summary>
    /// For example, "sales.dset" becomes "sales (aggregated).dset", and a name with no extension
    /// simply gets the suffix.
    /// </summary>
    private static string GetAggregatedFileName(string sourceFilename)
    {
        string nameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFilename);
        string extension = Path.GetExtension(sourceFilename);
        return nameWithoutExtension + " (aggregated)" + extension;
    }

    public BoardChartDatasetResult GetChartDataset(BoardChartDatasetRequest request, CancellationToken token)
    {
        if (request == null)
            throw new ArgumentNullException(nameof(request));

        // Checked before the file is read, so an already-cancelled request does no I/O.
        token.ThrowIfCancellationRequested();

        var sourceDataset = ReadDatasetFromFile(request.DsetFilePath, token);
        var dataSetStream = CreateChartDataset(sourceDataset, request, token);

        // ContentLength is the length of the generated stream, while LastModified is read from the
        // source file after the export.
        return new BoardChartDatasetResult
        {
            DatasetStream = dataSetStream,
            ContentType = "application/octet-stream",
            ContentLength = dataSetStream.Length,
            FileName = GetAggregatedFileName(request.DsetFilePath),
            LastModified = System.IO.File.GetLastWriteTimeUtc(request.DsetFilePath)
        };
    }
}

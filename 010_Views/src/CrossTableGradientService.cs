/*
 * Computes the colour gradient range for one cross-table metric on a background task, then opens
 * the gradient dialog for it. ConfigureGradients stores the cross table and cancels any earlier
 * run. It shows a wait cursor and disables the owner while ComputeGradients runs, and restores
 * both whatever the outcome. CancelGradients cancels running work and clears GradientInfo on every
 * metric of the last configured table, so the next ConfigureGradients computes them again.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.CrossTableConfig;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.CrossTables;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Attributes;

/// <summary>
/// Back-end support for CrossTable cell coloring.
/// </summary>
internal sealed class CrossTableGradientService
{
    private CancellationTokenSource cts;
    private CrossTableCore crossTable;
    /// <summary>
    /// Configure <see cref="GradientInfo"/> for the crossTable instance.
    /// </summary>
    public async Task<bool> ConfigureGradients(CrossTableCore crossTable, CrossTableMetric metric, IDataset dataset, UIElement owner)
    {
        this.crossTable = crossTable;
        try
        {
            // Cancelling before cts is replaced keeps an earlier computation from running on after
            // a new one starts.
            cts?.Cancel();
            Mouse.OverrideCursor = Cursors.Wait;
            WpfUtil.EnableControls(false, owner);
            cts = new CancellationTokenSource();
            // Cancellation and every other exception are caught and ignored, so the dialog still
            // opens after a cancelled or failed computation.
            await TaskUtil.AddCancellationAndRun(() => ComputeGradients(crossTable, metric, dataset, cts.Token), cts.Token);
        }
        catch (OperationCanceledException) { }
        catch (Exception) { }
        finally
        {
            Mouse.OverrideCursor = null;
            WpfUtil.EnableControls(true, owner);
        }
        return Views.ColorGradientDialog.ShowGradientDialog(metric.BackgroundGradient, ResourceStrings.ResolveString(548595280), metric.GradientMinValue, metric.GradientMaxValue, OwnerWindow, Window.GetWindow(owner));
    }

    private static void ComputeGradients(CrossTableCore crossTable, CrossTableMetric metric, IDataset dataset, CancellationToken token)
    {
        // Computes only when no GradientInfo is cached, a dataset is given and the metric names a
        // column; otherwise the metric is left as it is.
        if (metric.GradientInfo == null && dataset != null && !string.IsNullOrEmpty(metric.ColumnName))
        {
            Metric m = new Metric(metric.ColumnName, CrossTableAnalysisControl.ToMetricAggregation(metric.Aggregation));
            var info = Morph.DataServices.CrossTable.CalculateGradientInfos(dataset, new[] { m }, crossTable.Column, crossTable.Rows.Names.ToArray(), token);
            if (CollectionUtil.IsListNullOrEmpty(info) == false)
            {
                // Only the first entry is kept, matching the single metric passed in.
                metric.GradientInfo = info[0];
            }
        }
    }

    private void ResetGradients()
    {
        if (crossTable != null)
        {
            foreach (CrossTableMetric i in crossTable.Metrics)
            {
                i.GradientInfo = null;
            }
        }
    }

    public static Location OwnerWindow { get; set; }
    public void CancelGradients()
    {
        cts?.Cancel();
        ResetGradients();
    }
}

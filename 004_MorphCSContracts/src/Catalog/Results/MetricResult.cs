/*
 * Holds a metric's definition: a value path, its zones, its thresholds and a format. Every field
 * starts as an empty string, an empty list or a new MetricFormatDefinition, so a fresh instance
 * never returns null. The setters store whatever they are given, including null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Morph.CSContracts.Catalog.Results;

/// <summary>
/// A KPI.
/// </summary>
[Description("A key performance indicator.")]
public class MetricResult : CatalogResultBase
{
    private string _valuePath = String.Empty;
    private List<CatalogMetricZone> _zones = new List<CatalogMetricZone>();
    private List<MetricThresholdDefinition> _thresholds = new List<MetricThresholdDefinition>();
    private MetricFormatDefinition _format = new MetricFormatDefinition();

    /// <summary>
    /// Initializes a new instance of the <see cref="MetricResult"/> class.
    /// </summary>
    public MetricResult()
    { }

    // ------------------ Properties ------------------

    public string ValuePath
    {
        get { return _valuePath; }
        set { _valuePath = value; }
    }

    /// <summary>
    /// The list is returned by reference, so callers add or remove zones in place instead of
    /// assigning a new list.
    /// </summary>
    public List<CatalogMetricZone> Zones
    {
        get { return _zones; }
        set { _zones = value; }
    }

    public List<MetricThresholdDefinition> Thresholds
    {
        get { return _thresholds; }
        set { _thresholds = value; }
    }

    public MetricFormatDefinition Format
    {
        get { return _format; }
        set { _format = value; }
    }


}

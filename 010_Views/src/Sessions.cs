/*
 * Holds view-side helper types for a table workspace canvas and for HTTPS settings. TableConnector
 * reads the canvas positions of two table controls and rebuilds the geometry of its two paths, a
 * bent line and an arrow head, each time CreateVisuals is called. TableDescriptor, NamedItem and
 * DialogOptions are small holders: an action label built from a table name, a name pair with an
 * optional tag, and a dialog's title, button set and resize choice. SslSettings keeps the
 * certificate-error policy, TLS flags and a fingerprint list, moves them to and from an SslOptions
 * XML element, copies and compares them, and turns them into an SslManagerConfiguration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.Workflow;
using Morph.Workflow.Workspace;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// Draws a connector line with an arrow head from the right edge of one workspace table to the left edge of another.
/// </summary>
internal sealed class TableConnector : ConnectorSelectorBase
{
    /// <summary>
    /// Table whose right edge starts the connector; set only in the constructor.
    /// </summary>
    private WorkspaceTableControl m_designerCanvasSessionFrom;
    /// <summary>
    /// Table whose left edge receives the arrow head.
    /// </summary>
    private WorkspaceTableControl m_designerCanvasSessionTo;

    /// <summary>
    /// CreateVisuals fills path indexes 0 and 1, so the base is given 2.
    /// </summary>
    public TableConnector(WorkspaceTableControl designerCanvasSessionFrom, WorkspaceTableControl designerCanvasSessionTo)
        : base(2)
    {
        SetFirstTable(designerCanvasSessionFrom);
        SetSecondTable(designerCanvasSessionTo);
    }

    public WorkspaceTableControl GetFirstTable()
    {
        return m_designerCanvasSessionFrom;
    }

    private void SetFirstTable(WorkspaceTableControl value)
    {
        m_designerCanvasSessionFrom = value;
    }

    public WorkspaceTableControl GetSecondTable()
    {
        return m_designerCanvasSessionTo;
    }

    private void SetSecondTable(WorkspaceTableControl value)
    {
        m_designerCanvasSessionTo = value;
    }

    public override void CreateVisuals()
    {
        // Canvas positions are truncated to whole numbers before the width is added; a first table
        // at left 100.7 with width 200 gives startX 300.
        double startX = (int)Canvas.GetLeft(GetFirstTable()) + GetFirstTable().Width;
        // The y coordinate sits ConnectorTop below the title bar, shifted up by half a unit; the
        // end uses the same formula, so both ends line up with their tables' connector rows.
        double startY = (int)Canvas.GetTop(GetFirstTable()) + GetFirstTable().TitleHeight + GetFirstTable().ConnectorTop - 0.5;

        // No width is added here, so the end lands on the second table's left edge.
        double endX = (int)Canvas.GetLeft(GetSecondTable());
        double endY = (int)Canvas.GetTop(GetSecondTable()) + GetSecondTable().TitleHeight + GetSecondTable().ConnectorTop - 0.5;

        // The line runs 25 units right from the start, then across to 25 units before the end,
        // then 25 units into the end; with start (300,50) and end (500,120) the points are
        // (300,50), (325,50), (475,120) and (500,120).
        Point point1 = new(startX, startY);
        Point point2 = new(startX + 25, startY);
        Point point3 = new(endX - 25, endY);
        Point point4 = new(endX, endY);

        var pathFigure = new PathFigure { StartPoint = point1 };
        pathFigure.Segments.Add(new LineSegment(point2, true));
        pathFigure.Segments.Add(new LineSegment(point3, true));
        pathFigure.Segments.Add(new LineSegment(point4, true));

        var pathGeometry = new PathGeometry();
        pathGeometry.Figures.Add(pathFigure);
        // Data is replaced rather than edited, so calling this again after the tables move redraws
        // the line from their new positions.
        GetPaths()[0].Data = pathGeometry;

        var triangle = new PathGeometry();
        // The arrow head figure is built around the end point, point4.
        triangle.Figures.Add(CreateRightArrowFigure(point4));
        GetPaths()[1].Data = triangle;
    }
}

internal sealed class TableDescriptor : TableGroupAction
{
    public TableDescriptor(Table table)
        : base(table)
    {
    }

    /// <summary>
    /// The label is a resolved resource string followed directly by the table name, with no
    /// separator added here.
    /// </summary>
    public override string Description => ResourceStrings.ResolveString(548437037) + table.Name;
}

internal sealed class NamedItem
{
    private string m_name;
    private string m_displayName;
    private object m_tag;

    /// <summary>
    /// Tag stays null when omitted; all three values can be changed later through the properties.
    /// </summary>
    public NamedItem(string name, string displayName, object tag = null)
    {
        m_name = name;
        m_displayName = displayName;
        m_tag = tag;
    }

    public string Name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    public string DisplayName
    {
        get { return m_displayName; }
        set { m_displayName = value; }
    }

    public object Tag
    {
        get { return m_tag; }
        set { m_tag = value; }
    }
}

internal sealed partial class DialogOptions
{
    private ButtonKind m_kind;
    private bool m_isResizable;
    private string m_title = string.Empty;

    /// <summary>
    /// Without withCancel the dialog gets only an Ok button; resizing stays off unless requested.
    /// </summary>
    public DialogOptions(string title, bool withCancel = false, bool isResizable = false)
    {
        Title = title;
        SetKind(withCancel ? ButtonKind.OkCancel : ButtonKind.Ok);
        SetResizable(isResizable);
    }

    public string Title
    {
        get { return m_title; }
        set { m_title = value; }
    }

    public ButtonKind GetKind()
    {
        return m_kind;
    }

    public void SetKind(ButtonKind value)
    {
        m_kind = value;
    }

    public bool IsResizable()
    {
        return m_isResizable;
    }

    public void SetResizable(bool value)
    {
        m_isResizable = value;
    }
}

/// <summary>
/// Describes how HTTPS certificate validity errors shall be handled. With thumbprint validation,
/// a list of expected certificate fingerprints (thumbprints) is kept as well.
/// </summary>
public sealed class SslSettings
{
    private InvalidSslCertificateHandling m_certificateHandling;
    /// <summary>
    /// Flags and fingerprint list start as new objects, so the getters return usable instances
    /// until a setter replaces them.
    /// </summary>
    private ReportOptions m_tlsFlags = new();
    private KeyValuePairList m_sslFingerprints = new();

    public SslSettings()
    {
    }

    public ReportOptions GetTlsFlags()
    {
        return m_tlsFlags;
    }

    public void SetTlsFlags(ReportOptions value)
    {
        m_tlsFlags = value;
    }

    public InvalidSslCertificateHandling GetCertificateHandling()
    {
        return m_certificateHandling;
    }

    public void SetCertificateHandling(InvalidSslCertificateHandling value)
    {
        m_certificateHandling = value;
    }

    public KeyValuePairList GetCustomEntries()
    {
        return m_sslFingerprints;
    }

    public void SetCustomEntries(KeyValuePairList value)
    {
        m_sslFingerprints = value;
    }

    /// <summary>
    /// A null element or a missing SslOptions child leaves every setting unchanged.
    /// </summary>
    public void ReadXml(XElement sslConfigurationElement)
    {
        if (sslConfigurationElement is null)
        {
            return;
        }

        XElement? ssl = sslConfigurationElement.Element("SslOptions");
        if (ssl is not null)
        {
            // The current handling is passed as the fallback value for this read.
            SetCertificateHandling(XmlUtil.GetXElementEnumValue(ssl, "InvalidSslCertificates", GetCertificateHandling()));
            GetTlsFlags().LoadFromXml(ssl);
            // This test uses the handling just read, so it has to come after that step.
            if (GetCertificateHandling() == InvalidSslCertificateHandling.PermitWhitelisted && ssl.Element("SslFingerprints") is not null)
            {
                GetCustomEntries().Read(ssl.Element("SslFingerprints"));
            }
        }
    }

    public void WriteXml(XElement sslConfigurationElement)
    {
        if (sslConfigurationElement is null)
        {
            return;
        }

        // Each call appends a new SslOptions child, so writing twice into one element leaves two
        // copies.
        XElement ssl = new XElement("SslOptions");
        sslConfigurationElement.Add(ssl);
        ssl.Add(new XElement("InvalidSslCertificates", GetCertificateHandling()));
        GetTlsFlags().SaveToXml(ssl);
        // Fingerprints are saved only under PermitWhitelisted and when the list has entries, the
        // same condition under which ReadXml loads them back.
        if ((GetCertificateHandling() == InvalidSslCertificateHandling.PermitWhitelisted) && !CollectionUtil.IsListNullOrEmpty(GetCustomEntries()))
        {
            ssl.Add(GetCustomEntries().Save("SslFingerprints"));
        }
    }

    public SslSettings Clone()
    {
        var clone = new SslSettings();
        // Flags and fingerprint list go through their own Clone methods instead of being assigned
        // directly.
        clone.SetTlsFlags(GetTlsFlags().Clone());
        clone.SetCertificateHandling(GetCertificateHandling());
        clone.SetCustomEntries(GetCustomEntries().Clone());
        return clone;
    }

    public bool IsEquivalentTo(SslSettings? value)
    {
        // Null compares false; SequenceEqual checks fingerprints in order, so the same pairs in a
        // different order count as different.
        return (value is not null) && GetTlsFlags().IsSameAs(value.GetTlsFlags()) && (GetCertificateHandling() == value.GetCertificateHandling()) && GetCustomEntries().SequenceEqual(value.GetCustomEntries(), new KeyValuePairComparer());
    }

    public SslManagerConfiguration ToManagerConfiguration()
    {
        var configuration = new SslProtocolsConfiguration();
        // The first, second and third flags map to SSL 3.0, TLS 1.0 and TLS 1.1 in that order.
        configuration.AllowSsl30 = GetTlsFlags().GetFirstFlag();
        configuration.AllowTls10 = GetTlsFlags().GetSecondFlag();
        configuration.AllowTls11 = GetTlsFlags().GetThirdFlag();
        // Fingerprints are passed on only under PermitWhitelisted, otherwise null; Select is
        // deferred, so the pairs are read from the list when the sequence is enumerated.
        IEnumerable<(string, string)>? fingerprints = GetCertificateHandling() == InvalidSslCertificateHandling.PermitWhitelisted ? GetCustomEntries().Select(kvp => (kvp.Key, kvp.Value)) : null;
        return new SslManagerConfiguration(configuration, GetCertificateHandling(), fingerprints);
    }
}

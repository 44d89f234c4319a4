using Morph.DataDrivers.GoogleApi.Analytics.Dto;

#nullable enable
namespace Morph.DataDrivers.GoogleApi.Analytics;

/// <summary>A Universal Analytics account with its properties (the account pickers show Name, then Properties).</summary>
public sealed class GaAccount
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public GaProperty[]? Properties { get; set; }
}

/// <summary>A web property of an account with its views (profiles).</summary>
public sealed class GaProperty
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public GaView[]? Views { get; set; }
}

/// <summary>A view (profile); its Id is the view id a connector keeps (ViewId) and GetData takes.</summary>
public sealed class GaView
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}

/// <summary>A segment the user can read.</summary>
public sealed class GaSegment
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}

/// <summary>A column of the Universal Analytics metadata: a metric or a dimension.</summary>
public sealed class GaColumn : GaColumnBase
{
    private readonly string uiName;
    private readonly bool isMetric;

    public GaColumn(string id, string uiName, bool isMetric)
    {
        this.Id = id;
        this.uiName = uiName;
        this.isMetric = isMetric;
    }

    public override string Id { get; set; }

    public override bool IsMetric => isMetric;

    public override bool IsDimension => !isMetric;

    // Shown as Ga4Column shows its columns: the readable name, then the id.
    public override string DisplayName => $"{uiName} ({Id})";
}

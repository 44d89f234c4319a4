namespace Morph.DataServices.Aux.DateTimeFormat;

/// <summary>
/// The outcome of DateTimeFormatDetector.DetectFormat.
/// </summary>
public enum FormatDetectionResult
{
    /// <summary>No single format reads the samples.</summary>
    Fail,
    /// <summary>A format was found, but another reading (day and month swapped, say) fits too.</summary>
    FailAmbiguous,
    /// <summary>One format was found and it parses the samples.</summary>
    Success
}

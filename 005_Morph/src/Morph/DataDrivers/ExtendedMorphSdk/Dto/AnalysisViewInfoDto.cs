namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// An analysis view as the server keeps it: the view's XML, sent as plain text.
    /// </summary>
    public class AnalysisViewInfoDto
    {
        public string AnalysisViewXml { get; set; }
    }
}

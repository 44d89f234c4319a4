using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors;

/// <summary>
/// Stands for a connector that an action names but that could not be resolved, so the project
/// documentation can list it with the reason instead of failing. It holds no settings of its own:
/// reading keeps nothing, and saving writes only what every connector writes.
/// </summary>
[DisplayName("Missing connector")]
[DataConnectorClass("Null", "Missing connector", "", false)]
public class NullDataConnector : DataConnectorBase
{
    private string _errorMessage = string.Empty;

    public NullDataConnector() { }

    public NullDataConnector(string name, string errorMessage)
    {
        Name = name;
        ErrorMessage = errorMessage;
    }

    /// <summary>
    /// Why the connector could not be resolved.
    /// </summary>
    public string ErrorMessage { get => _errorMessage; set => _errorMessage = value ?? string.Empty; }

    public override void Read(XElement data) { }

    public override DataConnectorBase Clone()
    {
        var r = Clone<NullDataConnector>(); r.ErrorMessage = ErrorMessage; return r;
    }

    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        subsection.Items.Add(new Paragraph(new ErrorText(ErrorMessage)));
    }
}

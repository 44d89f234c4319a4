namespace Morph.DataDrivers.RepositoryProviders.Model;

/// <summary>
/// Serialized representation of a connector stored in a connector repository.
/// </summary>
public sealed class SerializedConnectorData
{
    /// <summary>
    /// Left at zero until set, so zero marks data whose version was never assigned.
    /// </summary>
    private int projectVersion;
    private string name = string.Empty;
    /// <summary>
    /// Defaults to empty rather than null so the text can be read or measured without a null check
    /// until a setter assigns null.
    /// </summary>
    private string xmlValue = string.Empty;
    private string className = string.Empty;

    /// <summary>Gets or sets the connector name.</summary>
    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    /// <summary>Gets or sets the serialized XML representation of the connector configuration.</summary>
    public string XmlValue
    {
        get
        {
            return xmlValue;
        }
        set
        {
            xmlValue = value;
        }
    }

    /// <summary>Gets or sets the class of the connector.</summary>
    public string Class
    {
        get
        {
            return className;
        }
        set
        {
            className = value;
        }
    }

    /// <summary>Gets or sets the project version of the serialized connector.</summary>
    public int ProjectVersion
    {
        get
        {
            return projectVersion;
        }
        set
        {
            // No range check: zero, negative or any other version value is stored as given.
            projectVersion = value;
        }
    }
}

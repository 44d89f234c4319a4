using System;

namespace Morph.DataDrivers.RepositoryProviders.Model;

/// <summary>
/// Abstract base class for repository entities.
/// </summary>
public abstract class SqliteEntityBase
{
    /// <summary>
    /// Zero until assigned, so zero marks an entity without a stored key.
    /// </summary>
    private long id;
    /// <summary>
    /// Taken from the UTC clock at construction; anything assigned later is stored without any time
    /// zone conversion.
    /// </summary>
    private DateTime lastUpdated = DateTime.UtcNow;
    private string userName = string.Empty;

    /// <summary>Gets or sets the integer identity primary key of the entity.</summary>
    public long Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    /// <summary>Gets or sets the UTC timestamp of the most recent update to this entity.</summary>
    public DateTime LastUpdated
    {
        get
        {
            return lastUpdated;
        }
        set
        {
            lastUpdated = value;
        }
    }

    /// <summary>Gets or sets the user name of the person who last updated this entity.</summary>
    public string UserName
    {
        get
        {
            return userName;
        }
        set
        {
            userName = value;
        }
    }

    /// <summary>Initialises a new instance with the field defaults.</summary>
    protected SqliteEntityBase()
    {
    }
}

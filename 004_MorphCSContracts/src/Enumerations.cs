
namespace Morph.CSContracts
{
    /// <summary>
    /// Purpose: Database normally have a distinct, possibly database specific, set of data types which differs in there naming
    /// This is used in the normal DataConnectors to allow for database specific data type that cannot be mapped very well to other 
    /// databases.
    /// So far, this is mostly relevant to MS SQL Server (which has an abundance of data types, and is best described
    /// by using the internal database type system) 
    /// as well as Vertica (in order to be able to open Vertica projects and see table structures).
    /// </summary>
    public enum DbAdvancedColumnType
    {
        INT,
        BIGINT,
        DECIMAL,
        REAL,
        DOUBLE_PRECISION,
        CHAR,
        VARCHAR,
        NVARCHAR,
        DATE,
        DATETIME,
        DATETIME_SECONDARY,
        BOOLEAN,
        GUID
    }

    /// <summary>
    /// Used by OutputFileDefinition
    /// </summary>
    public enum ServerFileExistsAction
    {
        Overwrite,
        DoNothing,
        HaltProjectExecution
    }
}

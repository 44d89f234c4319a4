/*
 * Reports a cyclical dependency involving a named table, with a message built from two resource
 * fragments placed around the formatted table name.
 */
using Morph.CSContracts.Locations;
using Morph.CSContracts.Properties;

namespace Morph.CSContracts.Errors;

public class CyclicalDependencyError : Error
{
    #region Fields

    private string secondTableName = string.Empty;

    #endregion Fields

    #region Constructor

    public CyclicalDependencyError(
            string secondTableName)
        : base(GetMessage(secondTableName))
    {
        SecondTableName = secondTableName;
    }

    public CyclicalDependencyError(string secondTableName, Location location)
        : base(GetMessage(secondTableName), location)
    {
        SecondTableName = secondTableName;
    }

    #endregion Constructor

    #region Properties

    public string SecondTableName
    {
        get => secondTableName;
        set => secondTableName = value;
    }

    #endregion Properties

    #region Private Methods

    /// <summary>
    /// This method is static because it runs in the constructor initializer, before the instance
    /// exists. The message is computed once at construction, so setting SecondTableName later does
    /// not change the message.
    /// </summary>
    private static string GetMessage(string secondTableName)
    {
        return Resources.InvalidParentError
               + Util.ContractsUtil.TableName(secondTableName)
               + Resources.InvalidParentError2;
    }

    #endregion Private Methods
}

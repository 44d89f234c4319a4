namespace Morph.DataDrivers.Qvd;

using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.CSContracts;
using Morph.DataServices.Aux;

using System.Data.Common;
using System.Runtime.CompilerServices;
using Morph.CSContracts.Util;

public struct QvdExportDriverOptions
{
    public string ProjectFilePath;
    public string TableName;
    public FileExistsOptionWithRename FileExistsOption;
    public QvdExportDriverOptions(Morph.CSContracts.Actions.ExportQlikViewAction action, Morph.CSContracts.Parameters.ParameterCollection parameters)
    {
        ProjectFilePath = action.Project.FilePath;
        TableName = transformTableNameFromArguments(action, parameters);
        FileExistsOption = action.FileExistsOption;
    }

    /// <summary>
    /// Exports built this way never look at an existing file and always use Ignore.
    /// </summary>
    public QvdExportDriverOptions(string tableName, string projectPath)
    {
        ProjectFilePath = projectPath;
        TableName = transformTableNameFromArguments(tableName);
        FileExistsOption = FileExistsOptionWithRename.Ignore;
    }

    /// <summary>
    /// Brackets are stripped and the name is checked against a 32 limit; the message reports names
    /// starting with a number or containing special characters.
    /// </summary>
    private static string transformTableNameFromArguments(string aTableName)
    {
        return Sanitizer.sanitizeName(
            new char[] {'[',']'}, 
            "Table name is not correctly specified. Can't start with a number. Avoid special characters like brackets []",
            32,
            aTableName);
    }

    private static string transformTableNameFromArguments(ExportQlikViewAction a, Morph.CSContracts.Parameters.ParameterCollection c)
    {
        var sTableName = a.TableName.GetTextValue(c, a.FirstInput);
        // A blank or whitespace-only table name argument falls back to the action's table name
        // before sanitizing.
        return transformTableNameFromArguments(string.IsNullOrWhiteSpace(sTableName) ? a.Table.Name : sTableName);
    }
}

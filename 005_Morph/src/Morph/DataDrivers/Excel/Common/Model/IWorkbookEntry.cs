/*
 * Common shape of a workbook entry: a name, an optional position and a hidden flag.
 */
namespace Morph.DataDrivers.Excel.Common.Model;
public interface IWorkbookEntry
{
    string Name { get; }
    int? Position { get; }
    bool IsHidden { get; }
}

/*
 * Delegate for importing one file path asynchronously within a shared import context.
 */
namespace Morph.DataDrivers.Common.MultipleFilesImporter;

using System.Threading.Tasks;

public delegate Task<ImportResult> FileImporter(string filePath, ImportContext importContext);

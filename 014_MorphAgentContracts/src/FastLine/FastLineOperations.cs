/*
 * Names the FastLine operation kinds as string constants. Each value is produced by nameof from
 * its own field name, so renaming a field also changes the string it carries.
 */
namespace Morph.AgentContracts.FastLine;

public static class FastLineOperations
{
    public const string File = nameof(File);
    public const string RunSessionResult = nameof(RunSessionResult);
    public const string RunSessionResultWithPreview = nameof(RunSessionResultWithPreview);
    public const string PartialResult = nameof(PartialResult);
    public const string InputData = nameof(InputData);
    public const string BenchmarkUpload = nameof(BenchmarkUpload);
    public const string BenchmarkDownload = nameof(BenchmarkDownload);
    public const string CatalogResultDataset = nameof(CatalogResultDataset);
    public const string InputDatasetByTicket = nameof(InputDatasetByTicket);
}

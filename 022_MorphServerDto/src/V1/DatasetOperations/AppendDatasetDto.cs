/*
 * Settings for appending to a dataset: an append mode string and encryption options.
 */
namespace Morph.Server.Dto.V1.DatasetOperations
{
    public class AppendDatasetDto
    {
        public string AppendMode { get; set; }

        public EncryptionModeDto EncryptionMode { get; set; }
    }
}

/*
 * Pairs an encryption password with a list of column names.
 */
namespace Morph.Server.Dto.V1.DatasetOperations
{
    public class EncryptionModeDto
    {
        public string EncryptionPassword { get; set; }

        public string[] ColumnNames { get; set; }
    }
}

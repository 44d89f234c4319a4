using System.IO;
using SpssLib.SpssDataset;

namespace SpssLib.FileParser.Records
{
    public enum RecordType
    {
        /// <summary>
        /// These two are four-byte tag values, not small type numbers like the rest.
        /// </summary>
        HeaderRecord = 0x324C4624,
        EbcdicHeaderRecord = 0x5BC6D3F2,
        VariableRecord = 0x00000002,          // Records type 2: Defines variables
        ValueLabelRecord = 0x00000003,        // Records type 3: Defines value labels
        ValueLabelVariablesRecord = 0x00000004,   // Records type 4: Variables that the preceding value labels apply to
        DocumentRecord = 0x00000006,          // Records type 6: File documentation
        InfoRecord = 0x00000007,           // Records type 7: Integer/floating-point info
        /// <summary>
        /// End is decimal 999, unlike the hex values above.
        /// </summary>
        End = 999                // Records type 999: end of dictionary header
    }
}

/*
 * Wraps an array of run-session input records, empty rather than null on a new instance.
 */
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    [DataContract]
    public class RunSessionInputDataRecordsSetDto
    {
        [DataMember(Name = "records")]
        public RunSessionInputDataRecordDto[] Records { get; set; } = new RunSessionInputDataRecordDto[0];
    }
}

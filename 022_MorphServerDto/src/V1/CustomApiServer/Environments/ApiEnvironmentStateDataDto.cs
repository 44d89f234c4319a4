/*
 * Models an environment's state as a payload subtype that reports its own fixed Type string:
 * Operational carries nothing, while Error carries error entries built from one message or an
 * array of messages. Type is left out of the payload's JSON so the wrapper can write it
 * separately.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Morph.Server.Dto.V1.CustomApiServer.Environments;

public abstract class ApiEnvironmentStateDataDto
{
    public class Operational : ApiEnvironmentStateDataDto
    {
        public override string Type => "operational";
    }

    public class Error : ApiEnvironmentStateDataDto
    {
        public override string Type => "error";

        [JsonProperty("errors")]
        public ApiEnvironmentErrorDto[] Errors { get; set; } = new ApiEnvironmentErrorDto[0];

        public Error(string error)
        {
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            Errors = new[]
            {
                new ApiEnvironmentErrorDto
                {
                    ErrorText = error
                }
            };
        }

        public Error(string[] errors)
        {
            if (errors == null)
            {
                throw new ArgumentNullException(nameof(errors));
            }

            // Only the array itself is checked for null; a null element still becomes an entry
            // with null ErrorText, and an empty array gives no entries.
            Errors = errors.Select(x => new ApiEnvironmentErrorDto
            {
                ErrorText = x
            }).ToArray();
        }
    }

    [JsonIgnore]
    public abstract string Type { get; }
}

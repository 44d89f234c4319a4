using System.Globalization;

namespace Morph.Server.Sdk.Model.InternalModels
{
    /// <summary>
    /// The version of a space file as the server knows it (last change and size); sent as If-Match so that
    /// an upload fails when the file changed in between.
    /// </summary>
    public class ETag
    {
        public long LastUpdatedUnixTime { get; set; }

        public long Size { get; set; }

        public override string ToString()
        {
            return "\"" + LastUpdatedUnixTime.ToString(CultureInfo.InvariantCulture) + "-" + Size.ToString(CultureInfo.InvariantCulture) + "\"";
        }
    }
}

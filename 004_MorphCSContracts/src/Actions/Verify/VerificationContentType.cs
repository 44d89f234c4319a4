/*
 * Kinds of content a value can be verified against: email, JSON, XML, URL, US/Canada phone number
 * or GUID/UUID. Each kind carries a readable Description label.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Actions.Verify
{
    public enum VerificationContentType
    {
        [Description("Email")]
        Email = 0,
        [Description("JSON")]
        Json = 1,
        [Description("XML")]
        Xml = 2,
        [Description("URL")]
        Url = 3,

        [Description("US/Canada phone number")]
        UsCanadaPhoneNumber = 4,
        [Description("GUID/UUID")]
        Uuid = 5,
    }
}

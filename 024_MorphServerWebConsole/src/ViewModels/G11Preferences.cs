using Microsoft.AspNetCore.Http;
using Morph.Server.WebConsole.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Globalization;
using System.Linq;

namespace Morph.Server.WebConsole.ViewModels
{
    /// <summary>
    /// User specific global presentation preferences.
    /// </summary>
    public class G11Preferences
    {
        /// <summary>
        /// Time format in .NET pattern concepts.
        /// </summary>
        public string TimeFormat { get; set; }

        /// <summary>
        /// Date format in .NET pattern concepts.
        /// </summary>
        public string DateFormat { get; set; }

        /// <summary>
        /// Date time format in .NET pattern concepts.
        /// </summary>
        public string DateTimeFormat { get; set; }

        /// <summary>
        /// Gets the user global preferences for the request. The preferences are based on the configured culture.
        /// </summary>
        public static G11Preferences Current
        {
            get
            {
                 // Both patterns come from the request's current culture, so two users with
                 // different cultures get different formats.
                 var dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                 var timeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

                 // Upper-casing turns a pattern such as "M/d/yyyy" into "M/D/YYYY", which is no
                 // longer a .NET pattern; the output is aimed at the browser.
                 var result = new G11Preferences { DateFormat = dateFormat.ToUpper() };
                // Any capital H in the culture's short time pattern means a 24-hour clock, for
                // example "HH:mm" gives "HH:mm" and "h:mm tt" gives "hh:mm a".
                if (timeFormat.Contains("H"))
                {
                    result.TimeFormat = "HH:mm";
                }
                else
                {
                    result.TimeFormat = "hh:mm a";
                }

                // Always the date and the time joined by one space, for example "M/D/YYYY hh:mm
                // a".
                result.DateTimeFormat = result.DateFormat + " " +result.TimeFormat;

                return result;
            } 
        }

        /// <summary>
        /// Serializes the preferences in JSON format.
        /// </summary>
        /// <returns>A JSON string.</returns>
        public string AsJson()
        {
            // Camel casing gives the browser keys such as "dateFormat" rather than "DateFormat".
            var prefsJson = JsonConvert.SerializeObject(this, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver(), StringEscapeHandling = StringEscapeHandling.Default });
            // The JSON is escaped once more after serialization so it can be placed inside a
            // string value on the page.
            return prefsJson.EscapeStringValue();
        }
    }
}

/*
 * Sorts a request's initiator into desktop user, web user or API call by looking at its HTTP
 * headers. Evaluate tries the X-Client-Id header for known client markers, then falls back to
 * User-Agent. OverrideAsWebUser writes a web-client marker into the headers, so a later Evaluate
 * call reports a web user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Primitives;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.Auth
{
    /// <summary>
    /// Provides functionality for evaluating the Morph apps.
    /// </summary>
    public class RequestInitiatorTypeEvaluator : IRequestInitiatorTypeEvaluator
    {
        public InitiatorType Evaluate(IDictionary<string, StringValues> headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            // Only the first value of each header is examined.
            if (headers.TryGetValue("X-Client-Id", out var clientId))
            {
                var fclient = clientId.FirstOrDefault();
                if (fclient != null)
                {
                    // Markers are matched anywhere in the value, ignoring case, in this order, so
                    // a value holding both the desktop and web markers counts as Desktop.
                    if (fclient.IndexOf("TordaNix Desktop/", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        return InitiatorType.NewUser(new UserInitiatorDetail(InitiatorUserSubtype.Desktop));
                    }
                    if (fclient.IndexOf("TordaNix WebUI/", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        return InitiatorType.NewUser(new UserInitiatorDetail(InitiatorUserSubtype.Web));
                    }
                    if (fclient.IndexOf("TordaNix Server/", StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        // For the server marker the full header value is kept as the API call
                        // detail.
                        return InitiatorType.NewAPICall(new APICallInitiatorDetail(fclient));
                    }
                }
            }

            // Reached when X-Client-Id is missing, empty or holds no known marker, so the request
            // is treated as an API call.
            if (headers.TryGetValue("User-Agent", out var userAgent))
            {
                var fagent = userAgent.FirstOrDefault();
                if (fagent != null)
                {
                    return InitiatorType.NewAPICall(new APICallInitiatorDetail(fagent));
                }
            }

            // With neither header usable, the API call carries an empty detail.
            return InitiatorType.NewAPICall(new APICallInitiatorDetail(string.Empty));
        }

        /// <summary>
        /// Replaces any existing X-Client-Id, so Evaluate on these headers returns a Web user
        /// whatever the client sent.
        /// </summary>
        public static void OverrideAsWebUser(IDictionary<string, StringValues> headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException(nameof(headers));
            }

            headers["X-Client-Id"] = new StringValues("TordaNix WebUI/0.0.0.0");
        }
    }
}

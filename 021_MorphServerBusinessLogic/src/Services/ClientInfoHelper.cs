/*
 * Pulls a version number from the X-Client-Sdk or X-Client-Id request header, whose value is read
 * as "name/version". Each lookup fails softly: a missing header, a value without a slash or an
 * unparsable version gives false or None.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Primitives;
using Morph.FSContracts;
using Morph.FSContracts.LicensingTypes;
using Morph.Server.FSLogic.Interfaces;
using static Morph.FSContracts.OptionExt;

namespace Morph.Server.BusinessLogic.Services
{
    public static class ClientInfoHelper
    {
        /// <summary>
        /// Option form of the out-parameter overload below, for callers that work with F# options.
        /// </summary>
        public static Microsoft.FSharp.Core.FSharpOption<Version> TryGetClientSdkVersion(IDictionary<string, StringValues> headers)
        {
            Version version;
            if (!TryGetClientSdkVersion(headers, out version))
                return None<Version>();

            return Some(version);
        }

        public static bool TryGetClientSdkVersion(IDictionary<string, StringValues> headers, out Version version)
        {
            version = null;
            StringValues id;
            if (!headers.TryGetValue("X-Client-Sdk", out id))
                return false;

            // "Sdk/5.2.1" splits into "Sdk" and "5.2.1", giving version 5.2.1. "Sdk" alone has one
            // token and returns false, and any tokens after the second are ignored.
            string[] tokens = id.ToString().Split('/');
            if (tokens.Length < 2)
                return false;

            if (Version.TryParse(tokens[1], out version))
                return true;

            return false;
        }

        public static Microsoft.FSharp.Core.FSharpOption<Version> TryGetClientVersion(IDictionary<string, StringValues> headers)
        {
            StringValues id;
            if (!headers.TryGetValue("X-Client-Id", out id))
                return None<Version>();

            string[] tokens = id.ToString().Split('/');
            if (tokens.Length < 2)
                return None<Version>();

            Version version;
            if (!Version.TryParse(tokens[1], out version))
                return None<Version>();

            return Some(version);
        }
    }
}

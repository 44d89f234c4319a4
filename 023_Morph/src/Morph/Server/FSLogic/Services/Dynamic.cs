/*
 * Declares a serializable exception for obtaining a dynamic license token, which carries an
 * optional contact email. It also declares event arguments that carry a dashboard listing
 * response. Both expose internal fields through getter-only properties.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.DynamicLicenses;

namespace Morph.Server.FSLogic.Services
{
    [Serializable]
    [CompilationMappingAttribute(SourceConstructFlags.ObjectType)]
    public class DynamicLicenseTokenObtainException : DynamicLicenseException
    {
        /// <summary>
        /// An F# option, so a missing email is None rather than null and readers should check
        /// IsSome before Value.
        /// </summary>
        internal FSharpOption<string> contactEmail;

        public FSharpOption<string> ContactEmail
        {
            get
            {
                return this.contactEmail;
            }
        }
    }

    [Serializable]
    [CompilationMappingAttribute(SourceConstructFlags.ObjectType)]
    public class DashboardChangedEventArgs : EventArgs
    {
        internal ListAssignmentsResponse dashboard;

        public ListAssignmentsResponse Dashboard
        {
            get
            {
                return this.dashboard;
            }
        }
    }
}

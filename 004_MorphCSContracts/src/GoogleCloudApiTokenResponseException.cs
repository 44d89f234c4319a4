namespace Morph.CSContracts
{
    using System;
    using System.Runtime.CompilerServices;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.DataConnectors.Cloud;
    using Morph.CSContracts.DataConnectors.ComputeEngine;
    using Morph.CSContracts.DataConnectors.FakeDataConnector;
    using Morph.CSContracts.DataConnectors.LocalFile;
    using Morph.CSContracts.DataConnectors.LocalFolder;
    using Morph.CSContracts.DataConnectors.S3Bucket;
    using Morph.CSContracts.DataConnectors.ServiceProcess;
    using Morph.CSContracts.RuleConstraints;
    using Morph.DataServices.Aux;
    using Morph.FSContracts;

    #region Exceptions

    /// <summary>
    /// Wrapper around <see cref="Google.Apis.Auth.OAuth2.Responses.TokenResponseException"/>, for explicit catching by a filter because all of them are messed under a general mix of ArgumentExceptions and NullReferenceExceptions.
    /// </summary>
    internal sealed class GoogleCloudApiTokenResponseException : Exception
    {
        #region Construction and Destruction

        /// <summary>
        /// Ctor.
        /// </summary>
        public GoogleCloudApiTokenResponseException(Google.Apis.Auth.OAuth2.Responses.TokenResponseException inner)
            : base(Tags.GoogleCloudApi + inner.Error.ErrorDescription, inner)
        {
        }

        #endregion
    }
    #endregion Exceptions
}

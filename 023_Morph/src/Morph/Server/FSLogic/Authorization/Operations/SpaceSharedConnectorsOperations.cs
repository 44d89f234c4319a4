/*
 * Exposes one authorization requirement array, for CopyToClipboardConnector, through a getter that
 * fails via FailStaticInit until SpaceConnectorInitLevel is at least 1. The static constructor
 * touches SharedConnectorSetup first, so that type's static initialization has run before the
 * getter is read.
 */
namespace Morph.Server.FSLogic.Authorization.Operations
{
    using System;
    using System.Data.Common;
    using System.Text.Json;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using FSharp.Data.Sql;
    using Morph.Server.FSLogic;
    using Morph.Server.FSLogic.Models.AuthorizationModels;

    [Serializable()]
    [Microsoft.FSharp.Core.AbstractClassAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public abstract partial class SpaceSharedConnectorsOperations
    {
        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CopyToClipboardConnectorRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CopyToClipboardConnector
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // This class has only one gated field, so any level of 1 or more is enough; at the
                // default of 0 the call fails.
                if (SpaceSharedConnectorsOperations.SpaceConnectorInitLevel < 1)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SpaceSharedConnectorsOperations.CopyToClipboardConnectorRequirements;
            }
        }

        internal static int SpaceConnectorInitLevel;

        static SpaceSharedConnectorsOperations()
        {
            // Writing and then reading SharedConnectorInit touches SharedConnectorSetup, and the
            // discarded read keeps that access in place.
            App.Connectors.SharedConnectorSetup.SharedConnectorInit = 0;
            _ = App.Connectors.SharedConnectorSetup.SharedConnectorInit;
        }
    }
}

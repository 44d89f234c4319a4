/*
 * Exposes the authorization requirement arrays for seven shared-connector operations. Each array
 * sits in an internal field behind a getter that compares SpaceConnectorCrudInitLevel with the
 * getter's position, 1 to 7, and fails through FailStaticInit below it. This counter is separate
 * from SpaceConnectorInitLevel in SpaceSharedConnectorsOperations, so one class being readable
 * says nothing about the other. The static constructor touches SharedConnectorCrudSetup before any
 * getter runs.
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
    public abstract partial class SpaceSharedConnectorsCrudOperations
    {
        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ListConnectorsRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ListConnectors
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 1, so this fails while the level is still at its default of 0.
                if (SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel < 1)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SpaceSharedConnectorsCrudOperations.ListConnectorsRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CreateConnectorRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CreateConnector
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 2, so at level 1 ListConnectors returns but this getter fails.
                if (SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel < 2)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SpaceSharedConnectorsCrudOperations.CreateConnectorRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] DeleteConnectorRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] DeleteConnector
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 3 applies to DeleteConnectorRequirements, while UpdateConnector,
                // declared after it, needs level 4.
                if (SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel < 3)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SpaceSharedConnectorsCrudOperations.DeleteConnectorRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] UpdateConnectorRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] UpdateConnector
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 4, so a level of 3 leaves this getter and the three below it failing.
                if (SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel < 4)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SpaceSharedConnectorsCrudOperations.UpdateConnectorRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ConfigureBaseSettingsRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ConfigureBaseSettings
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 5, so at level 4 this is the first getter that still fails.
                if (SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel < 5)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SpaceSharedConnectorsCrudOperations.ConfigureBaseSettingsRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] AuthorizePerSpaceRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] AuthorizePerSpace
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 6, so AuthorizePerSpace becomes readable one step before
                // AuthorizePerUser.
                if (SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel < 6)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SpaceSharedConnectorsCrudOperations.AuthorizePerSpaceRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] AuthorizePerUserRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] AuthorizePerUser
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 7 is the last; only at level 7 or above do all seven getters return.
                if (SpaceSharedConnectorsCrudOperations.SpaceConnectorCrudInitLevel < 7)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SpaceSharedConnectorsCrudOperations.AuthorizePerUserRequirements;
            }
        }

        /// <summary>
        /// Defaults to 0. Because the checks are strict less-than, level n lets exactly the first n
        /// getters return; a level of 5, for example, opens ListConnectors through
        /// ConfigureBaseSettings.
        /// </summary>
        internal static int SpaceConnectorCrudInitLevel;

        static SpaceSharedConnectorsCrudOperations()
        {
            // Writing and then reading SharedConnectorCrudInit touches SharedConnectorCrudSetup,
            // so that type's static initialization runs before any member here is used; the read
            // itself is discarded.
            App.Connectors.SharedConnectorCrudSetup.SharedConnectorCrudInit = 0;
            _ = App.Connectors.SharedConnectorCrudSetup.SharedConnectorCrudInit;
        }
    }
}

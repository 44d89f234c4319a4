/*
 * Holds the authorization requirement arrays for web space, web task and orphan web task
 * operations, grouped into five abstract classes of static properties. Each class has its own init
 * stage counter. A property returns its backing array only once that counter has reached the
 * property's position in its class; otherwise FailStaticInit throws. Each static constructor
 * writes and then reads WebFeatureRegistrationMarker on
 * ComparisonHelpers.WebFeaturePolicyRegistrar. That access makes the runtime initialize the
 * registrar type before it completes.
 */
using System;
using System.Diagnostics;

using Microsoft.FSharp.Core;

using App.Connectors;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.Authorization.Operations
{
    using ComparisonHelpers = App.Connectors.ComparisonHelpers;

    /// <summary>
    /// The class is abstract and has only static members, so it cannot be instantiated. It serves
    /// purely as a container for the requirement sets of web space management.
    /// </summary>
    [Serializable]
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class WebSpaceManagementOperations
    {
        public static IAuthorizationRequirement[] RetrieveWebSpaceConfig
        {
            // DebuggerNonUserCode makes debuggers step over this guard instead of into it.
            [DebuggerNonUserCode]
            get
            {
                // Positions run from 1 to 5 in declaration order. With WebSpaceInitStage at 3,
                // this property, RemoveWebSpace and UpdateWebSpace return their arrays, while
                // UploadLogo and RemoveLogo throw.
                if (WebSpaceInitStage < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebSpaceManagementOperations.WebSpaceConfigRequirements;
            }
        }

        public static IAuthorizationRequirement[] RemoveWebSpace
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebSpaceInitStage < 2)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebSpaceManagementOperations.RemoveWebSpaceRequirements;
            }
        }

        public static IAuthorizationRequirement[] UpdateWebSpace
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebSpaceInitStage < 3)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebSpaceManagementOperations.UpdateWebSpaceRequirements;
            }
        }

        public static IAuthorizationRequirement[] UploadLogo
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebSpaceInitStage < 4)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebSpaceManagementOperations.UploadLogoRequirements;
            }
        }

        public static IAuthorizationRequirement[] RemoveLogo
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebSpaceInitStage < 5)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebSpaceManagementOperations.RemoveLogoRequirements;
            }
        }

        /// <summary>
        /// These are the backing arrays for the five properties above. Because they are internal,
        /// code in the assembly can read or assign them without the stage check. The properties
        /// return the same array object on every call, so changing an element affects every later
        /// caller.
        /// </summary>
        internal static IAuthorizationRequirement[] WebSpaceConfigRequirements;

        internal static IAuthorizationRequirement[] RemoveWebSpaceRequirements;

        internal static IAuthorizationRequirement[] UpdateWebSpaceRequirements;

        internal static IAuthorizationRequirement[] UploadLogoRequirements;

        internal static IAuthorizationRequirement[] RemoveLogoRequirements;

        /// <summary>
        /// Every class in this file has an identical constructor that sets the shared marker to 0
        /// and reads it back. The read value is discarded, so the lasting effects are that the
        /// marker holds 0 and the registrar type has been initialized.
        /// </summary>
        static WebSpaceManagementOperations()
        {
            ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker = 0;
            _ = ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker;
        }

        /// <summary>
        /// Like any static int, this starts at 0. Until something raises it, every property of this
        /// class throws.
        /// </summary>
        internal static int WebSpaceInitStage;
    }
    /// <summary>
    /// Follows the same pattern for listing and creating web tasks, with two stages. ListAll needs
    /// WebTaskInitStage to be at least 1, and CreateWebTask needs at least 2.
    /// </summary>
    [Serializable]
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class WebTaskOperations
    {
        public static IAuthorizationRequirement[] ListAll
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebTaskInitStage < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebTaskOperations.ListAllWebTasksRequirements;
            }
        }

        /// <summary>
        /// With WebTaskInitStage at 1, ListAll already returns, but this property still throws.
        /// </summary>
        public static IAuthorizationRequirement[] CreateWebTask
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebTaskInitStage < 2)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebTaskOperations.CreateWebTaskRequirements;
            }
        }

        internal static IAuthorizationRequirement[] ListAllWebTasksRequirements;

        internal static IAuthorizationRequirement[] CreateWebTaskRequirements;

        /// <summary>
        /// All five constructors reset the same shared marker to 0. So whichever of these classes
        /// is touched first, and in any order, the marker ends up at 0.
        /// </summary>
        static WebTaskOperations()
        {
            ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker = 0;
            _ = ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker;
        }

        /// <summary>
        /// This counter belongs to this class alone; raising it has no effect on the other classes'
        /// properties.
        /// </summary>
        internal static int WebTaskInitStage;
    }
    /// <summary>
    /// Holds the requirement sets for acting on one existing web task. The stages are Retrieve 1,
    /// Remove 2, Update 3 and Sync 4. A counter at 2 lets Retrieve and Remove through, but makes
    /// Update and Sync throw.
    /// </summary>
    [Serializable]
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class WebTaskManagementOperations
    {
        public static IAuthorizationRequirement[] Retrieve
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebTaskManagementInitStage < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebTaskManagementOperations.RetrieveWebTaskRequirements;
            }
        }

        public static IAuthorizationRequirement[] Remove
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebTaskManagementInitStage < 2)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebTaskManagementOperations.RemoveWebTaskRequirements;
            }
        }

        public static IAuthorizationRequirement[] Update
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebTaskManagementInitStage < 3)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebTaskManagementOperations.UpdateWebTaskRequirements;
            }
        }

        /// <summary>
        /// Sync is last in declaration order, so it needs the counter at 4, which is this class's
        /// highest stage.
        /// </summary>
        public static IAuthorizationRequirement[] Sync
        {
            [DebuggerNonUserCode]
            get
            {
                if (WebTaskManagementInitStage < 4)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.WebTaskManagementOperations.SyncWebTaskRequirements;
            }
        }

        internal static IAuthorizationRequirement[] RetrieveWebTaskRequirements;

        internal static IAuthorizationRequirement[] RemoveWebTaskRequirements;

        internal static IAuthorizationRequirement[] UpdateWebTaskRequirements;

        internal static IAuthorizationRequirement[] SyncWebTaskRequirements;

        static WebTaskManagementOperations()
        {
            ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker = 0;
            _ = ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker;
        }

        /// <summary>
        /// This counter is separate from WebTaskInitStage. Raising that one does nothing for the
        /// properties here.
        /// </summary>
        internal static int WebTaskManagementInitStage;
    }
    /// <summary>
    /// A single-property class for listing orphan web tasks. ListAll throws while
    /// OrphanWebTaskInitStage is 0, and returns its array from 1 upward.
    /// </summary>
    [Serializable]
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class OrphanWebTaskOperations
    {
        /// <summary>
        /// This shares the name ListAll with WebTaskOperations.ListAll. The class name is what
        /// tells the two requirement sets apart.
        /// </summary>
        public static IAuthorizationRequirement[] ListAll
        {
            [DebuggerNonUserCode]
            get
            {
                if (OrphanWebTaskInitStage < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.OrphanWebTaskOperations.ListAllOrphanWebTaskRequirements;
            }
        }

        internal static IAuthorizationRequirement[] ListAllOrphanWebTaskRequirements;

        static OrphanWebTaskOperations()
        {
            ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker = 0;
            _ = ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker;
        }

        internal static int OrphanWebTaskInitStage;
    }
    /// <summary>
    /// Holds the requirement set for removing an orphan web task. It is guarded the same way, and
    /// needs OrphanWebTaskManagementInitStage to be at least 1.
    /// </summary>
    [Serializable]
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class OrphanWebTaskManagementOperations
    {
        public static IAuthorizationRequirement[] RemoveOrphanWebTask
        {
            [DebuggerNonUserCode]
            get
            {
                if (OrphanWebTaskManagementInitStage < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.OrphanWebTaskManagementOperations.RemoveOrphanWebTaskRequirements;
            }
        }

        internal static IAuthorizationRequirement[] RemoveOrphanWebTaskRequirements;

        static OrphanWebTaskManagementOperations()
        {
            ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker = 0;
            _ = ComparisonHelpers.WebFeaturePolicyRegistrar.WebFeatureRegistrationMarker;
        }

        /// <summary>
        /// This counter is independent of OrphanWebTaskInitStage, so listing orphan tasks can be
        /// ready while removing them still throws.
        /// </summary>
        internal static int OrphanWebTaskManagementInitStage;
    }
}

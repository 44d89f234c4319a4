/*
 * Publishes the authorization requirement arrays for nine file and directory operations. Each
 * array is stored in an internal field and read through a getter gated by SftpInitLevel.
 * Thresholds run in declaration order, from 1 for CreateDirectory to 9 for RenameFile, so the
 * level counts how many fields, from the top, may be read. Below its threshold a getter fails
 * through FailStaticInit. The static constructor touches SftpServerSetup first, so that type's
 * static initialization has run before any getter is used.
 */
namespace Morph.Server.FSLogic.Authorization.Operations
{
    using System;
    using System.Data.Common;
    using System.Text.Json;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using Morph.Server.FSLogic;
    using Morph.Server.FSLogic.Models.AuthorizationModels;

    [Serializable()]
    [Microsoft.FSharp.Core.AbstractClassAttribute()]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public abstract partial class SftpServerOperations
    {
        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CreateDirectoryRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CreateDirectory
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 1; at level 0 every getter in this class fails.
                if (SftpServerOperations.SftpInitLevel < 1)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SftpServerOperations.CreateDirectoryRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] DeleteDirectoryRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] DeleteDirectory
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 2, so this becomes readable at the same level as CreateDirectory or
                // later, never earlier.
                if (SftpServerOperations.SftpInitLevel < 2)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SftpServerOperations.DeleteDirectoryRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] RenameDirectoryRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] RenameDirectory
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 3, so at level 2 this fails while the two getters above it return.
                if (SftpServerOperations.SftpInitLevel < 3)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SftpServerOperations.RenameDirectoryRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ListFileAndDirectoriesRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] ListFileAndDirectories
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 4, so at level 3 this is the first getter that still fails.
                if (SftpServerOperations.SftpInitLevel < 4)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SftpServerOperations.ListFileAndDirectoriesRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] DeleteFileRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] DeleteFile
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 5, so at level 4 DeleteFile fails while the four getters above it
                // return.
                if (SftpServerOperations.SftpInitLevel < 5)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SftpServerOperations.DeleteFileRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CreateFileRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] CreateFile
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 6, one above DeleteFile; the order follows declaration, not the kind
                // of operation.
                if (SftpServerOperations.SftpInitLevel < 6)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SftpServerOperations.CreateFileRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] UploadedFileRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] UploadedFile
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 7, so at level 6 this is the first getter still failing.
                if (SftpServerOperations.SftpInitLevel < 7)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SftpServerOperations.UploadedFileRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] RetrieveFileRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] RetrieveFile
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 8; once this passes, only RenameFile remains gated.
                if (SftpServerOperations.SftpInitLevel < 8)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SftpServerOperations.RetrieveFileRequirements;
            }
        }

        internal static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] RenameFileRequirements;

        public static Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement[] RenameFile
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                // Threshold 9 is the highest here, so at level 8 this is the only getter that
                // still fails.
                if (SftpServerOperations.SftpInitLevel < 9)
                {
                    Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return SftpServerOperations.RenameFileRequirements;
            }
        }

        /// <summary>
        /// Counts up to 9. Every getter compares against it with a strict less-than, so level n
        /// lets exactly the first n getters return.
        /// </summary>
        internal static int SftpInitLevel;

        static SftpServerOperations()
        {
            // Writing and then reading SftpServerInit touches SftpServerSetup, so its static
            // initialization runs before any member of this class is first used.
            App.Connectors.SftpServerSetup.SftpServerInit = 0;
            _ = App.Connectors.SftpServerSetup.SftpServerInit;
        }
    }
}

/*
 * Exposes, for each issue and board operation, the array of authorization requirements a caller
 * must meet, as static getters over fields of the same partial classes. Each class's static
 * constructor runs once, before its first static member is used, and sets a connector setup value
 * to zero, then reads it back.
 */
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.FSLogic.Authorization.Operations {
    public abstract partial class IssuesOperations {
        internal static int IssuesInitStage;

        /// <summary>
        /// Returns the stored array reference, not a copy, so every caller gets the same instance;
        /// each getter below works this way.
        /// </summary>
        public static IAuthorizationRequirement[] IssuesList { get { return IssuesListRequirements; } }

        public static IAuthorizationRequirement[] IssuesCreate { get { return IssuesCreateRequirements; } }

        public static IAuthorizationRequirement[] IssuesArchive { get { return IssuesArchiveRequirements; } }

        public static IAuthorizationRequirement[] IssuesRestore { get { return IssuesRestoreRequirements; } }

        public static IAuthorizationRequirement[] IssuesModify { get { return IssuesModifyRequirements; } }

        public static IAuthorizationRequirement[] IssuesSnooze { get { return IssuesSnoozeRequirements; } }      

        public static IAuthorizationRequirement[] IssuesForward { get { return IssuesForwardRequirements; } }

        public static IAuthorizationRequirement[] IssuesDelete { get { return IssuesDeleteRequirements; } }

        public static IAuthorizationRequirement[] IssuesGetSettings { get { return IssuesGetSettingsRequirements; } }

        public static IAuthorizationRequirement[] IssuesSetSettings { get { return IssuesSetSettingsRequirements; } }

        /// <summary>
        /// Runs before the first property read, so the setup value is assigned before any
        /// requirement array is returned.
        /// </summary>
        static IssuesOperations() {
            App.Connectors.IssuesSetup.IssuesInit = 0;
            _ = App.Connectors.IssuesSetup.IssuesInit;
        }
    }

    public abstract partial class BoardsOperations {
        internal static int BoardsInitStage;

        public static IAuthorizationRequirement[] BoardsList { get { return BoardsListRequirements; } }

        public static IAuthorizationRequirement[] BoardsCreate { get { return BoardsCreateRequirements; } }

        public static IAuthorizationRequirement[] BoardsDelete { get { return BoardsDeleteRequirements; } }

        public static IAuthorizationRequirement[] BoardsEdit { get { return BoardsEditRequirements; } }

        /// <summary>
        /// Same order as in IssuesOperations, but on the boards setup value.
        /// </summary>
        static BoardsOperations() {
            App.Connectors.BoardsSetup.BoardsInit = 0;
            _ = App.Connectors.BoardsSetup.BoardsInit;
        }
    }
}

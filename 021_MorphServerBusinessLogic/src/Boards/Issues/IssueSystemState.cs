using System;
using System.Linq;

namespace Morph.Server.BusinessLogic.Boards.Issues {
    #region Issue states

    /// <summary>
    /// Represents automation state of the issue, which drives the challenging UI.
    /// There are 3 reserved and fully managed by the server states: Archived, Snoozed, and Active.
    /// These states cannot be removed from user customization. The server automation logic
    /// revolves around these 3 states, but the user has full control over (what's the value of) these states.
    /// All states respect the contract, meaning there is always exactly one state, i.e. they are never null or empty, because the server
    /// sets them by default, unless client overrides them. If missing, server will set them to factory defaults.
    /// </summary>
    public abstract class IssueSystemState {

        /// <summary>
        /// Reserved 'class names' for states.
        /// In C#, the state name is by convention written with 'State', but not in the front end (for legacy reasons).
        /// </summary>
        public static class ReservedNames {
            /// <summary>
            /// Snoozed means that the issue is (cleverly) hidden out of sight for a while.
            /// An optional revival date is computed, or explicitly set by the user.
            /// </summary>
            public static readonly string Snoozed = "SnoozedState";

            /// <summary>
            /// Some issues are active. An optional automatic archival date is computed, or explicitly set by the user.
            /// </summary>
            public static readonly string Active = "ActiveState";

            /// <summary>
            /// Arguably not needed (always same), but useful to complete the picture.
            /// Archival happens as a result of no engagement with the issue for some time, and is probably disruptive to the user.
            /// </summary>
            public static readonly string Archived = "ArchivedState";
        }

        /// <summary>
        /// The user can set both a date (some time toda), or set a time that is at least one hour away into the future (not today).
        /// Periodic automted revival logic excludes events that occur less than 15 minutes from now.
        /// </summary>
        public class SnoozedState : IssueSystemState {
            /// <summary>
            /// Null means no revival date has been computed or set.
            /// </summary>
            public DateTime? RevivalDateUTC { get; set; }

            /// <summary>
            /// Returns the state name for the runtime type.
            /// </summary>
            public override string Name {
                // Name is fixed per runtime type, so it drops the "State" suffix used in
                // ReservedNames.
                get { return "Snoozed"; }
            }
        }

        /// <summary>
        /// Periodic automted archival logic excludes events that occur less than 15 minutes from now.
        /// </summary>
        public class ActiveState : IssueSystemState {
            /// <summary>
            /// Null means no automatic archival is scheduled.
            /// </summary>
            public DateTime? AutoArchiveDateUTC { get; set; }

            /// <summary>
            /// Returns the state name for the runtime type.
            /// </summary>
            public override string Name {
                get { return "Active"; }
            }
        }

        /// <summary>
        /// This is arguably not needed as a separate class (always same), but useful to complete the picture.
        /// Archival happens as a result of no engagement with the issue for some time,
        /// and is probably disruptive to the user, hence there is no way to automatically undo it.
        /// </summary>
        public class ArchivedState : IssueSystemState {

            /// <summary>
            /// Returns the state name for the runtime type.
            /// </summary>
            public override string Name {
                // Archived carries no dates, so the name is the whole state.
                get { return "Archived"; }
            }
        }
        #endregion

        /// <summary>
        /// Derived class runtime type determine the "class name" for the state.
        /// Use logic in this base class to check state type.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Returns true when the other instance is of the same "valid" system state,
        /// for example 'SnoozedState' vs 'SnoozedState', 'ActiveState' vs 'ActiveState', etc.
        /// </summary>
        public bool IsSameSystemStateType(IssueSystemState? other) {
            // A null other never matches, even though this instance always has a type.
            if (other is null) {
                return false;
            }

            // Compares exact runtime types, so a subclass of ActiveState would not count as the
            // same state; property values such as dates are ignored.
            return GetType() == other.GetType();
        }
    }
}

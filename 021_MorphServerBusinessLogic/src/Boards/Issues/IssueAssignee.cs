    using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Boards.Issues {
    
    /// <summary>
    /// A human actor that can be looked up in the registered user store.
    /// Issues can have 0 or 1 assignees.
    /// </summary>
    public class IssueAssignee {

        /// <summary>
        /// Assignee id.
        /// </summary>
        public UserId? Id { get; set; }

        /// <summary>
        /// Assignee user name. This value is populated only for read operations, and ignored for write ops.
        /// </summary>
        public string? UserName { get; set; }

        /// <summary>
        /// True when the assignee is not a member of the space, or the user account is invalid for some reason (e.g. external IdP).
        /// This flag is used to hint on this scenario to the user client.
        ///
        /// Note, the logic must *never* prohibit setting invalid assignees because of external reasons,
        /// and the logical clock is not advanced when such updates happen, and no events are emitted for the update either.
        /// </summary>
        public bool IsMissingOrInvalid { get; set; } = false;

        /// <summary>
        /// Returns <see cref="IssueAssignee"/> with unassigned state.
        /// </summary>
        public static IssueAssignee None {
            get {
                // Each read builds a new instance, so callers may mutate the result without
                // affecting other unassigned issues.
                return new IssueAssignee {
                    Id = null,
                    UserName = null,
                    IsMissingOrInvalid = false,
                };
            }
        }

        /// <summary>
        /// Constructs a new instance of <see cref="IssueAssignee"/> with no user name,
        /// meaning user name will not be updated if used for write.
        /// </summary>
        public static IssueAssignee FromOptionalUserId(UserId? userId) {
            // A null id maps to None, so the result always has IsMissingOrInvalid false and no
            // user name.
            if (userId is null) {
                return None;
            }

            // UserName stays null so a write through this instance leaves the stored user name
            // untouched.
            return new IssueAssignee {
                Id = userId,
                UserName = null,
                IsMissingOrInvalid = false
            };
        }

        /// <summary>
        /// Represents the current assignee, or None.
        /// User name is not populated.
        /// </summary>
        public static IssueAssignee FromUserIdString(string? userId) {
            // Null, empty or unparsable text all yield None rather than an exception.
            var parsedIdOrNull = UserId.FromStringOrNull(userId);
            if (parsedIdOrNull is null) {
                return None;
            }

            return new IssueAssignee {
                Id = parsedIdOrNull,
                IsMissingOrInvalid = false
            };
        }

        /// <summary>
        /// Id as a string.
        /// </summary>
        public string? ToUserIdString() {
            // Returns null for None, which round-trips through FromUserIdString back to None.
            return Id?.AsString();
        }

        /// <summary>
        /// Checks if this model instance represents not-None, i.e. has id set.
        /// </summary>
        public bool IsSome() {
            // Only Id decides assignment; UserName and IsMissingOrInvalid are ignored here.
            return Id is not null;
        }

        /// <summary>
        /// Represents the assignee as read from the registered user store.
        /// </summary>
        public static IssueAssignee FullValid(UserId assignedToId, string userNameValue) {
            return new IssueAssignee {
                Id = assignedToId,
                UserName = userNameValue,
                IsMissingOrInvalid = false,
            };
        }

        /// <summary>
        /// Represents the assignee as read from the registered user, but could not be found.
        /// </summary>
        public static IssueAssignee MissingOrInvalid(UserId assignedToId) {
            // The id is kept so the client can still show who was assigned while flagging that the
            // user could not be resolved.
            return new IssueAssignee {
                Id = assignedToId,
                IsMissingOrInvalid = true
            };
        }
    }
}

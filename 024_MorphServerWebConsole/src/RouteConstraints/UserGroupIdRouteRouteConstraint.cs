/*
 * Route constraint that checks a route value against the user_group_id notation.
 */
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.RouteConstraints;

public class UserGroupIdRouteRouteConstraint() : IdNotationConstraint(IdNotationConstants.user_group_id)
;

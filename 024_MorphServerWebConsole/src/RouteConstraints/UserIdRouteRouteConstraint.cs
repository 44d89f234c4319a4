/*
 * Route constraint that checks a route value against the user_id notation.
 */
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.RouteConstraints;

public class UserIdRouteRouteConstraint() : IdNotationConstraint(IdNotationConstants.user_id)
;

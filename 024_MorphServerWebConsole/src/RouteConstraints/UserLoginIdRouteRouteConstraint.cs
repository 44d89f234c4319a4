/*
 * Route constraint that checks a route value against the user_login_id notation.
 */
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.RouteConstraints;

public class UserLoginIdRouteRouteConstraint() : IdNotationConstraint(IdNotationConstants.user_login_id)
;

/*
 * Route constraint that checks a route value against the role_id notation.
 */
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.RouteConstraints;

public class RoleIdRouteRouteConstraint() : IdNotationConstraint(IdNotationConstants.role_id)
;

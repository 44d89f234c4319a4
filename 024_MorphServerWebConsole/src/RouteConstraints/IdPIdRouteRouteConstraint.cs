/*
 * Route constraint that checks a route value against the identity_provider_id notation.
 */
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.RouteConstraints;

public class IdPIdRouteRouteConstraint() : IdNotationConstraint(IdNotationConstants.identity_provider_id)
;

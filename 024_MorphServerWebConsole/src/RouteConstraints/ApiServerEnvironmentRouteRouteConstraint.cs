/*
 * Route constraint that checks a route value against the api_environment_id notation.
 */
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.RouteConstraints;

public class ApiServerEnvironmentRouteRouteConstraint() : IdNotationConstraint(IdNotationConstants.api_environment_id)
	;

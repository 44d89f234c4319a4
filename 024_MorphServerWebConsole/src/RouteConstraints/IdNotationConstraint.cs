/*
 * Base route constraint: a route value matches when the first item returned by
 * IdNotationGenerator.Normalize, for that value and the notation chosen by the derived class, is
 * true.
 */
using System;
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.RouteConstraints;

public abstract class IdNotationConstraint : IRouteConstraint
{
	public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
	{
		if (routeKey == null)
		{
			throw new ArgumentNullException(nameof(routeKey));
		}

		if (values == null)
		{
			throw new ArgumentNullException(nameof(values));
		}

		// A missing or null value never matches. Other values are turned into invariant-culture
		// strings first, so numbers format the same under any culture.
		if (values.TryGetValue(routeKey, out object value) && value != null)
		{
			return IdNotationGenerator.Normalize(Convert.ToString(value, CultureInfo.InvariantCulture), _idNotationConstant).Item1;
		}

		return false;
	}

	protected IdNotationConstraint(IdNotation idNotationConstant)
	{
		_idNotationConstant = idNotationConstant;
	}

	private readonly IdNotation _idNotationConstant;
}

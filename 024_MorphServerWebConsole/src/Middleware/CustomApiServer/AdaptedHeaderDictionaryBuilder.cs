/*
 * Copies incoming headers into a new case-insensitive dictionary, leaves out each header that
 * ExcludedRequestHeaders maps to true, and wraps the copy in an AdaptedHeaderDictionary.
 */
using System;
using System.Collections.Generic;
using Conf = Morph.Server.FSLogic.Models.CustomApiServer.ApiServerHeaders;
using Microsoft.Extensions.Primitives;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer;

public static class AdaptedHeaderDictionaryBuilder
{
    static IReadOnlyDictionary<string, bool>  _excludedValues = Conf.ExcludedRequestHeaders;
    public static IAdaptedHeaderDictionary Build(IDictionary<string, StringValues> headerDictionary) 
	{
		if (headerDictionary == null) {
			throw new ArgumentNullException(nameof(headerDictionary));
		}

		var adaptedHeaderDictionary = new Dictionary<string, StringValues>(StringComparer.InvariantCultureIgnoreCase);
		foreach (var header in headerDictionary) {
			// A header is kept when the table lacks it or maps it to false.
			if (!_excludedValues.TryGetValue(header.Key, out var skipValue) || !skipValue) {
				adaptedHeaderDictionary[header.Key] = header.Value;
			}
		}
		return new AdaptedHeaderDictionary(adaptedHeaderDictionary);
	}
}

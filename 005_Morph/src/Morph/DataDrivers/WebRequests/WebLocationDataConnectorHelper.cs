/*
 * Resolves an action's web location definition into a WebLocationDataConnector. A DataConnector
 * definition takes the connector passed in by the caller. A BaseUrl definition builds a new
 * connector whose base URL is the definition's text value, evaluated against the module parameters
 * and the action's first input. Any other definition type throws the invalid-configuration
 * exception. The three BuildFrom overloads differ only in the action type they unpack.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.FSContracts;
using Microsoft.FSharp.Core;
using System;

namespace Morph.DataDrivers.WebRequests;

public static class WebLocationDataConnectorHelper
{
    /// <summary>
    /// Accepts only BaseUrl definitions; a DataConnector definition throws here as well, because no
    /// connector is supplied.
    /// </summary>
    public static WebLocationDataConnector BuildFromActionBaseUrl(Morph.CSContracts.Actions.WebLocationDefinition definition, ParameterCollection parameterCollection, MetaDataset metaDataset)
    {
        if (definition.Type == WebLocationType.BaseUrl)
        {
            return new WebLocationDataConnector
            {
                BaseUrl = definition.BaseUrl.GetTextValue(parameterCollection, metaDataset)
            };
        }
        else
        {
            throw new Exception(Morph.DataDrivers.Properties.Resources.WebInvalidLocationConfiguration);
        }
    }

    private static WebLocationDataConnector InternalBuild(FSharpOption<WebLocationDataConnector> webLocationDataConnector,
        Morph.CSContracts.Actions.WebLocationDefinition definition,
        ParameterCollection parameterCollection,
        MetaDataset metaDataset)
    {
        if (definition == null)
        {
            throw new ArgumentNullException(nameof(definition));
        }

        if (definition.Type == WebLocationType.DataConnector)
        {
            // Hands back the supplied connector unchanged. When the option holds none, the
            // fallback lambda throws an ArgumentNullException without a parameter name.
            return OptionExt.Match<WebLocationDataConnector, WebLocationDataConnector>(webLocationDataConnector, c => c, () => throw new ArgumentNullException());
        }
        else if (definition.Type == WebLocationType.BaseUrl)
        {
            // The base URL text is evaluated now, so it reflects the parameter values and metadata
            // current at build time.
            return new WebLocationDataConnector
            {
                BaseUrl = definition.BaseUrl.GetTextValue(parameterCollection, metaDataset)
            };
        }
        else
        {
            throw new Exception(Morph.DataDrivers.Properties.Resources.WebInvalidLocationConfiguration);
        }
    }

    public static WebLocationDataConnector BuildFrom(ImportWebApiAction action, FSharpOption<WebLocationDataConnector> webLocationDataConnector)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        // The action's first input serves as the metadata against which the base URL text is
        // evaluated.
        return InternalBuild(webLocationDataConnector, action.WebLocationDefinition, action.Module.Parameters, action.FirstInput);
    }
    public static WebLocationDataConnector BuildFrom(WebRequestAction action, FSharpOption<WebLocationDataConnector> webLocationDataConnector)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        return InternalBuild(webLocationDataConnector, action.WebLocationDefinition, action.Module.Parameters, action.FirstInput);
    }

    public static WebLocationDataConnector BuildFrom(IterateWebRequestAction action, FSharpOption<WebLocationDataConnector> webLocationDataConnector)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        return InternalBuild(webLocationDataConnector, action.WebLocationDefinition, action.Module.Parameters, action.FirstInput);
    }
}

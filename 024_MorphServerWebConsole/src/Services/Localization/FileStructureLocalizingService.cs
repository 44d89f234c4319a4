/*
 * Loads a JSON resource through the current context's resource manager, caches its text in a
 * WorkspaceJsonElementsHolder and returns it as JSON. For workspace-preferences requests each
 * string leaf is swapped for a per-user localized value, and strings that had none are registered
 * and stored with their originals. SubstituteJsonElementInMemory drives this: HandleJsonCached
 * parses the cached text, TreeLocaleKeysProcessin walks the object tree and builds path keys, and
 * ChangeLocalization replaces each leaf. The holder is the shared state; it is filled on a
 * successful load and emptied only by Cleanup.
 */
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.FSResources;
using System.Text.Json;
using System.Text.Json.Serialization;
using Morph.AgentContracts;
using Microsoft.AspNetCore.Http.Extensions;
using Morph.Server.BusinessLogic.Logging;


namespace Morph.Server.WebConsole.Services.Localization;


/// <summary>
/// Holds the raw text of one loaded resource; IsCacheExists compares against the same string.Empty
/// that the constructor and Cleanup assign.
/// </summary>
public class WorkspaceJsonElementsHolder
{
    public WorkspaceJsonElementsHolder( )
    {
        CachedJsons = string.Empty;
    }
    /// <summary>
    /// Json Element content holder
    /// </summary>
    internal string CachedJsons
    {
        get;
        set;
    }

    public bool IsCacheExists( )
    {
        return CachedJsons != string.Empty;
    }

    public void Cleanup( )
    {
        CachedJsons = string.Empty;
    }
}

public class FileStructureLocalizingService
{

    public FileStructureLocalizingService( WorkspaceJsonElementsHolder jsonsCachedHolder ,
                                           IAdvancedLogger loggerService,
                                           ICurrentContext currentContext,
                                           IHttpContextAccessor httpCtxAccessor)
    {
        this._jasnsCachedHolder = jsonsCachedHolder;
        this._loggerService =     loggerService;
        this._currentContext =    currentContext; 
        this._httpCtxAccessor =   httpCtxAccessor;

    }
    /// <summary>
    /// Returns 200 with JSON, 204 when the resource cannot be resolved or loaded, or 400 when the
    /// holder already has text, so after one successful load every later call gets 400 until
    /// Cleanup runs.
    /// </summary>
    public async Task< IActionResult > SubstituteJsonElementInMemory( FTPPath path, InitiatorContext ? context )
    {
        try
        {
            if ( ! _jasnsCachedHolder.IsCacheExists() )
            {
                ResourceHandle? handle;
        
                try
                {
                    handle = await _currentContext.ResourceManager.ResolveHandleAsync( path, context );
                }
                catch( Exception ex )
                {
                    // The failure is logged and answered with 204, and the holder stays empty.
                    _loggerService.LogError( "Error retrieving localization data" );

                    return new StatusCodeResult( StatusCodes.Status204NoContent );
                }

                if ( handle != null && handle.Result == ResourceHandleResult.Success )
                {
                    using var contentReader = (StreamReader)await handle.GetContentReaderAsync();
                    string strResponse = await contentReader.ReadToEndAsync();
                    // The text is cached before any parsing, so a later parse failure still leaves
                    // the holder filled.
                    _jasnsCachedHolder.CachedJsons = strResponse;
                    

                    // This is a substring match on the encoded path and query, so it also matches
                    // when the marker sits in the query string or inside a longer path.
                    var evalfunc = 
                        _httpCtxAccessor.HttpContext.Request.GetEncodedPathAndQuery().Contains( "/api/workspace/preferences" );

                    if ( evalfunc )
                    {
                        try
                        {
                            var elch = HandleJsonCached();

                            ContentResult cres= constructOkResponse(elch, "application/json");

                            return cres;                            
                        }
                        catch (Exception ex)
                        {
                             _loggerService.LogError( $"Error setting localized preferences from json file: {ex}" );

                            return new BadRequestObjectResult( $"Failed to get json file {path} from server resources or parse localized preferences," );
                        }

                    }
                    else
                    {

                        // Any JSON root (object, array or plain value) is returned as parsed.
                        ContentResult cres = new ContentResult
                        {
                            Content = JsonNode.Parse( _jasnsCachedHolder.CachedJsons )?.ToJsonString() ?? "null",
                            StatusCode = StatusCodes.Status200OK,
                            ContentType = "application/json"
                        };
                        return cres;
                    }

                }
                
                return new StatusCodeResult( StatusCodes.Status204NoContent );
                
            }
            else
            {
                return new BadRequestObjectResult( $"No json file {path} from server resources" );
            }
        }
        catch( Exception ex )
        {
            throw;
        }
    }

    public JsonObject HandleJsonCached()
    {
        try
        {

            // Clone on a string returns the same instance; the parse below builds its own node
            // tree from it.
            var locElCach = _jasnsCachedHolder.CachedJsons.Clone();
            // CurrentLocalization must implement IUserGlobalLocalizableProvider, or the as cast
            // yields null and the next call throws.
            var globlocProvider = _currentContext.InitiatorContext.CurrentLocalization as IUserGlobalLocalizableProvider;
            var fileLocProvider = globlocProvider.GetUserFileLocProvider();


            // JsonObject.Parse is JsonNode.Parse, so any root parses, and the as cast turns a
            // non-object root into null.
            var inOutJson = JsonObject.Parse( locElCach as string ) as JsonObject;
            var dictLocalized = new Dictionary<string, string>();
            TreeLocaleKeysProcessin(inOutJson, (key, value) => ChangeLocalization( fileLocProvider, dictLocalized, key, value));
            // Holds only strings that had no localized value, keyed by path with their original
            // text.
            fileLocProvider.StoreHashedLocalizationStrings(dictLocalized);
            return inOutJson;
        }
        catch( Exception ex )
        {
            throw;
        }
    }

    /// <summary>
    /// Keys are plain concatenations onto the parent path: root "title" becomes "/title", and
    /// "label" inside "menu" becomes "/menulabel". Only string leaves reach the callback; numbers,
    /// booleans and nulls are left as they are.
    /// </summary>
    public void TreeLocaleKeysProcessin(JsonObject currentTreeNode, Action<string,JsonNode> changeNodeContext, string path = "/")
        {
        foreach (var nodeKeyValue in currentTreeNode.ToList())
        {
            var cpath = $"{path}{nodeKeyValue.Key}";
            if( nodeKeyValue.Value is JsonValue jsonValue && jsonValue.TryGetValue<string>( out var stringValue ) )
            {
                changeNodeContext( cpath, jsonValue );
            }
            else if ( nodeKeyValue.Value is JsonObject currentJsonObject )
            {
                TreeLocaleKeysProcessin( currentJsonObject, changeNodeContext, cpath );
            }
            else if ( nodeKeyValue.Value is JsonArray currentJsonArray )
            {
                // Object elements of an array are walked with the array's own path and no index,
                // so they all produce the same keys; strings placed directly in an array are not
                // visited.
                foreach (var nodeElement in currentJsonArray)
                {
                    if( nodeElement is JsonObject currentJsonObject2 )
                    {
                            TreeLocaleKeysProcessin( currentJsonObject2, changeNodeContext, cpath );
                    }
                }
            }
        }
    }

    public void ChangeLocalization(IUserFileLocProvider userFilLocProvider, Dictionary<string,string> dictLocalized, string key,JsonNode node)
    {   
        // An empty localized value counts the same as none: "Save" with no stored value is
        // recorded in dictLocalized, registered, and the node becomes whatever
        // RegisterLocalizedValue returns.
        var locValue =  userFilLocProvider.GetLocalizedValue( key );
        if( string.IsNullOrEmpty( locValue) )
        {
            string originStr = node.ToString();
            // The indexer overwrites, so when a key repeats through an array, the last original
            // text is the one kept.
            dictLocalized[key] = originStr;
            string locStr = userFilLocProvider.RegisterLocalizedValue( key,  originStr );
            // ReplaceWith swaps the node in its parent; the caller walks a snapshot of that
            // parent.
            node.ReplaceWith( locStr );
        }
        else
        {
            node.ReplaceWith( locValue );
        }
    }

    ContentResult constructOkResponse( JsonObject? jsonForResponse, string contentType_ )
    {
        // ToJsonString with default options writes compact JSON without indentation.
        var j_response = jsonForResponse.ToJsonString();

        ContentResult content = new ContentResult();

        content.Content = j_response;
        content.StatusCode = StatusCodes.Status200OK;
        content.ContentType = contentType_;

        return content;
    }

    private WorkspaceJsonElementsHolder? _jasnsCachedHolder;

    private IAdvancedLogger? _loggerService;


    private ICurrentContext? _currentContext;

    private IHttpContextAccessor? _httpCtxAccessor;
}

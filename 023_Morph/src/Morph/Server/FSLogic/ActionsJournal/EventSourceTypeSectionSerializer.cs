/*
 * Maps each EventSourceType case to a SerializedEventSourceSection made of a fixed type label and
 * an identity string taken from that case's fields. Serialize does this with a single switch
 * expression, then passes the pair through DataOrFailIfAnyPropertyIsNull before returning it.
 * System gets an empty identity, and so does an Issue whose _slug is null (F# None).
 * LocalExecution, FileAction, SftpAction and any unmatched case throw instead of producing a
 * section.
 */
namespace Morph.Server.FSLogic.ActionsJournal
{
  using System;
  using Morph.Server.FSLogic.Models;

  public static class EventSourceTypeSectionSerializer
  {
    /// <summary>
    /// Some identities are composed rather than copied. An APIEndpoint with method GET and urlPath
    /// "/orders" yields "GET /orders", and without a method just "/orders". A SqlQuery with
    /// querybook "Sales" and query "Totals" yields "Sales / Totals". RegularTask, WebTask and
    /// ODataEndpoint identities come from calling ToString on the _id of the id held by that case.
    /// </summary>
    public static SerializedEventSourceSection Serialize(EventSourceType source)
    {
      // Ensure the discriminated union EventSourceType is fully covered with pattern matching
      // to create a type and identity pair
      SerializedEventSourceSection result = source switch
      {
        EventSourceType.RegularTask regularTask =>
          new SerializedEventSourceSection("RegularTask", regularTask._id.ToString()),
        EventSourceType.Catalog catalog =>
          new SerializedEventSourceSection("Catalog", catalog._fqn),
        EventSourceType.Issue issue =>
          new SerializedEventSourceSection("Issue", issue._slug != null ? issue._slug.Value : string.Empty),
        EventSourceType.Board board =>
          new SerializedEventSourceSection("Board", board._boardName),
        EventSourceType.ProjectFile fsProjectFile =>
          new SerializedEventSourceSection("ProjectFile", fsProjectFile._projectFilePath),
        EventSourceType.System =>
          new SerializedEventSourceSection("System", string.Empty),
        EventSourceType.Connector connector =>
          new SerializedEventSourceSection("Connector", connector._connectorName),
        EventSourceType.File file =>
          new SerializedEventSourceSection("File", file._filePath),
        EventSourceType.Folder folder =>
          new SerializedEventSourceSection("Folder", folder._folderPath),
        EventSourceType.Repository repository =>
          new SerializedEventSourceSection("Repository", repository._repositoryPath),
        EventSourceType.GatewayEndpoint gatewayEndpoint =>
          new SerializedEventSourceSection("GatewayEndpoint", gatewayEndpoint._endpointId),
        EventSourceType.Gateway gateway =>
          new SerializedEventSourceSection("Gateway", gateway._tenantId),
        EventSourceType.APIEndpoint apiEndpoint =>
          new SerializedEventSourceSection(
            "APIEndpoint", apiEndpoint._httpMethod != null ?
                           $"{apiEndpoint._httpMethod.Value} {apiEndpoint._endpointDefinition.urlPath}" :
                           apiEndpoint._endpointDefinition.urlPath
          ),
        EventSourceType.WebTask apiWebTask =>
          new SerializedEventSourceSection("WebTask", apiWebTask._webTaskId._id.ToString()),
        EventSourceType.SqlQuery sqlQuery =>
          new SerializedEventSourceSection("SqlQuery", $"{sqlQuery._querybookName} / {sqlQuery._queryName}"),
        EventSourceType.LocalExecution localExecution => throw new Exception("not supported"),
        EventSourceType.FileAction fileAction => throw new Exception("not supported"),
        EventSourceType.SftpAction sftpAction => throw new Exception("not supported"),
        EventSourceType.ODataEndpoint oDataEndpoint =>
          new SerializedEventSourceSection("ODataEndpoint", oDataEndpoint._endpointDefinition.endpointId._id.ToString()),
        _ => throw new Exception("Unknown eventSource type")
      };

      // Every case above either builds a section or throws, so result is always assigned when this
      // line runs.
      return result.DataOrFailIfAnyPropertyIsNull();
    }
  }
}

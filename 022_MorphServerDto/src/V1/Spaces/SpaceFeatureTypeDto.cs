namespace Morph.Server.Dto.V1.Spaces;

public enum SpaceFeatureTypeDto
{
    DataCatalog,
    ApiServer,
    WebPages,
    SpaceTasks,
    WebFiles,
    SftpServer,
    WebAutomation,
    Exports,
    Diagrams,
    Observers,
    Notebooks,
    AccessControl,
    Datasources
}

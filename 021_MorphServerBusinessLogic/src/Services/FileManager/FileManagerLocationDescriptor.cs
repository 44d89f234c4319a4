namespace Morph.Server.BusinessLogic.Services.FileManager;

/// <summary>
/// Описатель места положения 
/// </summary>
public abstract class FileManagerLocationDescriptor
{
    /// <summary>
    /// A private constructor means the nested classes are the only subclasses, so the set of cases
    /// is closed.
    /// </summary>
    private FileManagerLocationDescriptor()
    {
    }

    /// <summary>
    /// Данные извлекаются из подключения
    /// </summary>
    public sealed class ConnectorBased : FileManagerLocationDescriptor
    {
        public ConnectorBased()
        {
        }
    }

    public sealed class PublicFolder : FileManagerLocationDescriptor
    {
        public PublicFolder()
        {
        }
    }
}

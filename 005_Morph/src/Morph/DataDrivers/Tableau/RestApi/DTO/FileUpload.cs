/*
 * Reads the upload session id and file size from an upload reply element, keeping both as strings;
 * a missing attribute throws NullReferenceException.
 */
using System.Xml.Linq;

namespace Morph.DataDrivers.Tableau.RestApi.DTO;

public struct FileUpload
{
    public string UploadSessionId;
    public string FileSize;

    public static FileUpload Parse(XElement e)
    {
        FileUpload u;
        u.UploadSessionId = e.Attribute("uploadSessionId").Value;
        u.FileSize = e.Attribute("fileSize").Value;
        return u;
    }
}

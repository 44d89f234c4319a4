/*
 * A file transfer session bound to a SharePoint command driver, handing that driver to the base
 * session.
 */
using Morph.DataDrivers.SharePoint;

namespace Morph.DataDrivers.FileTransfer.Models;

public class SharePointFileTransferSession(SharePointCommandDriver driver) : FileTransferSession(driver);

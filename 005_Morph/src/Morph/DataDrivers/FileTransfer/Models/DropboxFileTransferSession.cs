/*
 * A file transfer session bound to a Dropbox driver, handing that driver to the base session.
 */
using Morph.DataDrivers.Dropbox;

namespace Morph.DataDrivers.FileTransfer.Models;

public class DropboxFileTransferSession(DropboxDriver driver) : FileTransferSession(driver);

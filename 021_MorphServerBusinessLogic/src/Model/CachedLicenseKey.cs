/*
 * Holds a license key file's path, raw bytes and last write time, together with the client-facing
 * license result resolved from its LicenseContext.
 */
using System;
using Morph.Engine.Licensing;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

namespace Morph.Server.BusinessLogic.Model
{
    public class CachedLicenseKey
    {
        public string KeyFilePath { get; private set;  }
        public byte[] Content { get; private set;  }
        public DateTime LastWriteTimeUtc { get; private set; }

        public LicenseResultForClients LicenseResult { get; private set; }

        public LicenseContext LicenseContext { get; private set; }


        public CachedLicenseKey(string keyFilePath, DateTime lastWriteTimeUtc, byte[] content, LicenseContext licenseContext)
        {
            this.KeyFilePath = keyFilePath;
            this.LastWriteTimeUtc = lastWriteTimeUtc;
            // A null content is stored as an empty array, so Content is never null.
            this.Content = content?? new byte[0];
            this.LicenseContext = licenseContext ?? throw new ArgumentNullException(nameof(licenseContext));
            LicenseResult = LicensingModule.ResolveLicenseForClients(licenseContext);
        }


        public void Revalidate()
        {
            // Recomputes the result from the stored context only; the path, bytes and write time
            // are not reread.
            this.LicenseResult = LicensingModule.ResolveLicenseForClients(LicenseContext);
        }
    }
}

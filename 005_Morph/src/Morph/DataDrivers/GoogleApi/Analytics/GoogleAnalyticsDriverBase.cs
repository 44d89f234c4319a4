using System;

namespace Morph.DataDrivers.GoogleApi.Analytics
{

    // Represents a driver of a particular technology/data source type
    public abstract class GoogleAnalyticsDriverBase : IDisposable
    {
        // Disposes of the resources (other than memory) used by the driver
        public abstract void Dispose();
    }
}

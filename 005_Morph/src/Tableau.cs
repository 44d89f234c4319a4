/*
 * Owns one native Tableau connection handle: the constructor creates it, each public method calls
 * one native function on it, and any result other than success becomes a TableauException carrying
 * the native last error message. Close releases the handle at most once, and Dispose and the
 * finalizer both route through it.
 */
using System;
internal sealed class ExtractHandle : System.IDisposable
{
    /// <summary>
    /// A failing native close is ignored here, since nothing can handle it on the finalizer thread.
    /// </summary>
    ~ExtractHandle()
    {
        try
        {
            Close();
        }
        catch (Morph.DataDrivers.Tableau.ExtractApi.TableauException)
        {
        }
    }
    public ExtractHandle()
    {
        // A failed create throws from the constructor, so no usable instance is returned.
        int result = TableauNativeApi.ConnectionCreate(out _extraction);
        if (result != TableauResultCodes.Success)
        {
            throw new Morph.DataDrivers.Tableau.ExtractApi.TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.LastErrorMessage());
        }
    }
    public void Dispose()
    {
        Close();
    }
    public void Close()
    {
        if (_extraction != System.IntPtr.Zero)
        {
            int result = TableauNativeApi.ConnectionClose(_extraction);
            // The handle is cleared before the result is checked, so a failing close is not
            // retried and any later Close, Dispose or finalizer call does nothing.
            _extraction = System.IntPtr.Zero;
            if (result != TableauResultCodes.Success)
            {
                throw new Morph.DataDrivers.Tableau.ExtractApi.TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.LastErrorMessage());
            }
        }
    }
    public void SetPropertyText(string name, string version)
    {
        // Passes name and version to the native proxy credentials call.
        int result = TableauNativeApi.SetProxyCredentials(_extraction, name, version);
        if (result != TableauResultCodes.Success)
        {
            throw new Morph.DataDrivers.Tableau.ExtractApi.TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.LastErrorMessage());
        }
    }
    public void AddTextRow(string name, string version, string locale, string lc)
    {
        int result = TableauNativeApi.ConnectToServer(_extraction, name, version, locale, lc);
        if (result != TableauResultCodes.Success)
        {
            throw new Morph.DataDrivers.Tableau.ExtractApi.TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.LastErrorMessage());
        }
    }
    public void SetPropertyFlag(string name, string version, string locale, bool lc)
    {
        // The bool lc is forwarded as the last argument of the native publish call.
        int result = TableauNativeApi.PublishExtract(_extraction, name, version, locale, lc);
        if (result != TableauResultCodes.Success)
        {
            throw new Morph.DataDrivers.Tableau.ExtractApi.TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.LastErrorMessage());
        }
    }
    public void Commit()
    {
        // Disconnecting keeps the handle, so Close is still needed to release it.
        int result = TableauNativeApi.Disconnect(_extraction);
        if (result != TableauResultCodes.Success)
        {
            throw new Morph.DataDrivers.Tableau.ExtractApi.TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.LastErrorMessage());
        }
    }
    private nint _extraction = System.IntPtr.Zero;
}

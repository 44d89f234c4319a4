using System;
/// <summary>
/// One named entry whose raw value is the name, a space, then a range expression.
/// </summary>
internal struct ConfigEntry
{
    public string name;
    public bool isEnabled;
    public string rawValue;
    public ConfigEntry(string name, bool isEnabled, string rawValue)
    {
        this.name = name;
        this.isEnabled = isEnabled;
        this.rawValue = rawValue;
    }
    /// <summary>
    /// Splits at the first space: the part before it is unquoted into the name, the rest has all
    /// spaces removed and becomes the range. Returns false with both outputs null when there is no
    /// space.
    /// </summary>
    public bool TryParseEntry(out string entryName, out CellRange2 range)
    {
        range = null;
        entryName = null;
        int idx = rawValue.IndexOf(' ');
        if (idx == -1)
        {
            return false;
        }
        entryName = SheetHelper.UnquoteValue(rawValue.Substring(0, idx));
        var csEx = rawValue.Substring(idx + 1).Replace(" ", string.Empty);
        range = new CellRange2(csEx);
        return true;
    }
}
/// <summary>
/// Owns one native connection handle. Close is idempotent because the handle is zeroed before the
/// result is checked, so Dispose, Close and the finalizer can all run without closing twice.
/// </summary>
internal sealed class ExtractHandle : System.IDisposable
{
    /// <summary>
    /// A failing native close throws here too, even on the finalizer thread.
    /// </summary>
    ~ExtractHandle()
    {
        Close();
    }
    public ExtractHandle()
    {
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
            // Cleared before the check so a failed close is never retried on the same handle.
            _extraction = System.IntPtr.Zero;
            if (result != TableauResultCodes.Success)
            {
                throw new Morph.DataDrivers.Tableau.ExtractApi.TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.LastErrorMessage());
            }
        }
    }
    public void SetPropertyText(string name, string version)
    {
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
        int result = TableauNativeApi.PublishExtract(_extraction, name, version, locale, lc);
        if (result != TableauResultCodes.Success)
        {
            throw new Morph.DataDrivers.Tableau.ExtractApi.TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.LastErrorMessage());
        }
    }
    public void Commit()
    {
        int result = TableauNativeApi.Disconnect(_extraction);
        if (result != TableauResultCodes.Success)
        {
            throw new Morph.DataDrivers.Tableau.ExtractApi.TableauException(NativeEnumMapper.NativeToResult(result), TableauResultCodes.LastErrorMessage());
        }
    }
    /// <summary>
    /// Zero means no open connection; Close treats it as already closed.
    /// </summary>
    private nint _extraction = System.IntPtr.Zero;
}

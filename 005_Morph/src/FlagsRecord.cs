/*
 * Record subclass that, once ReadBody is called, reads a 16-bit flags value from the payload and
 * sets the extension flag when a second 16-bit value equals 1025. The parameterless constructor
 * stamps type code 430 for building new records.
 */
using System;
using System.IO;

internal sealed class FlagsRecord : BiffRecord
{
    private ushort _flags;

    private bool _hasExtension;

    public FlagsRecord(BiffRecord root) : base(root)
    {
    }

    public FlagsRecord()
    {
        SetTypeCode(430);
    }

    public ushort GetFlags()
    {
        return this._flags;
    }

    private void SetFlags(ushort flags)
    {
        this._flags = flags;
    }

    public bool GetHasExtension()
    {
        return this._hasExtension;
    }

    private void SetHasExtension(bool hasExtension)
    {
        this._hasExtension = hasExtension;
    }

    public override void ReadBody()
    {
        MemoryStream memoryStream = new MemoryStream(GetPayload());
        try
        {
            BinaryReader binaryReader = new BinaryReader(memoryStream);
            try
            {
                SetFlags(binaryReader.ReadUInt16());

                // The second value is read only when the recorded size is at least 4, because &&
                // short-circuits the read; shorter payloads leave the extension flag false.
                SetHasExtension(GetSize() >= 4 && binaryReader.ReadUInt16() == 1025);
            }
            finally
            {
                binaryReader.Dispose();
            }
        }
        finally
        {
            memoryStream.Dispose();
        }
    }
}

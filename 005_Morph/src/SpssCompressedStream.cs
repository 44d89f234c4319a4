/*
 * Exposes SPSS bytecode-compressed case data as a forward-only, read-only stream of 8-byte values.
 * readDataInfo reads one 8-byte control block and expands its codes into _sections. Read hands
 * these sections out, either whole for aligned 8-byte reads or byte by byte otherwise, and
 * readNextCaseSize refills the buffer once every section is consumed. Codes 1 to 251 become the
 * code minus the bias as a double, 253 reserves a slot for a raw value that follows the block, 254
 * gives eight spaces, 255 gives the scale's bytes, and 252 ends the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SpssLib.FileParser;

internal sealed class SpssCompressedStream : Stream
{
    private readonly Stream _stream;
    private readonly double _bias;
    private readonly double _scale;
    private long _pos;
    /// <summary>
    /// Index of the section Read is currently serving; reaching _numSections triggers a refill.
    /// </summary>
    private int _sectionPtr;
    private int _numSections;
    /// <summary>
    /// Offset inside the current section for byte-wise reads; a value of 8 means the section is
    /// used up.
    /// </summary>
    private int _bytePtr;
    private byte[] _eight0x0;
    private byte[] _eof;
    private DualBinaryReader _dualReader;
    /// <summary>
    /// Eight slots, because one control block holds eight codes.
    /// </summary>
    private byte[][] _sections = new byte[8][];

    public SpssCompressedStream(Stream stream, double bias, double scale, bool isLittleEndian)
    {
        _stream = stream;
        _bias = bias;
        _scale = scale;
        _dualReader = new DualBinaryReader(stream, System.Text.Encoding.ASCII);
        _dualReader.IsLittleEndian = isLittleEndian;
        _eof = System.Text.Encoding.ASCII.GetBytes("        ");
        _eight0x0 = BitConverter.GetBytes(GetScale());
    }

    public Stream GetBaseStream()
    {
        return _stream;
    }

    public double GetBias()
    {
        return _bias;
    }

    public double GetScale()
    {
        return _scale;
    }

    public override bool CanRead => GetBaseStream().CanRead;
    public override bool CanSeek => GetBaseStream().CanSeek;
    public override bool CanWrite => GetBaseStream().CanWrite;
    public override void Flush()
    {
        GetBaseStream().Flush();
    }

    public override long Length => throw new NotSupportedException();

    public override long Position { get => _pos; set => throw new NotSupportedException(); }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // The whole-section path runs only when no section is partly read. It copies that section
        // and moves to the next one.
        if(count == 8 && offset == 0 && _bytePtr == 0)
        {
            // read all of it
            if(readNextCaseSize())
            {
                _sections[_sectionPtr++].CopyTo(buffer, offset);
                return 8;
            }
            else
            {
                return 0;
            }
        }

        // do it byte by byte, crappy, but oh well
        for(int i = 0; i < count; i++)
        {
            // Example: a 16-byte read that starts on a fresh section takes bytes 0 to 7 from it,
            // then at i = 8 moves to the next section.
            if(_bytePtr == 8)
            {
                _sectionPtr++;
                _bytePtr = 0;
            }
            if(readNextCaseSize())
            {
                buffer[i + offset] = _sections[_sectionPtr][_bytePtr++];
            }
            else
            {
                return 0; // end
            }
        }
        return count;
    }

    bool readNextCaseSize()
    {
        if (_sectionPtr >= _numSections)
        {  
            if (readDataInfo())
            {
                // After a refill, reading starts again from the first section of the new block.
                _sectionPtr = 0;
                return true;
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
        throw new NotSupportedException();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new NotSupportedException();
    }

    bool readDataInfo()
    {
        // read 8 bytes that determine what type of data this is
        byte[] _infoData = _dualReader.ReadBytes(8);

        if (_infoData.Length < 8)
        {
            return false;
        }

        int f;

        var floatPtrs = new List<int>();

        int sectionCount = 0;

        for (int i = 0; i < 8; i++)
        {
            var dSize = _infoData[i];
            // Code 0 adds no section, so a block can yield fewer than eight values.
            if (dSize > 0)
            {
                if(dSize > 0 && dSize < 252)
                {
                    // it's a value
                    f = dSize;
                    // Example: code 105 with a bias of 100 stores 5.0.
                    var d = f - _bias;
                    byte[] data1 = BitConverter.GetBytes(d);
                    // Little-endian files keep the bytes as BitConverter produced them; otherwise
                    // the bytes are reversed.
                    if(_dualReader.IsLittleEndian) { 
                        _sections[sectionCount++] = BitConverter.GetBytes(d);
                    }
                    else
                    {
                        // big-endian, reverse it
                        byte[] data2 = new byte[8];
                        Helper.ReverseArray(data1, data2);
                        _sections[sectionCount++] = data2;
                    }
                } else if (dSize == 252)
                {
                    // EOF marker
                    _numSections = sectionCount;
                    // The remaining codes in the block are ignored, and returning false makes Read
                    // report the end of data.
                    return false;
                } else if (dSize == 253)
                {
                    // will need to be read
                    floatPtrs.Add(sectionCount++);
                }
                else if (dSize == 254)
                {
                    // a string of 8 blank spaces.
                    _sections[sectionCount++] = _eof;
                }
                else if (dSize == 255)
                {
                    // a missing amount
                    _sections[sectionCount++] = _eight0x0;
                }
            }
        }

        _numSections = sectionCount;

        // Raw values follow the whole control block in code order, so codes 253, 105, 253 put the
        // next two 8-byte reads into sections 0 and 2.
        foreach (var ptr in floatPtrs)
        {
            _sections[ptr] = _dualReader.ReadBytes(8);
        }

        return true;
    }
}

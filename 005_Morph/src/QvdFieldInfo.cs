/*
 * Compresses a Field and takes the vocabulary, bit vector and null flag from its compressed or
 * constant column. From these it derives an estimated byte size of the vocabulary values and the
 * bit width needed to index them. Everything is computed once in the constructor and then only
 * read back through the getters.
 */
#pragma warning disable CS0162, CS0219, CS0414, CS1998
using System;
using System.Text;
using System.Threading;
using Morph.DataDrivers.Qvd;
using Morph.FSContracts;
using static Morph.DataServices.FieldModule;

internal sealed class QvdFieldInfo
{
    public QvdFieldInfo(Field source)
    {
        // Compression must happen first, because the lines below read the column through Field().
        field = Compress(true, CancellationToken.None, source);
        fieldName = source.Name;
        ColumnBase column = Field().Column;
        if (column is CompressedColumn) {
            CompressedColumn compressed = (CompressedColumn)column;
            vocabulary = compressed.GetVocabulary();
            bitVector = compressed.Vector;
            hasNothing = compressed.HasNothing;
            isConstant = false;
        } else if (column is ConstantColumn) {
            vocabulary = column.GetVocabulary();
            hasNothing = column.HasNothing;
            isConstant = true;
        } else {
            // A column that is neither compressed nor constant stops construction here.
            throw new Exception("Unknown column type");
        }
        // The loop starts at 1, so the first vocabulary cell adds nothing to byteSize. A string
        // adds its UTF-8 length plus 2 (for example "abc" adds 5), an Int32 or Boolean adds 5, a
        // Double adds 9, and any other type adds 0.
        for (int i = 1; i < Vocabulary().Length; i++)
        {
            Object value = QvdExportDriver.CellToQlikViewType(Vocabulary()[i]);
            if (value is String)
            {
                byteSize += 1 + Encoding.UTF8.GetBytes((string) value).Length + 1;
            }
            else if ((value is Int32) || (value is Boolean))
            {
                byteSize += 5;
            }
            else if (value is Double)
            {
                byteSize += 9;
            }
        }
        bitWidth = ComputeBitWidth(Vocabulary(), IsEmpty(), GetSpecialOffset());
    }
    public string FieldName()
    {
        return fieldName;
    }
    public Field Field()
    {
        return field;
    }
    public Cell[] Vocabulary()
    {
        return vocabulary;
    }
    public bool HasNothing()
    {
        return hasNothing;
    }
    public CompressedBitArray BitVector()
    {
        return bitVector;
    }
    public bool IsConstant()
    {
        return isConstant;
    }
    public int BitWidth()
    {
        return bitWidth;
    }

    /// <summary>
    /// A one-cell vocabulary gives 1 unless the field is empty. Otherwise i = length - 2 -
    /// specialOffset, and the width is floor(log2 i) + 1, which is the number of bits in i. For
    /// example, 6 cells with offset 0 give i = 4 and width 3, and with offset -2 they give i = 6
    /// and also width 3. When i is 0 the width is 0.
    /// </summary>
    private static int ComputeBitWidth(Cell[] cells, bool isEmpty, int specialOffset)
    {
        if (cells.Length == 1) {
            return !isEmpty ? 1 : 0;
        }
        else
        {
            int i = cells.Length - 1 - 1 - specialOffset;
            if (i != 0) {
                return (int)Math.Floor(Math.Log(i, 2.0)
                    + 1.0);
            } else {
                return 0;
            }
        }
    }
    public long ByteSize()
    {
        return byteSize;
    }
    public bool IsEmpty()
    {
        return Field().Length == 0;
    }
    public int GetSpecialOffset()
    {
        // A non-empty field that has nothing returns -2, which raises the count used in
        // ComputeBitWidth by two.
        if (!IsEmpty() && HasNothing()) {
            return -2;
        }
        return 0;
    }
    readonly string fieldName;
    readonly Field field;
    readonly Cell[] vocabulary;
    readonly bool hasNothing;
    readonly CompressedBitArray bitVector;
    readonly bool isConstant;
    readonly int bitWidth;
    long byteSize;
}

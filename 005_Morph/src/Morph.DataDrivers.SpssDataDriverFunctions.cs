using Microsoft.FSharp.Collections;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using SpssLib.DataReader;
using SpssLib.FileParser;
using SpssLib.FileParser.Records;
using Morph.FSContracts;
using Morph.DataServices;
using Morph.CSContracts;
using Morph.CSContracts.Util;


internal static class RecordTypeIOExtensions {
    /// <summary>
    /// Reads a 32-bit record type and rejects any number that is not a defined RecordType member,
    /// so no out-of-range enum value is returned.
    /// </summary>
    public static SpssLib.FileParser.Records.RecordType ReadRecordType(this BinaryReader reader) {
        int number;
        number = reader.ReadInt32();
        if (!Enum.IsDefined(typeof(SpssLib.FileParser.Records.RecordType), number)) {
            throw new SpssFileFormatException(StringResolver.Lookup(-1523482949));
        }
        return (SpssLib.FileParser.Records.RecordType)Enum.ToObject(typeof(SpssLib.FileParser.Records.RecordType), number);
    }

    public static void WriteRecordType(this BinaryWriter writer, SpssLib.FileParser.Records.RecordType type) {
        // Written as a 32-bit int to match what ReadRecordType reads back.
        writer.Write((int)type);
    }
}

//<summary>
//Reads information records from a binary file.
//</summary>
internal sealed class InfoRecordReader : IRecordParser {
    //<summary>
    //The dictionary of known information record subtypes and <see cref="Type"/>s to instantiate.
    //</summary>

    private readonly IDictionary<int, Type> SubTypes;
    //<summary>
    //Constructs a new <c>InfoRecordReader</c>.
    //</summary>
    //<param name="subTypes">The dictionary of known information record subtypes and <see cref="Type"/>s to instantiate.</param>
    public InfoRecordReader(IDictionary<int, Type> subTypes) {
        this.SubTypes = subTypes;
    }

    public SpssLib.FileParser.Records.RecordType HandledRecordType {
        get {
            return SpssLib.FileParser.Records.RecordType.InfoRecord;
        }
    }

    //<summary>
    //Reads an information record from a binary file.
    //</summary>
    //<returns>The filled record.</returns>
    public ParsedRecord ReadRecord(SpssLib.FileParser.DualBinaryReader reader) {
        // The subtype is read first because it picks the record class; FillRecord then reads the
        // rest of the record from the same reader.
        ParsedRecord record = ReadSubType(reader);
        record.FillRecord(reader);
        return record;
    }

        //<summary>
        //Reads subtype on information record.
        //</summary>
        //<returns>A <see cref="BaseInfoRecord"/> representing the subtype dynamically selected.</returns>
        private ParsedRecord ReadSubType(BinaryReader reader) {
            int subFunction = reader.ReadInt32();
            Type creatorType;
            BaseInfoRecord ret = null;
            bool found = SubTypes.TryGetValue(subFunction, out creatorType);
            if (found) {
                // The record object is created without running any constructor, so its fields
                // start at their default values until FillRecord sets them.
                ret = ((BaseInfoRecord)RuntimeHelpers.GetUninitializedObject(creatorType));
            }
            else {
                // An unregistered subtype still gives a record, so unknown info records are read
                // instead of stopping the parse.
                ret = new UnknownInfoRecord(subFunction);
            }

            // This check makes sure the registered type reports the subtype it was registered
            // under; a mismatched dictionary entry throws here.
            if (ret.SubType != subFunction) {
                throw new Exception($"{StringResolver.Lookup(-1523498991)}{subFunction}{StringResolver.Lookup(-1523482646)}{ret.SubType}{StringResolver.Lookup(-1523482684)}");
            }

            return ret;
        }
}

/*
 * Declares the vocabulary shared between F# code and C# callers: acknowledgment, format and
 * format-origin enums, plus interfaces for reading a dataset and building a column. IDataset
 * addresses cells by column and row and hands out IField views of its columns. IProtoColumn
 * accepts typed values, errors or empty entries before ToField produces a Field. Lookups that can
 * miss return FSharpOption.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// Ack is 1 and Nack is 0, so a cast from the underlying int maps 0 to Nack and any value other
    /// than 0 or 1 to no named member.
    /// </summary>
    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute((global::Microsoft.FSharp.Core.SourceConstructFlags)3)]
    public enum AcknowledgmentSignal
    {
        Ack = 1,
        Nack = 0,
        /// <summary>
        /// Completed shares the value 1 with Ack, so the two compare equal, and converting 1 back
        /// to a name may give either one.
        /// </summary>
        Completed = Ack, // the name the 021 trigger webhook handler acknowledges processed messages by (not redelivered)
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute((global::Microsoft.FSharp.Core.SourceConstructFlags)3)]
    public enum ColumnFormat
    {
        NoFormat = 0,
        Number = 1,
        NumberWithThousandSeparator = 2,
        NumberWithDecimalPoint = 3,
        NumberWithThousandSeparatorAndDecimalPoint = 4,
        Percentage = 5,
        PercentageWithDecimalPoint = 6,
        DateMDYY = 7,
        DateYYYYMMDD = 8,
        DateYYYYMMDD_DashSeparated = 9,
        DateDDMMMYYYY = 10,
        DateDDMMMYYYYHHMMSS = 11,
        DateDDMMMYYYYHMMSSAMPM = 12,
        DateDDMMYYYY = 13,
        // The name the work area reads for no format
        None = NoFormat,
    }

    [global::System.Serializable]
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute((global::Microsoft.FSharp.Core.SourceConstructFlags)3)]
    public enum FormatOrigin
    {
        Autodetected = 0,
        Action = 1,
        User = 2,
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute((global::Microsoft.FSharp.Core.SourceConstructFlags)3)]
    public interface IDataset
    {
        int Width { get; }

        int Length { get; }

        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        Cell RefCell(int col, int row);

        IField[] Fields { get; }

        FSharpList<string> FieldNames { get; }

        /// <summary>
        /// A miss comes back as the None option, which the F# runtime represents as null, so C#
        /// callers should test FSharpOption&lt;IField&gt;.get_IsNone before reading Value.
        /// </summary>
        FSharpOption<IField> FindField(string name);

        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        FSharpOption<ColumnProfile> GetProfile(string name, CancellationToken token);

        Field[] ToFields(CancellationToken token);

        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        Field[] SelectFields(CancellationToken token, string[] names);
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute((global::Microsoft.FSharp.Core.SourceConstructFlags)3)]
    public interface IField
    {
        string Name { get; }

        MetaColumn MetaColumn { get; }

        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        Cell[] Sample(int count, bool includeNulls);
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute((global::Microsoft.FSharp.Core.SourceConstructFlags)3)]
    public interface IProtoColumn
    {
        string Name { get; }

        int Length { get; }

        /// <summary>
        /// These overloads let one column receive decimal, integer, text and boolean values, and
        /// the interface fixes no order among them.
        /// </summary>
        void Add(decimal value);

        void Add(long value);

        void Add(string value);

        void AddError(string message);

        void Add(bool value);

        void AddNothing();

        Field ToField();

        void Offset(int count);
    }
}

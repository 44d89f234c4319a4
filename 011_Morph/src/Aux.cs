/*
 * Holds two static helpers with no shared state. The first is a registry whose class setup builds
 * a byte lookup table, a reader over an embedded text, and an XPath navigator with a namespace
 * manager. The second is a hasher that folds seven fields of a DatasetProfileInfo into one int.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

using Morph.DataServices.Expressions.Library.Evaluation.Functions;

using Morph.FSContracts;
using Morph.FSContracts.Profiling.Domain;

internal static class WebFunctionRegistry
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly IDictionary<string, byte> FunctionTable;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly StringReader EmbeddedTextReader;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly XPathNavigator DummyDocumentNavigator;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly XmlNamespaceManager NamespaceResolver;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int Counter;

    /// <summary>
    /// The static constructor runs once, before the first access to any field, so all four
    /// read-only fields become ready together. If any call here throws, every later access to the
    /// class fails with a TypeInitializationException.
    /// </summary>
    static WebFunctionRegistry()
    {
        FunctionTable = ExtraTopLevelOperators.CreateDictionary<string, byte>(new FunctionsWeb.ByteHexTupleSequence(0, null, 0, null));
        EmbeddedTextReader = new StringReader(FormatStringSource.awh(-1288354205));
        DummyDocumentNavigator = new XPathDocument(FunctionsWeb.dummyReader).CreateNavigator();
        // The namespace manager uses the name table of FunctionsWeb.dummyNavigator, so any
        // prefixes and URIs it adds are atomized in that table.
        NamespaceResolver = new XmlNamespaceManager(FunctionsWeb.dummyNavigator.NameTable);
    }
}

internal static class DatasetProfileHasher
{
    internal static int ComputeProfileHash(IEqualityComparer comparer, DatasetProfileInfo profile, Unit unit)
    {
        int hash = 0;
        // Each step adds one field's hash and the constant to the previous hash, shifted left by 6
        // and right by 2. Because hash starts at 0, the first step gives just the constant plus
        // the hash of cachedSortings. Reordering these steps changes the result. The comparer is
        // passed to every field hash.
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<int, DatasetSorting>>(comparer, profile.cachedSortings) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<DatasetSorting>>(comparer, profile.sorting) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<BitArrayInline>>(comparer, profile.filterVector) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<int[]>>(comparer, profile.viewVector) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpMap<int, FieldProfileInfo>>(comparer, profile.removedFieldProfileInfos) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ConcurrentDictionary<int, FieldProfileInfo>>(comparer, profile.fieldProfileInfos) + ((hash << 6) + (hash >> 2)));
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Field[]>(comparer, profile.originalFields) + ((hash << 6) + (hash >> 2)));
        // The result depends only on these seven fields and the comparer, so profiles equal under
        // that comparer get equal hashes.
        return hash;
    }
}

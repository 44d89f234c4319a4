using System.Collections;
using Microsoft.FSharp.Core;

namespace Morph.Engine
{
    /// <summary>
    /// The structural hash and the equality of a <see cref="CreateRunSessionCommand"/> over the
    /// settings its own Equals methods leave to this module (everything after the model, the shared
    /// connectors and the type map; the hash covers every field), as an F# record compares them.
    /// </summary>
    internal static class RunSessionCommandComparer
    {
        /// <summary>
        /// The longest time limit a run session accepts (RunSessionFactory.MaxTimeLimit): 24 days,
        /// as the first copy of this module (GeneratedTypes.cs) gives it.
        /// </summary>
        internal static readonly System.TimeSpan ExpiryWindow = System.TimeSpan.FromHours(24d * 24d);

        /// <summary>
        /// Folds the hashes of all seventeen fields, last field first, the way F# hashes a record.
        /// </summary>
        internal static int ComputeCommandHash(IEqualityComparer comp, CreateRunSessionCommand command, Unit unit)
        {
            if (command == null)
            {
                return 0;
            }
            int num = 0;
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.Cancellation));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.Progress));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.Upload));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.Parameters));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.ExpectedOutcome));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.SessionMode));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.Limit));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.CacheSetting));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.LinkType));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.RunExecutionMode));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.InputDataReader));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.CertificateValidator));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.StateProvider));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.Client));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.TypeMap));
            num = Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.SharedConnectorSet));
            return Fold(num, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, command.BoundModel));
        }

        /// <summary>
        /// Compares, with the given comparer, the fields after the type map, in declaration order,
        /// stopping at the first that differs.
        /// </summary>
        internal static bool ConnectionSettingsEqual(CreateRunSessionCommand left, CreateRunSessionCommand right, IEqualityComparer comp, Unit unit)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.Client, right.Client)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.StateProvider, right.StateProvider)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.CertificateValidator, right.CertificateValidator)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.InputDataReader, right.InputDataReader)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.RunExecutionMode, right.RunExecutionMode)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.LinkType, right.LinkType)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.CacheSetting, right.CacheSetting)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.Limit, right.Limit)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.SessionMode, right.SessionMode)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.ExpectedOutcome, right.ExpectedOutcome)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.Parameters, right.Parameters)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.Upload, right.Upload)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.Progress, right.Progress)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, left.Cancellation, right.Cancellation);
        }

        /// <summary>
        /// Compares the fields after the input reader by F#'s default equality, in declaration order,
        /// stopping at the first that differs.
        /// </summary>
        internal static bool CommandsEqual(CreateRunSessionCommand left, CreateRunSessionCommand right, Unit unit)
        {
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.RunExecutionMode, right.RunExecutionMode)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.LinkType, right.LinkType)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.CacheSetting, right.CacheSetting)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.Limit, right.Limit)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.SessionMode, right.SessionMode)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.ExpectedOutcome, right.ExpectedOutcome)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.Parameters, right.Parameters)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.Upload, right.Upload)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.Progress, right.Progress)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(left.Cancellation, right.Cancellation);
        }

        private static int Fold(int num, int hash)
        {
            return -1640531527 + (hash + ((num << 6) + (num >> 2)));
        }
    }
}

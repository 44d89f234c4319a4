/*
 * Builds computation ids as the start time in Unix milliseconds written in lowercase base 36, then
 * a one-letter tag for the run session source type between dots, then 16 cryptographically random
 * bytes in URL-safe base64. For example, a catalog run gives "<time>.c.<random>".
 */
using System;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    public static class ComputationIdBuilder
    {
        public static string Build(RunSessionSourceType sessionSourceType, DateTime startTimeStamp)
        {
            // Each listed source type has its own tag letter (t, c, f, a, w, s); any other source
            // type throws NotSupportedException.
            return sessionSourceType switch
            {
                RunSessionSourceType.RegularTask => ConvertHelper.ToBase36Lower(startTimeStamp.ToUnixTimestampMilliseconds()) + ".t." + GenerateId(16),
                RunSessionSourceType.Catalog => ConvertHelper.ToBase36Lower(startTimeStamp.ToUnixTimestampMilliseconds()) + ".c." + GenerateId(16),
                RunSessionSourceType.ProjectFile => ConvertHelper.ToBase36Lower(startTimeStamp.ToUnixTimestampMilliseconds()) + ".f." + GenerateId(16),
                RunSessionSourceType.APIEndpoint => ConvertHelper.ToBase36Lower(startTimeStamp.ToUnixTimestampMilliseconds()) + ".a." + GenerateId(16),
                RunSessionSourceType.WebTask => ConvertHelper.ToBase36Lower(startTimeStamp.ToUnixTimestampMilliseconds()) + ".w." + GenerateId(16),
                RunSessionSourceType.SqlQuery => ConvertHelper.ToBase36Lower(startTimeStamp.ToUnixTimestampMilliseconds()) + ".s." + GenerateId(16),
                _ => throw new NotSupportedException(nameof(ComputationIdBuilder))
            };
        }

        private static string GenerateId(int bytes)
        {
            // The random part uses the cryptographic random number generator, so two ids started
            // in the same millisecond still differ.
            return System.Security.Cryptography.RandomNumberGenerator.GetBytes(bytes).ToBase64StringUrlSafe();
        }
    }
}

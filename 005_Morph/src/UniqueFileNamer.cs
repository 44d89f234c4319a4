/*
 * Turns names into file names valid for the platform and unique within one instance, comparing
 * names without regard to case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

internal sealed class UniqueFileNamer
{
    private HashSet<string> usedNamesUpperCaseInvariant;
    private char[] invalidFileChars;

    private readonly CancellationToken cancellationToken;

    public UniqueFileNamer(CancellationToken cancellationToken)
    {
        this.usedNamesUpperCaseInvariant = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        this.invalidFileChars = Path.GetInvalidFileNameChars();
        this.cancellationToken = cancellationToken;
    }

    /// <summary>
    /// 返回一个合法的，不重复的文件名，第一个重名的将被最直接返回,
    /// 后续依次在尾部追加点号和数字,从 1 .. 
    /// </summary>
    public string MakeUniqueFileName(string variableName)
    {
        // Invalid characters split the name and the pieces are rejoined with "_", so runs of them
        // collapse and leading or trailing ones vanish: "a//b." becomes "a_b".
        string validFileNameCharsRemoved = string.Join(
            "_",
            variableName.Split(this.invalidFileChars, StringSplitOptions.RemoveEmptyEntries)
        ).TrimEnd('.');

        if (!this.usedNamesUpperCaseInvariant.Contains(validFileNameCharsRemoved))
        {
            this.usedNamesUpperCaseInvariant.Add(validFileNameCharsRemoved);
            return validFileNameCharsRemoved;
        }

        // Counts up until a free suffix appears, checking cancellation on every candidate: after
        // "a_b" and "A_B.1" are taken, the next "a_b" gets "a_b.2".
        for (var i = 1; i <= int.MaxValue; i++)
        {
            this.cancellationToken.ThrowIfCancellationRequested();

            var combined = $"{validFileNameCharsRemoved}.{i}";
            if (!this.usedNamesUpperCaseInvariant.Contains(combined))
            {
                this.usedNamesUpperCaseInvariant.Add(combined);
                return combined;
            }
        }

        throw new Exception($"Given: {variableName} Could you please just limit the size of your spss file to < 4398.047603 ZB ? How did you even have so many variables !? ");
    }
}

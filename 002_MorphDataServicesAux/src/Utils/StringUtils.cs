using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Aux.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Finds the longest common substring with a rolling two-row DP table held in
        /// twoLineBuffer, which needs at least (m + 1) * 2 ints. Returns start indexes in both
        /// spans and the length, or all zeros when none.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static unsafe (int startIdxOfFirstSpan, int startIdxOfSecondSpan, int length) 
            FindLcsRangeInSpans(ReadOnlySpan<char> span1, ReadOnlySpan<char> span2, ref Span<int> twoLineBuffer)
        {
            int n = span1.Length;
            int m = span2.Length;

            if(twoLineBuffer.Length < (m + 1) * 2) throw new ArgumentException("Buffer size is smaller than expected");

            // An empty input has no common substring; the buffer check above still runs first.
            if (n == 0 || m == 0) return default;

            // DP array out size will be bigger by one, filled with zeros initially, to avoid
            // unnecessary overbounds conditions in the loop below
            int maxLen = 0;
            int endIdxOf1 = 0;
            int endIdxOf2 = 0;

            fixed (char* stringOnePtr = &span1.GetPinnableReference(), stringTwoPtr = &span2.GetPinnableReference())
            fixed (int* tableLinePtr = &twoLineBuffer.GetPinnableReference())
            {
                // two usable lines in the single buffer
                var dpCurrLine_Ptr = tableLinePtr;
                var dpNextLine_Ptr = tableLinePtr + (m + 1);

                for (int i = 1; i <= n; i++)
                {
                    for (int j = 1; j <= m; j++)
                    {
                        // A row cell counts the common run ending at i-1 and j-1; column 0 of each
                        // row must stay zero, which is why the buffer must start cleared.
                        if (stringOnePtr[i - 1] == stringTwoPtr[j - 1])
                        {
                            dpNextLine_Ptr[j] = dpCurrLine_Ptr[j - 1] + 1;

                            // Strict greater-than keeps the earliest match in span1 among equal
                            // lengths.
                            if (dpNextLine_Ptr[j] > maxLen)
                            {
                                maxLen = dpNextLine_Ptr[j];
                                endIdxOf1 = i; // max-length length end index in s1
                                endIdxOf2 = j; // max-length substr end index in s2
                            }
                        }
                        else dpNextLine_Ptr[j] = 0;
                    }

                    // no need to memset the next line, because all values are being assigned (either to zero or max len increased)
                    var temp = dpCurrLine_Ptr;
                    dpCurrLine_Ptr = dpNextLine_Ptr;
                    dpNextLine_Ptr = temp;
                }
            } // fixed block (pins memory and releases handles)

            // Converts end indexes to starts: a match ending at i = 7 with length 3 starts at 4.
            return maxLen > 0 ? (endIdxOf1 - maxLen, endIdxOf2 - maxLen, maxLen) : default;
        }

        public static string FindLongestCommonSubstring(string s1, string s2)
        {
            var span1 = s1.AsSpan();
            var span2 = s2.AsSpan();

            if(span1.Length == 0 || span2.Length == 0) return "";

            var spanSize = (s2.Length + 1) * 2;

            int startIdxOfFirstSpan = 0;
            int maxLen = 0;

            // 512 ints is 2 KB of stack, reached when s2 has up to 255 chars; longer s2 uses a
            // heap array.
            if (spanSize <= 512)
            {
                Span<int> twoLineBuffer = stackalloc int[spanSize];

                (startIdxOfFirstSpan, _, maxLen) = FindLcsRangeInSpans(span1, span2, ref twoLineBuffer);
            }
            else
            {
                Span<int> twoLineBuffer = new int[spanSize]; // heap allocated
                (startIdxOfFirstSpan, _, maxLen) = FindLcsRangeInSpans(span1, span2, ref twoLineBuffer);
            }

            return maxLen > 0 ? s1.Substring(startIdxOfFirstSpan, maxLen) : "";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Span<char> RemoveShift(Span<char> span, int startIndex, int length)
        {
            span.Slice(startIndex + length)
                .CopyTo(span.Slice(startIndex));

            return span.Slice(0, span.Length - length);
        }

        /// <summary>
        /// Repeatedly takes the longest common substring, removes it from both strings and searches
        /// again, so later results can join text from either side of a removed piece. Returns
        /// distinct results in order found.
        /// </summary>
        public static string[] FindLongestNonOverlappingSubstrings(string s1, string s2, int minAcceptableLen)
        {
            if (minAcceptableLen < 0) throw new ArgumentException("Minimal length cannot be less than zero");
            // at least 1 element is acceptable
            minAcceptableLen = minAcceptableLen == 0 ? 1 : minAcceptableLen;

            var workSpan1 = s1.AsSpan();
            var workSpan2 = s2.AsSpan();

            var spanSize = (s2.Length + 1) * 2;

            // Reused for every search; inputs only shrink, so its size stays enough.
            Span<int> twoLineBuffer = new int[spanSize];  // alloc once, clean before each use

            var (startIdxOfFirstSpan, startIdxOfSecondSpan, maxLen) = FindLcsRangeInSpans(workSpan1, workSpan2, ref twoLineBuffer);

            if(maxLen < minAcceptableLen) return [];

            // allocate a buffer to hold both inputs to skip runtime strings allocation during slicing / shifting
            Span<char> joinedSpans = new char[workSpan1.Length + workSpan2.Length];

            var rangeSpan1 = joinedSpans.Slice(0, workSpan1.Length);    // is preallocated to hold input,
            workSpan1.CopyTo(rangeSpan1);
            var rangeSpan2 = joinedSpans.Slice(workSpan1.Length, workSpan2.Length);  // separate span for second input
            workSpan2.CopyTo(rangeSpan2);

            var result = new List<string>();

            while (maxLen >= minAcceptableLen) // while longest LCS is long enough
            {
                // it's either s1 or s2 (doesn't matter, same length), depending on which range has longest leftmost substr
                var receivedLcsRange = rangeSpan1.Slice(startIdxOfFirstSpan, maxLen);
                result.Add(receivedLcsRange.ToString());  // add allocs once per result element
                // remove obtained LCS from each range to continue occurences check further, until there are no more LCS

                // cut the "LCS hole" from both ranges, updating the ranges
                rangeSpan1 = RemoveShift(rangeSpan1, startIndex: startIdxOfFirstSpan, length: maxLen);
                rangeSpan2 = RemoveShift(rangeSpan2, startIdxOfSecondSpan, maxLen);

                // Cleared because the search relies on column 0 being zero.
                twoLineBuffer.Clear(); // cleanup buffer before each use

                (startIdxOfFirstSpan, startIdxOfSecondSpan, maxLen) = FindLcsRangeInSpans(rangeSpan1, rangeSpan2, ref twoLineBuffer);
            }

            return result.Distinct().ToArray();
        }

        public static string FindAndListAllDistinctNonOverlappingLcs(string s1, string s2, string separator = ",", int minSubstrLen = 1)
            => string.Join(separator, FindLongestNonOverlappingSubstrings(s1, s2, minSubstrLen));
    }
}

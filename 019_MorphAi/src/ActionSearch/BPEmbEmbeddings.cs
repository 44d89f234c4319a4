using Morph.Ai.Models;
using Morph.Ai.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Morph.Ai.ActionSearch
{
    public class BPEmbEmbeddings
    {
        private readonly Dictionary<string, float[]> embeddings;
        private readonly Dictionary<string, int> vocabulary;
        private int vocabSize;
        private int dimension;
        private float[] zeroVector;

        private static readonly Regex emojiRegex = new Regex(@"（[\p{So}\p{Cs}]+）", RegexOptions.Compiled);
        private static readonly Regex textEmoticonRegex = new Regex(@":[-~]?[)>DPp]+",RegexOptions.Compiled);

        /// <summary>
        /// Initializes a new instance of the BPEmbEmbeddings class
        /// </summary>
        /// <param name="embeddingsResourceName">Embedded resource name of the embeddings file</param>
        /// <param name="vocabResourceName">Embedded resource name of the vocab file</param>
        public BPEmbEmbeddings(string embeddingsResourceName, string vocabResourceName)
        {
            embeddings = new Dictionary<string, float[]>();
            vocabulary = new Dictionary<string, int>();
            LoadVocabulary(vocabResourceName);
            LoadEmbeddings(embeddingsResourceName);
        }

        /// <summary>
        /// Load vocabulary from a tab-separated text resource
        /// </summary>
        private void LoadVocabulary(string resourceName)
        {
            using (Stream instream = AiResourcesRoot.OpenModelResourceStream(resourceName))
            {
                if (instream == null)
                {
                    throw new Exception("Failed to locate resource '" + resourceName + "'");
                }

                using (var reader = new StreamReader(instream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var parts = line.Split('\t');
                        if (parts.Length == 2)
                        {
                            vocabulary[parts[0]] = int.Parse(parts[1]);
                        }
                    }
                }
                vocabSize = vocabulary.Count;
            }
        }

        /// <summary>
        /// Load binary embeddings from BPEmb .bin format
        /// </summary>
        private void LoadEmbeddings(string resourceName)
        {
            using (Stream instream = AiResourcesRoot.OpenModelResourceStream(resourceName))
            {
                if (instream == null)
                {
                    throw new Exception("Failed to locate resource '" + resourceName + "'");
                }
                
                using (BinaryReader reader = new BinaryReader(instream))
                {
                    // Read header
                    byte b;
                    List<byte> headerBytes = new List<byte>(32);
                    // The header ends at the first newline byte; if none is found before end of
                    // stream, ReadByte throws EndOfStreamException.
                    while ((b = reader.ReadByte()) != 10) // '\n'
                    {
                        headerBytes.Add(b);
                    }

                    string headerLine = Encoding.UTF8.GetString(headerBytes.ToArray()).Trim();
                    string[] parts = headerLine.Split(' ');
                    // The header must be exactly "count dimension", for example "10000 100", or
                    // loading stops here.
                    if (parts.Length != 2)
                        throw new InvalidDataException("Invalid BPEmb .bin header");

                    int expectedVocabSize = int.Parse(parts[0]);
                    dimension = int.Parse(parts[1]);

                    // Read embeddings
                    for (int v = 0; v < expectedVocabSize; v++)
                    {
                        // Read token (characters until space)
                        List<byte> wordBytes = new List<byte>(32);
                        // A token runs until the space byte, so a token that contains a space
                        // cannot be stored. The vector that follows is read as dimension raw
                        // little-endian floats.
                        while ((b = reader.ReadByte()) != 32) // ' '
                        {
                            wordBytes.Add(b);
                        }

                        string token = Encoding.UTF8.GetString(wordBytes.ToArray());

                        float[] vector = new float[dimension];
                        for (int i = 0; i < dimension; i++)
                        {
                            vector[i] = reader.ReadSingle();
                        }

                        embeddings[token] = vector;
                    }
                    // Built after loading so its length matches dimension. The same array is
                    // returned for every miss and is shared by all callers, so it must not be
                    // written to.
                    this.zeroVector = new float[dimension];
                }
            }
        }

        /// <summary>
        /// Get embedding vector for a single token. Returns zero vector if not found.
        /// </summary>
        private float[] GetWordEmbedding(string jObjectID)
        {
            // A token is used only if it is in both the vocabulary and the embeddings; either one
            // missing gives the zero vector.
            if(!vocabulary.ContainsKey(jObjectID) || !embeddings.TryGetValue(jObjectID, out float[] outVal))
            {
                return zeroVector;
            }
            return outVal;
        }


        /// <summary>
        /// Get embedding vector for a phrase (after tokenization). Returns zero vector if no tokens found.
        /// </summary>
        public float[] GetPhraseEmbedding(string phrase)
        {

            // Tokenize and get embeddings
            var jObjectIDs = TokenizePhrase(phrase);
            // Words whose tokens are all unknown still count toward the divisor, so unknown tokens
            // pull the average toward zero rather than being skipped.
            if (jObjectIDs.Count == 0)
            {
                return this.zeroVector;
            }
            float[] sum = new float[this.dimension];
            float[] tmp;
            foreach (var jid in jObjectIDs)
            {
                tmp = GetWordEmbedding(jid);
                for (int i = 0; i < this.dimension; i++)
                {
                    sum[i] += tmp[i];
                }
            }

            // Average the embeddings
            for (int i = 0; i < this.dimension; i++)
            {
                // Example: two tokens with first components 0.4 and 0 (unknown) give 0.2.
                sum[i] /= jObjectIDs.Count;
            }

            return sum;
        }

        /// <summary>
        /// Get per-word embeddings (VectorEmbedding objects) for a set of words.
        /// </summary>
        /// <param name="words">Array of words to embed</param>
        /// <returns>Array of VectorEmbedding objects, one per word</returns>
        public VectorEmbedding[] GetPerWordVectors(string[] words, float weight = 1.0f)
        {
            // The vocabulary is needed for BPE merges; without it every word would reduce to
            // single characters.
            if (this.vocabulary == null || this.vocabulary.Count == 0)
            {
                return Array.Empty<VectorEmbedding>();
            }

            if (words == null || words.Length == 0)
            {
                return Array.Empty<VectorEmbedding>();
            }

            // Words that become empty after emoji and emoticon removal are dropped, so the result
            // can be shorter than the input and its indexes may not line up with it.
            return words.Select(norm).Where(word => !string.IsNullOrWhiteSpace(word)).Select(word => new { Word = word, Embedding = GetPhraseEmbedding(word) }).Select((wordEmb => new VectorEmbedding()
            {
                Source = wordEmb.Word,
                Vector = wordEmb.Embedding,
                Weight = weight
            })).ToArray();
        }

        /// <summary>
        /// Get a single combined vector embedding for a query phrase String.
        /// 
        /// This does exactly the same processing as how per-word embeddings are extracted and embedded, such that the results are compatible with those per-word embeddings.
        /// 
        /// This is highly useful for potentially very long user input sentences - e.g. entire user input, which would normally often fail the MaxLength restriction on embedding models.
        /// By using this bag-of-words approach here, we trade accurracy for high flexibility with embedding lenghts, allowing for an average representation of user's query to be embedded.
        /// Ideally models with higher context window lengths should be used, to further avoid this approach being needed in the first place.
        /// </summary>
        /// <param name="queryPhrase">Phrase (utterance or key words) to compute the average vector of</param>
        public VectorEmbedding GetPhraseVector(string queryPhrase, float weight = 1.0f)
        {
            string s = norm(queryPhrase);
            if (string.IsNullOrWhiteSpace(s))
            {
                // The returned object has a null Vector, which CosineSimilarity scores as 0.
                return new VectorEmbedding();
            }
            float[] vec = this.GetPhraseEmbedding(s);
            return new VectorEmbedding() { Vector = vec, Weight = weight, Source = s };
            
        }

        private string norm(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            text = text.ToLowerInvariant();

            // Remove "（＾▽＾）" style emojis
            text = emojiRegex.Replace(text, " ");

            // Remove basic text-based emoticons like ":-)"
            text = textEmoticonRegex.Replace(text, " ");

            // Trim leading and trailing whitespace
            text = text.Trim();

            return text;
        }

        /// <summary>
        /// Tokenizes a phrase into BPE tokens
        /// </summary>
        private List<string> TokenizePhrase(string phrase)
        {
            // Phrases may contain emoticons, which will be stripped away during the text cleanup
            phrase = norm(phrase);
            // Split by spaces and tokenize each word
            var tokens = new List<string>();
            var span = phrase.AsSpan();
            // String allocations are far more expensive and create more pressure on the GC compared to using spans and iterating through them, which is what the below does
            int position = 0;
            // The loop runs one step past the end so the last word is flushed without a trailing
            // space. Runs of spaces give empty slices, which are skipped.
            for (int i = 0; i <= span.Length; i++)
            {
                if (i == span.Length || span[i] == ' ')
                {
                    if (i > position)
                    {
                        var wordSlice = span.Slice(position, i - position);
                        tokens.AddRange(TokenizeWord(wordSlice));
                    }
                    position = i + 1;
                }
            }

            return tokens;
        }

        /// <summary>
        /// Tokenizes a single word using BPE
        /// </summary>
        private List<string> TokenizeWord(ReadOnlySpan<char> word)
        {
            // Add underscore prefix (required by BPEmb)
            StringBuilder textBuilder = new StringBuilder(word.Length + 1);
            // U+2581 marks the start of a word, so word-initial pieces match vocabulary entries
            // carrying that prefix.
            textBuilder.Append('▁');
            foreach (var c in word)
            {
                textBuilder.Append(c);
            }

            var tokensAttempt = new List<string>(textBuilder.Length);
            // Convert the first characters to tokens
            tokensAttempt.AddRange(textBuilder.ToString().Select(c => c.ToString()));

            // Try to apply BPE merges
            bool changed;
            do
            {
                changed = false;
                string bestMerge = null;
                int bestScore = int.MinValue;
                int bestIndex = -1;
                int bestLength = 0;

                // Try different lengths and positions
                for (int len = Math.Min(tokensAttempt.Count, 10); len >= 2; len--)
                {
                    for (int i = 0; i <= tokensAttempt.Count - len; i++)
                    {
                        string candidate = string.Concat(tokensAttempt.Skip(i).Take(len));
                        if (vocabulary.TryGetValue(candidate, out int score))
                        {
                            if (score > bestScore)
                            {
                                bestScore = score;
                                bestMerge = candidate;
                                bestIndex = i;
                                bestLength = len;
                                // Only the first improving match at each length is taken, so later
                                // positions at the same length are not checked once bestScore
                                // rises.
                                break; // Take the longest match
                            }
                        }
                    }
                }

                if (bestMerge != null)
                {
                    // Apply the merge
                    tokensAttempt.RemoveRange(bestIndex, bestLength);
                    // Each pass merges one span. The loop ends when no adjacent pieces join into a
                    // vocabulary entry, and unmatched characters are left as single-character
                    // tokens.
                    tokensAttempt.Insert(bestIndex, bestMerge);
                    changed = true;
                }
            } while (changed);

            return tokensAttempt;
        }

        /// <summary>
        /// Calculate cosine similarity between two vectors
        /// </summary>
        public float CosineSimilarity(float[] embedding1, float[] embedding2)
        {
            if (embedding1 == null || embedding2 == null)
                return 0;

            float dot = 0, norm1 = 0, norm2 = 0;
            // Both vectors are assumed to have at least dimension elements; shorter arrays throw
            // IndexOutOfRangeException.
            for (int i = 0; i < dimension; i++)
            {
                float a = embedding1[i];
                float b = embedding2[i];
                dot += a * b;
                norm1 += a * a;
                norm2 += b * b;
            }

            float length1 = (float)Math.Sqrt(norm1);
            float length2 = (float)Math.Sqrt(norm2);
            // A zero-length vector, such as the shared zero vector for unknown text, scores 0
            // instead of dividing by zero.
            if (length1 == 0 || length2 == 0)
                return 0;

            return dot / (length1 * length2);
        }

        /// <summary>
        /// Calculate similarity between two phrases
        /// </summary>
        public float CalculatePhraseSimilarity(string phrase1, string phrase2)
        {
            // Get embeddings for both phrases
            var embedding1 = GetPhraseEmbedding(phrase1);
            var embedding2 = GetPhraseEmbedding(phrase2);

            // Compute cosine similarity
            return CosineSimilarity(embedding1, embedding2);
        }

        /// <summary>
        /// Find similar phrases from a list
        /// </summary>
        public List<(string Phrase, float Similarity)> FindMostSimilarPhrases(string targetPhrase, List<string> candidatePhrases, int topK = 5)
        {
            var targetEmbedding = GetPhraseEmbedding(targetPhrase);
            var scored = new List<(string, float)>();

            foreach (var phrase in candidatePhrases)
            {
                var similarity = CosineSimilarity(targetEmbedding, GetPhraseEmbedding(phrase));
                scored.Add((phrase, similarity));
            }

            // Ties keep candidate order because OrderByDescending is stable. Fewer than topK
            // candidates return them all.
            return scored.OrderByDescending(x => x.Item2).Take(topK).ToList();
        }

        /// <summary>
        /// Get vocabulary size
        /// </summary>
        public int GetVocabSize() => vocabSize;

        /// <summary>
        /// Get embedding dimensions
        /// </summary>
        public int GetDimensions() => dimension;
    }


}

/*
 * Holds file-name constants for a binary word-vector model and a vocabulary file.
 */
using System.Text.Json;
using Morph.Ai.Services;

namespace Morph.Ai.Resources;

public static class KnownVectorModels
{
	public const string BPEWord2Vec25Dimensions100k = "en.wiki.bpe.vs100000.d25.w2v.bin";
	public const string BPEWord2Vec100kVocab = "en.wiki.bpe.vs100000.vocab";
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Text;
using Morph.Ai.ActionSearch;
using Morph.Ai.Resources;
using Xunit;

namespace Morph.Tests.Libs;

// BPEmbEmbeddings reads its model from resources of the program's assembly. The model is not in
// the tree, so the test makes a small one (3 dimensions) and serves its two files as resources of
// an assembly of its own, which the runtime asks for when a resource is missing.
public sealed class ActionSearchTests : IDisposable
{
    private const string ModelName = "test.bpe.d3.w2v.bin";
    private const string VocabName = "test.bpe.vocab";
    private static readonly Assembly ModelAssembly = Assembly.Load(BuildResourceAssembly(new Dictionary<string, byte[]>
    {
        [AiResourcesRoot.GetModelResourceName(ModelName)] = Model(new()
        {
            ["▁sort"] = new[] { 1f, 0f, 0f },
            ["▁order"] = new[] { 0.9f, 0.1f, 0f },
            ["▁filter"] = new[] { 0f, 1f, 0.1f },
            ["▁rows"] = new[] { 0.1f, 0.2f, 1f },
            ["▁export"] = new[] { 0f, 0.1f, -1f },
            ["▁file"] = new[] { 0f, 0.3f, -0.8f },
        }),
        [AiResourcesRoot.GetModelResourceName(VocabName)] = Encoding.UTF8.GetBytes(
            "▁sort\t-10\n▁order\t-11\n▁filter\t-12\n▁rows\t-13\n▁export\t-14\n▁file\t-15\n"),
    }));

    private readonly ResolveEventHandler resolve = (_, args) =>
        args.Name.StartsWith(AiResourcesRoot.GetModelResourceName(""), StringComparison.Ordinal) ? ModelAssembly : null;

    public ActionSearchTests() => AppDomain.CurrentDomain.ResourceResolve += resolve;

    public void Dispose() => AppDomain.CurrentDomain.ResourceResolve -= resolve;

    [Fact]
    public void Ranks_actions_for_a_query()
    {
        var embeddings = new BPEmbEmbeddings(ModelName, VocabName);
        var actions = new List<string> { "Export to file", "Filter rows", "Sort rows" };

        var ranked = embeddings.FindMostSimilarPhrases("Order rows :-)", actions, topK: 2);

        Assert.Equal(new[] { "Sort rows", "Filter rows" }, ranked.Select(r => r.Phrase));
        Assert.True(ranked[0].Similarity > ranked[1].Similarity);
    }

    [Fact]
    public void Words_outside_the_vocabulary_score_nothing()
    {
        var embeddings = new BPEmbEmbeddings(ModelName, VocabName);

        Assert.Equal(0f, embeddings.CalculatePhraseSimilarity("zebra", "Sort rows"));
    }

    [Fact]
    public void A_missing_model_is_named_in_the_error()
    {
        var error = Assert.Throws<Exception>(() => new BPEmbEmbeddings("missing.bin", VocabName));

        Assert.Contains("missing.bin", error.Message);
    }

    // The BPEmb binary form: a "count dimension" line, then each token, a space and its floats.
    private static byte[] Model(Dictionary<string, float[]> vectors)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(Encoding.UTF8.GetBytes($"{vectors.Count} 3\n"));
        foreach (var (token, vector) in vectors)
        {
            writer.Write(Encoding.UTF8.GetBytes(token + " "));
            foreach (var value in vector) writer.Write(value);
        }
        writer.Flush();
        return stream.ToArray();
    }

    private static byte[] BuildResourceAssembly(Dictionary<string, byte[]> resources)
    {
        var metadata = new MetadataBuilder();
        metadata.AddAssembly(metadata.GetOrAddString("Morph.Tests.AiModel"), new Version(1, 0, 0, 0), default, default, default, AssemblyHashAlgorithm.None);
        metadata.AddModule(0, metadata.GetOrAddString("Morph.Tests.AiModel.dll"), metadata.GetOrAddGuid(Guid.NewGuid()), default, default);
        metadata.AddTypeDefinition(default, default, metadata.GetOrAddString("<Module>"), default,
            MetadataTokens.FieldDefinitionHandle(1), MetadataTokens.MethodDefinitionHandle(1));
        var blob = new BlobBuilder();
        foreach (var (name, data) in resources)
        {
            blob.Align(8);
            metadata.AddManifestResource(ManifestResourceAttributes.Public, metadata.GetOrAddString(name), default, (uint)blob.Count);
            blob.WriteInt32(data.Length);
            blob.WriteBytes(data);
        }
        var pe = new ManagedPEBuilder(PEHeaderBuilder.CreateLibraryHeader(), new MetadataRootBuilder(metadata), new BlobBuilder(), managedResources: blob);
        var image = new BlobBuilder();
        pe.Serialize(image);
        return image.ToArray();
    }
}

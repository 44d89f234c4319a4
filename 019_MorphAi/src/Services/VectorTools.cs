using System;
using System.Collections.Generic;
using Morph.Ai.Models;

namespace Morph.Ai.Services;

/// <summary>
/// Contains vector tools such as the various calculation of similarity types
/// </summary>
public static class VectorTools
{
	/// <summary>
	/// Calculates the cosine similarity between two embeddings
	/// </summary>
	public static float CosineSimilarity(float[] embedding1, float[] embedding2)
	{
		// Accumulators stay float, so very long or large-valued vectors lose precision before the
		// square roots are taken.
		float dotProduct = 0f;
		float magnitude1 = 0;
		float magnitude2 = 0;

		// A null or empty side scores 0 rather than throwing, so callers can pass missing
		// embeddings.
		if (embedding1 == null || embedding2 == null || embedding1.Length == 0 || embedding2.Length == 0)
			return 0f;

		// Vectors of different lengths are compared only over their shared prefix; extra
		// dimensions of the longer one are ignored.
		var length = Math.Min(embedding1.Length, embedding2.Length);
		for (var i = 0; i < length; i++)
		{
			dotProduct += embedding1[i] * embedding2[i];
			magnitude1 += embedding1[i] * embedding1[i];
			magnitude2 += embedding2[i] * embedding2[i];
		}

		magnitude1 = (float)Math.Sqrt(magnitude1);
		magnitude2 = (float)Math.Sqrt(magnitude2);

		// An all-zero vector has no direction; returning 0 avoids a division by zero that would
		// yield NaN.
		if (magnitude1 == 0 || magnitude2 == 0)
			return 0f;

		return dotProduct / (magnitude1 * magnitude2);
	}

	/// <summary>
	/// Delegate for a weighting function W(A, B, indexA, indexB) -> resulting weight
	/// </summary>
	public delegate float WeightFunction(float weightQuery, float weightTest, int indexQuery, int indexTest);

	/// <summary>
	/// Calculates the maximum cosine similarity score between any pair of embedding vectors
	/// from two collections, returning the value and the best-matching pair of embedding sources.
	/// </summary>
	/// <param name="queryEmbeddings">One set of vector embeddings to compare</param>
	/// <param name="testEmbeddings">Another set of vector embeddings to compare</param>
	/// <param name="bestMatch">Output parameter containing embedding sources of the best-matching pair</param>
	/// <param name="weightFunction">Weighting function, default is T*S*W(qw,tw - preference to query</param>
	/// <returns>Maximum similarity found between any two vectors from the collections</returns>
	public static float GetMaxCosineSimilarity(IEnumerable<VectorEmbedding> queryEmbeddings, IEnumerable<VectorEmbedding> testEmbeddings, out (string querySource, string testSource) bestMatch, WeightFunction weightFunction = null)
	{
		// Default weighting returns the query weight, so each score is cosine times test weight
		// times query weight squared, favouring heavily weighted query embeddings.
		weightFunction ??= (weightQuery, weightTest, indexQuery, indexTest) => weightQuery;
		// Starting at 0 means negative or zero scores never win; if nothing is positive the result
		// is 0 and both best-match sources stay null.
		float maxSimilarity = 0f;
		// Indexes are 1-based. The query index is never reset per test, so it keeps counting
		// across the outer loop: with 2 tests and 3 queries it runs 1..6, not 1..3 twice.
		var indexQuery = 1;
		var indexTest = 1;

		string sourceMatchingQuery = null;
		string sourceMatchingTest = null;

		// The query collection is enumerated once per test embedding, so a lazy query sequence is
		// re-evaluated each time.
		foreach (var test in testEmbeddings)
		{
			foreach (var sample in queryEmbeddings)
			{
				var similarity = CosineSimilarity(sample.Vector, test.Vector)
					* test.Weight * sample.Weight * weightFunction(sample.Weight, test.Weight, indexQuery, indexTest);
				// Strict comparison keeps the first pair that reaches the maximum on ties.
				if (similarity > maxSimilarity)
				{
					maxSimilarity = similarity;
					sourceMatchingQuery = sample.Source;
					sourceMatchingTest = test.Source;
				}
				indexQuery++;
			}
			indexTest++;
		}

		bestMatch = (sourceMatchingQuery, sourceMatchingTest);
		return maxSimilarity;
	}

	/// <summary>
	/// Returns the best weighted cosine of one query embedding against each test embedding; 0 when
	/// the collection is empty or no score is positive.
	/// </summary>
	public static float GetMaxCosineCentroidSimilarity(VectorEmbedding queryVector, IEnumerable<VectorEmbedding> testEmbeddings)
	{
		float maxCos = 0f;

		foreach (var test in testEmbeddings)
		{
			var similarity = CosineSimilarity(queryVector.Vector, test.Vector) * test.Weight * queryVector.Weight;
			if (similarity > maxCos)
				maxCos = similarity;
		}
		return maxCos;
	}


	/// <summary>
	/// Mean of weighted cosines over every query-test pair, negatives included; for 2 tests and 3
	/// queries n is 6.
	/// </summary>
	public static float GetAvgCosineSimilarity(IEnumerable<VectorEmbedding> queryEmbeddings, IEnumerable<VectorEmbedding> testEmbeddings)
	{
		float avgSum = 0f;
		int n = 0;

		foreach (var test in testEmbeddings)
		{
			foreach (var sample in queryEmbeddings)
			{
				var similarity = CosineSimilarity(sample.Vector, test.Vector) * test.Weight * sample.Weight;
				avgSum += similarity;
				n++;
			}
		}

		// Empty input on either side gives 0 instead of dividing by zero.
		return n == 0 ? 0f : avgSum / n;
	}

	/// <summary>
	/// Calculates the average of 3rd power of cosine similarities between a query vector and multiple test vectors
	/// (Since cosine values are [-1 .. 1], 3rd power of values close to zero becomes even closer
	/// Whereas values gaining magnitude become distinctively separate thereby broader and better contrast
	/// 3rd power also preserves positivity or negativity of the original values)
	/// </summary>
	/// <param name="queryEmbedding">Embedding of search query</param>
	/// <param name="testEmbeddings">IEnumerable collection of embeddings to test against</param>
	/// <returns>Average of calculated cosine similarity</returns>
	public static float GetContrast3CosineSimilarity(VectorEmbedding queryEmbedding, IEnumerable<VectorEmbedding> testEmbeddings)
	{
		var n = 0;
		var avgSum = 0f;

		foreach (var test in testEmbeddings)
		{
			// Weights are applied before cubing, so they are cubed too: weight 0.5 scales the
			// result by 0.125.
			var similarity = CosineSimilarity(queryEmbedding.Vector, test.Vector)
				* test.Weight * queryEmbedding.Weight;

			// Step 2: Raise to the 3rd power to maintain sign and enhance magnitude differences
			similarity = (float)Math.Pow(similarity, 3);

			avgSum += similarity;
			n++;
		}

		// Step 4: Return the average of these transformed cosine similarities
		return n == 0 ? 0f : avgSum / n;
	}

	/// <summary>
	/// Calculates the centroid of the provided vector embeddings.
	/// </summary>
	/// <param name="queryVector">A collection of vector embeddings, represented as float arrays</param>
	public static VectorEmbedding Centroid(VectorEmbedding[] queryVector)
	{
		if (queryVector == null)
			throw new ArgumentNullException(nameof(queryVector));
		// An empty input yields an empty vector with weight 0, which CosineSimilarity scores as 0
		// against anything.
		if (queryVector.Length == 0)
			return new VectorEmbedding() { Vector = [], Weight = 0f };

		// Assuming all vectors have the same dimension
		var centroid = new float[queryVector[0].Vector.Length];

		for (var vectorIndex = 0; vectorIndex < queryVector.Length; vectorIndex++)
			for (var dimension = 0; dimension < centroid.Length; dimension++)
				centroid[dimension] += queryVector[vectorIndex].Vector[dimension] * queryVector[vectorIndex].Weight;

		// Divides by the count, not by the total weight, so weights below 1 shrink the centroid;
		// cosine is unaffected by that scaling, only by the relative weights.
		for (var dimension = 0; dimension < centroid.Length; dimension++)
			centroid[dimension] /= queryVector.Length; // Average by division by the number of vectors

		// Weight 1 because the input weights are already folded into the components.
		return new VectorEmbedding() { Vector = centroid, Weight = 1f };
	}
}

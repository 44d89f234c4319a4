using System;

namespace Morph.FSContracts
{
    public partial class CompressedColumn
    {
        /// <summary>
        /// Row i holds vocabulary[vector[i]]. Entry 0 of the vocabulary is Nothing; hasNothing
        /// tells whether a row refers to it, and exactVocabulary whether every entry is used.
        /// </summary>
        public CompressedColumn(Cell[] vocabulary, CompressedBitArray vector, bool hasNothing, bool exactVocabulary)
        {
            this.vocabulary = vocabulary;
            this.vector = vector;
            this.hasNothing = hasNothing;
            this.exactVocabulary = exactVocabulary;
        }

        internal CompressedBitArray rowMap => vector;
    }
}

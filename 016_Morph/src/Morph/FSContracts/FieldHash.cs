using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// A hash index for a whole Field.  Hash indices are invalidated when any change is made to the field.
    /// They use open hashing (that is, they will grow unless the table size is quite large).
    /// </summary>
    [Serializable]
    public partial class FieldHash
    {
        internal int size;
        internal FSharpList<int>[] table;

        /// <summary>
        /// Add a row to the hash index.
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="row"></param>
        public void Add(int hash, int row)
        {
            // With size 0 the row is silently dropped, and lookups then find nothing.
            if (this.size > 0)
            {
                var index = this.hash2index(hash);
                // Cons prepends, so each bucket lists rows newest first. Init adds rows in
                // ascending order, so buckets hold them in descending order.
                this.table[index] = FSharpList<int>.Cons(row, this.table[index]);
            }
        }

        /// <summary>
        /// Get all rows of a field that match this hash value.
        /// </summary>
        /// <param name="equalityFun"></param>
        /// <param name="hash"></param>
        /// <returns></returns>
        public FSharpList<int> FindAll(FSharpFunc<int, bool> equalityFun, int hash)
        {
            if (this.size > 0)
            {
                // A bucket mixes rows whose hashes collide, so equalityFun must compare the actual
                // values.
                return ListModule.Filter<int>(equalityFun, this.table[this.hash2index(hash)]);
            }
            return FSharpList<int>.Empty;
        }

        /// <summary>
        /// Get a maybe-row of a field that match this hash value.
        /// </summary>
        /// <param name="equalityFun"></param>
        /// <param name="hash"></param>
        /// <returns></returns>
        public FSharpOption<int> Find(FSharpFunc<int, bool> equalityFun, int hash)
        {
            if (this.size > 0)
            {
                return ListModule.TryFind<int>(equalityFun, this.table[this.hash2index(hash)]);
            }
            // A null FSharpOption is F# None.
            return null;
        }

        /// <summary>
        /// Are there any rows that match this hash value?
        /// </summary>
        /// <param name="equalityFun"></param>
        /// <param name="hash"></param>
        /// <returns></returns>
        public bool Exists(FSharpFunc<int, bool> equalityFun, int hash)
        {
            if (size == 0)
                return false;
            return ListModule.Exists(equalityFun, this.table[hash2index(hash)]);
        }

        /// <summary>
        /// Create a hash index for a field.
        /// </summary>
        /// <param name="token">A cancellation token that will be checked during construction.
        /// Construction of a hash index for a big field can require some seconds.</param>
        /// <param name="fields"></param>
        /// <returns></returns>
        public static FieldHash Init(System.Threading.CancellationToken token, Field[] fields)
        {
            if (fields.Length == 0)
            {
                return new FieldHash(0);
            }
            else
            {
                // The table gets one bucket per row of the first field.
                int num = fields[0].column.Length;
                FieldHash numId = new FieldHash(num);
                for (int i = 0; i < num; i++)
                {
                    // Checked once per row, so cancellation stops construction between rows and no
                    // partly built index is returned.
                    token.ThrowIfCancellationRequested();
                    numId.Add(Morph.DataServices.DatasetModule.GetRowHash(i, fields), i);
                }
                return numId;
            }
        }
        
        internal int hash2index(int hash)
        {
            // Math.Abs throws OverflowException for Int32.MinValue, so that hash is mapped
            // separately. With size 5, hashes -7 and 7 both give 2.
            if (hash == Int32.MinValue)
                return Int32.MaxValue % size; 
            else
                return Math.Abs(hash) % size;
        }
    }
}

using System;
using Morph.FSContracts;

namespace Morph.DataServices
{
    public static partial class DatasetModule
    {
        /// <summary>The fields the column builders built so far.</summary>
        public static Field[] FromColumnBuilders(ColumnBuilder[] builders) => Array.ConvertAll(builders, b => b.ToField());
    }
}

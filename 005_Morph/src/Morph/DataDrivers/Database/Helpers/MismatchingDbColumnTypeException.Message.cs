using System;

namespace Morph.DataDrivers.Database.Helpers {
    public partial class MismatchingDbColumnTypeException {
        /// <summary>
        /// The message names the dataset field and the native type of the database column its value does not fit.
        /// </summary>
        public MismatchingDbColumnTypeException(string fieldName, string nativeType)
            : base($"The value of field '{fieldName}' does not fit the database column type '{nativeType}'.") { }
    }
}

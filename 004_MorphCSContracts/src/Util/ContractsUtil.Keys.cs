namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// Message of a signing attempt with a write key that holds no private part.
        /// </summary>
        public static string PrivateKeyRequired()
        {
            return "The private part of the write key is required to sign.";
        }

        /// <summary>
        /// Message of a verification attempt with a write key that holds no key material.
        /// </summary>
        public static string KeyMaterialRequired()
        {
            return "The write key holds no key material.";
        }
    }
}

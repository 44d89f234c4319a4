namespace Morph.Server.BusinessLogic.Catalog
{
    /// <summary>
    /// Certification record of a catalog item.
    /// </summary>
    public class CatlogCertifificationRecord
    {
        /// <summary>
        /// Certification issuer that has approved the entity
        /// </summary>
        public string? CertifiedBy { get; set;}

        /// <summary>
        /// The signature (when the entity has been signed)
        /// </summary>
        public string? Signature { get; set;}

        /// <summary>
        /// The expiry date of the certification.
        /// </summary>
        public DateTime? ExpiresUTC { get; set; }

        /// <summary>
        /// Returns a new record of an uncertified catalog item.
        /// </summary>
        public static CatlogCertifificationRecord NotCertified  => new CatlogCertifificationRecord();

        /// <summary>
        /// Shallow copy; all fields are strings or nullable values, so the copy shares no mutable
        /// state with the original.
        /// </summary>
        public CatlogCertifificationRecord Clone()
        {
            return (CatlogCertifificationRecord)MemberwiseClone();
        }
    }
}

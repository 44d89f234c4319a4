namespace Morph.Server.Dto.V1.Admin.WebHookGateway
{
    /// <summary>
    /// Tenant quota DTO (see <see cref="GetWebHooksGatewayConfigurationResponseDto.WebHookTenantQuota"/>)
    /// </summary>
    public sealed class TenantQuotaDto
    {
        /// <summary>
        /// Total Maximum value of sendings per last 24hr allowed for all tenant endpoints.
        /// Null if - unlimited
        /// </summary>
        public int? MaxProcessedPerLast24h { get; set; }

        /// <summary>
        /// The total value of sendings processed per last 24hr.
        /// These values can be stale (not updated) depending on internal cache state
        /// </summary>
        public int ProcessedPerLast24h { get; set; }

        /// <summary>
        /// Null if <see cref="MaxProcessedPerLast24h"/> = null. <br />
        /// Otherwise - the percentage of quota consumption
        /// </summary>
        public int? UsagePercent { get; set; }
    }
}

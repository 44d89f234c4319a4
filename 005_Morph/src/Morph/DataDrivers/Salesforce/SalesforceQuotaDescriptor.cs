/*
 * Carries daily maximum and remaining counts for API requests and Bulk API batches, each nullable.
 */
namespace Morph.DataDrivers.Salesforce;


public class SalesforceQuotaDescriptor {

    public int? DailyApiRequestsMax { get; set; }

    public int? DailyApiRequestsRemaining { get; set; }

    public int? DailyBulkApiBatchesMax { get; set; }

    public int? DailyBulkApiBatchesRemaining { get; set; }
}

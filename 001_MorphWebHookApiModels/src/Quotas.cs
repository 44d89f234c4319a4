/*
 * Per-client limits with defaults of 3000 processed messages, 1000 stored messages, 100 web task
 * executions and no minimum pop interval.
 */
namespace Morph.WebHook.ApiModels
{
    public class Quotas
    {
        public int MinPopIntervalMs { get; set; }
        public int MaxProcessedMessages { get; set; } = 3000;
        public int MaxMessagesStored { get; set; } = 1000;

        public int WebTaskExecutionsIncluded { get; set; } = 100;
    }
}

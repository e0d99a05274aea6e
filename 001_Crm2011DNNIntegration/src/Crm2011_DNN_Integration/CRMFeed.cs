using System;

namespace Crm2011_DNN_Integration
{
    /// <summary>
    /// One feed record of the CRM entity new_crm_new_sfeed, as GetCrmFeedsBetweenTime reads it.
    /// </summary>
    public class CRMFeed
    {
        public Guid RecordId { get; set; }
        public Guid EntityId { get; set; }
        public DateTime Timestamp { get; set; }
        public string Feed { get; set; }
        public string Name { get; set; }
        public string EntityName { get; set; }
    }
}

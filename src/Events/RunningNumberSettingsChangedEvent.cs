/*
 * Integration event listing the running-number settings for one company, one Item per document
 * code. CompanyCode and the list reference are fixed at construction, but the items themselves
 * stay mutable.
 */
using EventBus.Events;
using System.Collections.Generic;

namespace valdaRia.Core.Generator.Events
{
    public class RunningNumberSettingsChangedEvent : IntegrationEvent
    {
        public string CompanyCode { get; }
        public List<Item> Items { get; }

        public RunningNumberSettingsChangedEvent(string companyCode, List<Item> items)
        {
            CompanyCode = companyCode;
            // A null list becomes an empty one, so consumers can enumerate Items without checking
            // for null.
            Items = items ?? new List<Item>();
        }

        /// <summary>
        /// Item has no checks, so StartNumber may exceed EndNumber and SuffixSize may be zero or
        /// negative.
        /// </summary>
        public class Item
        {
            public string DocumentCode { get; set; }
            public string Prefix { get; set; }
            public int RunningType { get; set; }
            public int StartNumber { get; set; }
            public int EndNumber { get; set; }
            public int SuffixSize { get; set; }
        }
    }
}

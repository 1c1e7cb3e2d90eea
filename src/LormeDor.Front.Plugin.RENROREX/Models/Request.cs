/*
 * Models the JSON body of an OLAP report query. It carries the report type, whether to build a
 * summary, the field names to group rows and columns by, the fields to aggregate, and a set of
 * named filters. Names on the wire come from the JsonProperty attributes where these are present.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.Plugin.RENROREX.Models
{
    public class Request
    {
        [JsonProperty("reportType")]
        public string ReportType { get; set; }

        [JsonProperty("buildSummary")]
        public bool BuildSummary { get; set; }

        [JsonProperty("groupByRowFields")]
        public List<string> GroupByRowFields { get; set; }

        [JsonProperty("groupByColFields")]
        public List<string> GroupByColFields { get; set; }

        [JsonProperty("aggregateFields")]
        public List<string> AggregateFields { get; set; }

        [JsonProperty("filters")]
        public Filters Filters { get; set; }
    }

    public class Filters
    {
        /// <summary>
        /// This filter key contains a dot, so it needs an explicit name. The other three filters
        /// have none and serialize under their C# property names.
        /// </summary>
        [JsonProperty("OpenDate.Typed")]
        public OpenDateTyped OpenDateTyped { get; set; }
        public OrderDeleted OrderDeleted { get; set; }
        public DeletedWithWriteoff DeletedWithWriteoff { get; set; }
        public RestorauntGroup RestorauntGroup { get; set; }
    }

    /// <summary>
    /// Range filter on the open date. From and To are passed as plain strings, and IncludeLow and
    /// IncludeHigh say whether each bound itself is included.
    /// </summary>
    public class OpenDateTyped
    {
        [JsonProperty("filterType")]
        public string FilterType { get; set; }

        [JsonProperty("periodType")]
        public string PeriodType { get; set; }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("includeLow")]
        public bool IncludeLow { get; set; }

        [JsonProperty("includeHigh")]
        public bool IncludeHigh { get; set; }
    }

    /// <summary>
    /// OrderDeleted, DeletedWithWriteoff and RestorauntGroup share one shape: a filter type plus a
    /// list of values.
    /// </summary>
    public class OrderDeleted
    {
        [JsonProperty("filterType")]
        public string FilterType { get; set; }

        [JsonProperty("values")]
        public List<string> Values { get; set; }
    }

    public class DeletedWithWriteoff
    {
        [JsonProperty("filterType")]
        public string FilterType { get; set; }

        [JsonProperty("values")]
        public List<string> Values { get; set; }
    }

    public class RestorauntGroup
    {
        [JsonProperty("filterType")]
        public string FilterType { get; set; }

        [JsonProperty("values")]
        public List<string> Values { get; set; }
    }
}

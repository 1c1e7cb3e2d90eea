/*
 * Holds a deserialized OLAP query result as a list of rows, with one Data object per returned row.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace LormeDor.Front.Plugin.RENROREX.Models
{
    public class Responce
    {
        [JsonProperty("data")]
        public List<Data> Data { get; set; }
    }

    /// <summary>
    /// Properties without JsonProperty bind to JSON keys of the same name. Keys that contain a dot
    /// are mapped explicitly.
    /// </summary>
    public class Data
    {
        public decimal DiscountSum { get; set; }
        public decimal DishAmountInt { get; set; }
        public decimal DishDiscountSumInt { get; set; }

        [JsonProperty("DishDiscountSumInt.average")]
        public decimal DishDiscountSumIntaverage { get; set; }

        /// <summary>
        /// Nullable, so this key may be missing or null. The non-nullable numeric fields stay at
        /// zero when their key is absent.
        /// </summary>
        [JsonProperty("DishDiscountSumInt.averageByGuest")]
        public decimal? DishDiscountSumAverageByGuest { get; set; }
        public double GuestNum { get; set; }
        public string DishGroup { get; set; }

        [JsonProperty("OpenDate.Typed")]
        [JsonConverter(typeof(CustomDateTimeConverter))]
        public DateTime OpenDateTyped { get; set; }

        [JsonProperty("ProductCostBase.ProductCost")]
        public decimal ProductCostBaseProductCost { get; set; }
        public DateTime CloseTime { get; set; }

        /// <summary>
        /// Excluded from JSON, so it keeps its default value after deserialization.
        /// </summary>
        [JsonIgnore]
        public Interval Interval { get; set; }
        [JsonProperty("UniqOrderId")]
        public int UniqOrderId { get; set; }
    }
}

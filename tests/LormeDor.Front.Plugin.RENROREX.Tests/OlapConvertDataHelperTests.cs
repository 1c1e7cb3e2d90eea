/*
 * Checks, with no server, how OlapConvertDataHelper turns OLAP responses into CSV rows. Each test
 * deserializes hand-written data rows into a Responce with Newtonsoft.Json and passes it to one
 * converter. Rows then flattens the result into '|'-joined ru-RU text, which is compared with the
 * expected lines. Together the tests pin down the order of dates, zero rows for empty time
 * intervals, averages recomputed from sums, rounding of midpoint values and the rejection of a
 * null response.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LormeDor.Front.Plugin.RENROREX.Helpers;
using LormeDor.Front.Plugin.RENROREX.Models;
using Newtonsoft.Json;
using Xunit;

namespace LormeDor.Front.Plugin.RENROREX.Tests
{
    /// <summary>
    /// The columns of an expected line follow the order in which GetProperties returns the row's
    /// properties. Decimals print with the ru-RU comma, so 150.5 becomes 150,5.
    /// </summary>
    public class OlapConvertDataHelperTests
    {
        // A row as the CSV file holds it: the values in order, '|'-separated, in the ru-RU culture.
        static List<string> Rows(IEnumerable<object> rows) =>
            rows.Select(r => string.Join("|", r.GetType().GetProperties()
                .Select(p => Convert.ToString(p.GetValue(r), CultureInfo.GetCultureInfo("ru-RU"))))).ToList();

        /// <summary>
        /// Wraps the given objects in {"data":[...]} so that they deserialize as the data array of
        /// a Responce.
        /// </summary>
        static Responce Olap(string data) => JsonConvert.DeserializeObject<Responce>("{\"data\":[" + data + "]}");

        /// <summary>
        /// The edge rows place a closing time in Night before 06:00, in Morning from 06:00 to
        /// 11:59, in Day from 12:00 and in Evening from 18:00, as the rows at 05:59, 06:00, 11:59,
        /// 12:00, 18:00 and 23:59 show. Each date gets all four intervals in the order Morning,
        /// Day, Evening, Night, with a zero row where it had no sales.
        /// </summary>
        [Fact]
        public void TimeIntervalReport_GroupsByClosingHour_FillsMissingIntervals_AndRecomputesAverages()
        {
            // The .average and .averageByGuest values belong to single lines, and the expected
            // rows do not carry them over. Morning is recomputed from its sums instead: 100 + 50.5
            // = 150.5 over 2 + 1 = 3 guests gives 50,17, and over 1 + 1 = 2 orders gives 75,25.
            var olap = Olap(@"
{""OpenDate.Typed"":""2026-12-01"",""CloseTime"":""2026-12-01T05:59:00"",""DishDiscountSumInt"":40,""ProductCostBase.ProductCost"":10,""DiscountSum"":0,""GuestNum"":1,""DishAmountInt"":2,""UniqOrderId"":1,""DishDiscountSumInt.average"":40,""DishDiscountSumInt.averageByGuest"":40},
{""OpenDate.Typed"":""2026-12-01"",""CloseTime"":""2026-12-01T06:00:00"",""DishDiscountSumInt"":100,""ProductCostBase.ProductCost"":30,""DiscountSum"":5,""GuestNum"":2,""DishAmountInt"":3,""UniqOrderId"":1,""DishDiscountSumInt.average"":100,""DishDiscountSumInt.averageByGuest"":50},
{""OpenDate.Typed"":""2026-12-01"",""CloseTime"":""2026-12-01T11:59:00"",""DishDiscountSumInt"":50.5,""ProductCostBase.ProductCost"":20,""DiscountSum"":0,""GuestNum"":1,""DishAmountInt"":1,""UniqOrderId"":1,""DishDiscountSumInt.average"":50.5,""DishDiscountSumInt.averageByGuest"":50.5},
{""OpenDate.Typed"":""2026-12-01"",""CloseTime"":""2026-12-01T12:00:00"",""DishDiscountSumInt"":70,""ProductCostBase.ProductCost"":25,""DiscountSum"":0,""GuestNum"":1,""DishAmountInt"":2,""UniqOrderId"":1,""DishDiscountSumInt.average"":70,""DishDiscountSumInt.averageByGuest"":70},
{""OpenDate.Typed"":""2026-12-01"",""CloseTime"":""2026-12-01T18:00:00"",""DishDiscountSumInt"":30,""ProductCostBase.ProductCost"":10,""DiscountSum"":0,""GuestNum"":1,""DishAmountInt"":1,""UniqOrderId"":1,""DishDiscountSumInt.average"":30,""DishDiscountSumInt.averageByGuest"":30},
{""OpenDate.Typed"":""2026-12-01"",""CloseTime"":""2026-12-01T23:59:00"",""DishDiscountSumInt"":20,""ProductCostBase.ProductCost"":5,""DiscountSum"":0,""GuestNum"":2,""DishAmountInt"":1,""UniqOrderId"":1,""DishDiscountSumInt.average"":20,""DishDiscountSumInt.averageByGuest"":10},
{""OpenDate.Typed"":""2026-12-02"",""CloseTime"":""2026-12-02T13:00:00"",""DishDiscountSumInt"":60,""ProductCostBase.ProductCost"":20,""DiscountSum"":0,""GuestNum"":3,""DishAmountInt"":4,""UniqOrderId"":2,""DishDiscountSumInt.average"":30,""DishDiscountSumInt.averageByGuest"":20}");

            // Margin is revenue less product cost: for Morning, 150.5 − (30 + 20) = 100.5. Evening
            // joins the 18:00 and 23:59 lines, so 50 over 3 guests gives 16,67.
            Assert.Equal(new List<string>
            {
                // date|interval|revenue|margin|discount|guests|dishes|per guest|per order
                "01.12.26|Morning|150,5|100,5|5|3|4|50,17|75,25",
                "01.12.26|Day|70|45|0|1|2|70|70",
                "01.12.26|Evening|50|35|0|3|2|16,67|25",
                "01.12.26|Night|40|30|0|1|2|40|40",
                "02.12.26|Morning|0|0|0|0|0|0|0",
                "02.12.26|Day|60|40|0|3|4|20|30",
                "02.12.26|Evening|0|0|0|0|0|0|0",
                "02.12.26|Night|0|0|0|0|0|0|0",
            }, Rows(OlapConvertDataHelper.TimeIntervalOlapToWrite(olap)));
        }

        /// <summary>
        /// The data lists 3 December first, yet the rows come out in date order. Margin is 10.125 −
        /// 4 = 6.125.
        /// </summary>
        [Fact]
        public void GeneralReport_OrdersDaysByDate_MarginIsRevenueLessCost_RoundsAwayFromZero()
        {
            // The midpoint values test the rounding: 10.125 gives 10,13, 6.125 gives 6,13, 1.005
            // gives 1,01 and 2.5 dishes give 3, where banker's rounding would give 10,12, 6,12,
            // 1,00 and 2.
            var olap = Olap(@"
{""OpenDate.Typed"":""2026-12-03"",""DishDiscountSumInt"":10.125,""ProductCostBase.ProductCost"":4,""DiscountSum"":1.005,""GuestNum"":2,""DishAmountInt"":2.5,""UniqOrderId"":1,""DishDiscountSumInt.average"":10.125,""DishDiscountSumInt.averageByGuest"":null},
{""OpenDate.Typed"":""2026-12-01"",""DishDiscountSumInt"":20,""ProductCostBase.ProductCost"":8,""DiscountSum"":0,""GuestNum"":1,""DishAmountInt"":1,""UniqOrderId"":1,""DishDiscountSumInt.average"":20,""DishDiscountSumInt.averageByGuest"":20}");

            // Here per guest follows the averageByGuest field rather than revenue over guests. Its
            // null gives 0 on 3 December, although that day has 2 guests.
            Assert.Equal(new List<string>
            {
                // date|revenue|margin|discount|guests|dishes|per guest|per order
                "01.12.26|20|12|0|1|1|20|20",
                "03.12.26|10,13|6,13|1,01|2|3|0|10,13",
            }, Rows(OlapConvertDataHelper.GeneralOlapToWrite(olap)));
        }

        [Fact]
        public void NullResponse_Throws()
        {
            // Assert.Throws matches the exact type, so each converter must throw ArgumentException
            // itself and not a derived type such as ArgumentNullException.
            Assert.Throws<ArgumentException>(() => OlapConvertDataHelper.GeneralOlapToWrite(null));
            Assert.Throws<ArgumentException>(() => OlapConvertDataHelper.DishesOlapToWrite(null));
            Assert.Throws<ArgumentException>(() => OlapConvertDataHelper.TimeIntervalOlapToWrite(null));
        }
    }
}

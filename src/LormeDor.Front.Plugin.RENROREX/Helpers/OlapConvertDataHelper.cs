/*
 * Turns a deserialized OLAP Responce into lists of anonymous row objects for CSV output, with one
 * row shape per report. GeneralOlapToWrite and DishesOlapToWrite map rows one to one, sorted by
 * open date. They round the money values and add a Margin column of revenue minus product cost.
 * TimeIntervalOlapToWrite first folds rows into per-day Morning, Day, Evening and Night buckets by
 * closing hour, adds zero rows for any interval a day lacks, and recomputes the averages from the
 * bucket totals. A null Responce, which GetOlap returns when the token is missing or the request
 * fails, raises ArgumentException in every method.
 */
using LormeDor.Front.Plugin.RENROREX.Models;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LormeDor.Front.Plugin.RENROREX.Helpers
{
    /// <summary>
    /// Конвертация данных для записи в CSV
    /// </summary>
    public static class OlapConvertDataHelper
    {
        /// <summary>
        /// 1 Общий олап-отчет
        /// </summary>
        /// <param name="olapData"></param>
        /// <returns></returns>
        public static IEnumerable<object> GeneralOlapToWrite(Responce olapData)
        {
            // ArgumentException is raised instead of returning an empty sequence.
            if (olapData == null)
            {
                throw new ArgumentException("No data was received from the GetOlap method!");
            }
            // Rows are sorted by the calendar date of OpenDateTyped only, and OrderBy is stable,
            // so rows of the same day keep the order the server sent. Margin subtracts the two
            // rounded values, for example 1200.50 - 700.25 = 500.25. A missing per-guest average
            // is written as zero.
            var dataToWrite = olapData.Data
                .OrderBy(d => d.OpenDateTyped.Date)
                .Select(x => new
                {
                    DateT = x.OpenDateTyped.ToString("dd.MM.yy"),
                    // Выручка со скидкой
                    DishDiscountSumInt = x.DishDiscountSumInt.Round(2),
                    // Оплата сырьем выручка со скидкой (компонент)
                    Margin = (x.DishDiscountSumInt.Round(2) - x.ProductCostBaseProductCost.Round(2)),
                    DiscountSum = x.DiscountSum.Round(2),
                    GuestNum = x.GuestNum,
                    DishAmountInt = x.DishAmountInt.Round(),
                    DishDiscountSumAverageByGuest = x.DishDiscountSumAverageByGuest != null ?
                                                    x.DishDiscountSumAverageByGuest.Value.Round(2) : decimal.Zero,
                    DishDiscountSumIntaverage = x.DishDiscountSumIntaverage.Round(2)
                })
                .ToList();
            // ToList runs the sort and projection here, once, instead of on each enumeration by
            // the caller.
            return dataToWrite;
        }

        /// <summary>
        /// 2 Олап-отчет по выгрузке по категориям блюд
        /// </summary>
        /// <param name="olapData"></param>
        /// <returns></returns>
        public static IEnumerable<object> DishesOlapToWrite(Responce olapData)
        {
            if (olapData == null)
            {
                throw new ArgumentException("No data was received from the GetOlap method!");
            }
            // The mapping is the same as in the general report, plus the DishGroup column and
            // without GuestNum. Several dish groups on one day stay in the order they were
            // received.
            var dataToWrite = olapData.Data
                .OrderBy(d => d.OpenDateTyped.Date)
                .Select(x => new
                {
                    DateT = x.OpenDateTyped.ToString("dd.MM.yy"),
                    x.DishGroup,
                    // Выручка со скидкой
                    DishDiscountSumInt = x.DishDiscountSumInt.Round(2),
                    // Оплата сырьем выручка со скидкой (компонент)
                    Margin = (x.DishDiscountSumInt.Round(2) - x.ProductCostBaseProductCost.Round(2)),
                    DiscountSum = x.DiscountSum.Round(2),
                    DishAmountInt = x.DishAmountInt.Round(),
                    DishDiscountSumAverageByGuest = x.DishDiscountSumAverageByGuest != null ?
                                                    x.DishDiscountSumAverageByGuest.Value.Round(2) : decimal.Zero,
                    DishDiscountSumIntaverage = x.DishDiscountSumIntaverage.Round(2)
                })
                .ToList();

            return dataToWrite;
        }

        /// <summary>
        /// 4 Олап-отчет в разрезе по интервалу
        /// </summary>
        /// <param name="olapData"></param>
        /// <returns></returns>
        public static IEnumerable<object> TimeIntervalOlapToWrite(Responce olapData)
        {
            if (olapData == null)
            {
                throw new ArgumentException("No data was received from the GetOlap method!");
            }
            // Every hour from 0 to 23 falls into one of the four branches below, so each source
            // row is added into a bucket keyed by its open-date day string and an Interval.
            List<Data> groupedData = new List<Data>();
            foreach (var g in olapData.Data)
            {
                var curr = new Data();
                // The interval comes from the closing hour but the day comes from the open date.
                // An order closed after midnight therefore counts as Night of the day it was
                // opened.
                int closingHour = g.CloseTime.Hour;
                string dateTStr = g.OpenDateTyped.ToString("dd.MM.yy");
                // Morning covers hours 6 to 11, Day 12 to 17, Evening 18 to 23 and Night 0 to 5.
                // For example, a close at 17:45 gives hour 17, which is Day.
                if (closingHour >= 6 && closingHour < 12)
                {
                    // A linear search looks for an existing bucket. If none is found, a new bucket
                    // with default totals is added to the list before the sums below are applied
                    // to it.
                    curr = groupedData.FirstOrDefault(i => i.OpenDateTyped.ToString("dd.MM.yy") == dateTStr && i.Interval == Interval.Morning);
                    if (curr == null)
                    {
                        curr = new Data() { Interval = Interval.Morning };
                        groupedData.Add(curr);
                    }
                }
                else if (closingHour >= 12 && closingHour < 18)
                {
                    curr = groupedData.FirstOrDefault(i => i.OpenDateTyped.ToString("dd.MM.yy") == dateTStr && i.Interval == Interval.Day);
                    if (curr == null)
                    {
                        curr = new Data() { Interval = Interval.Day };
                        groupedData.Add(curr);
                    }
                }
                else if (closingHour >= 18 && closingHour <= 23)
                {
                    curr = groupedData.FirstOrDefault(i => i.OpenDateTyped.ToString("dd.MM.yy") == dateTStr && i.Interval == Interval.Evening);
                    if (curr == null)
                    {
                        curr = new Data() { Interval = Interval.Evening };
                        groupedData.Add(curr);
                    }
                }
                else if (closingHour >= 0 && closingHour < 6)
                {
                    curr = groupedData.FirstOrDefault(i => i.OpenDateTyped.ToString("dd.MM.yy") == dateTStr && i.Interval == Interval.Night);
                    if (curr == null)
                    {
                        curr = new Data() { Interval = Interval.Night };
                        groupedData.Add(curr);
                    }
                }
                else
                {
                    PluginContext.Log.Warn("Entity does not meet conditions \n" + Newtonsoft.Json.JsonConvert.SerializeObject(g));
                }

                #region +=
                // The sums accumulate into the bucket. GuestNum and UniqOrderId are summed as
                // well, because the output averages are later divided by these totals.
                curr.DishDiscountSumInt += g.DishDiscountSumInt;
                curr.ProductCostBaseProductCost += g.ProductCostBaseProductCost;
                curr.DishAmountInt += g.DishAmountInt;
                curr.DiscountSum += g.DiscountSum;
                curr.GuestNum += g.GuestNum;
                curr.DishDiscountSumIntaverage += g.DishDiscountSumIntaverage;
                // CloseTime and OpenDateTyped are overwritten by each row. The bucket keeps the
                // last row's full OpenDateTyped, which is the grouping key below.
                curr.CloseTime = g.CloseTime;
                curr.OpenDateTyped = g.OpenDateTyped;
                curr.UniqOrderId += g.UniqOrderId;
                #endregion
            }
            /// Дорисовать не хватающий интервал
            /// Утро 06:00-12:00
            /// День 12:00-18:00
            /// Вечер 18:00-23:59
            /// Ночь 00:00-06:00
            foreach (var p in groupedData.GroupBy(g => g.OpenDateTyped))
            {
                // GroupBy reads the whole list when the loop starts, so zero rows added inside the
                // loop are not regrouped and do not disturb the iteration. Each missing interval
                // gets a row whose CloseTime hour lies inside its range (8, 13, 19 or 1) and whose
                // OpenDateTyped is midnight of the group's day.
                if (!p.Any(i => i.Interval == Interval.Morning))
                {
                    // These rows have zero revenue, so the output computes zero averages for them.
                    groupedData.Add(new Data
                    {
                        CloseTime = new DateTime(p.First().CloseTime.Year, p.First().CloseTime.Month, p.First().CloseTime.Day, 8, 0, 0),
                        OpenDateTyped = new DateTime(p.First().OpenDateTyped.Year, p.First().OpenDateTyped.Month, p.First().OpenDateTyped.Day, 00, 00, 00),
                        Interval = Interval.Morning,
                        DishDiscountSumInt = decimal.Zero,
                        DiscountSum = decimal.Zero,
                        GuestNum = 0,
                        DishAmountInt = decimal.Zero,
                        DishDiscountSumAverageByGuest = decimal.Zero,
                        DishDiscountSumIntaverage = decimal.Zero
                    });
                }
                if (!p.Any(i => i.Interval == Interval.Day))
                {
                    groupedData.Add(new Data
                    {
                        CloseTime = new DateTime(p.First().CloseTime.Year, p.First().CloseTime.Month, p.First().CloseTime.Day, 13, 0, 0),
                        OpenDateTyped = new DateTime(p.First().OpenDateTyped.Year, p.First().OpenDateTyped.Month, p.First().OpenDateTyped.Day, 00, 00, 00),
                        Interval = Interval.Day,
                        DishDiscountSumInt = decimal.Zero,
                        DiscountSum = decimal.Zero,
                        GuestNum = 0,
                        DishAmountInt = decimal.Zero,
                        DishDiscountSumAverageByGuest = decimal.Zero,
                        DishDiscountSumIntaverage = decimal.Zero
                    });
                }
                if (!p.Any(i => i.Interval == Interval.Evening))
                {
                    groupedData.Add(new Data
                    {
                        CloseTime = new DateTime(p.First().CloseTime.Year, p.First().CloseTime.Month, p.First().CloseTime.Day, 19, 0, 0),
                        OpenDateTyped = new DateTime(p.First().OpenDateTyped.Year, p.First().OpenDateTyped.Month, p.First().OpenDateTyped.Day, 00, 00, 00),
                        Interval = Interval.Evening,
                        DishDiscountSumInt = decimal.Zero,
                        DiscountSum = decimal.Zero,
                        GuestNum = 0,
                        DishAmountInt = decimal.Zero,
                        DishDiscountSumAverageByGuest = decimal.Zero,
                        DishDiscountSumIntaverage = decimal.Zero
                    });
                }
                if (!p.Any(i => i.Interval == Interval.Night))
                {
                    groupedData.Add(new Data
                    {
                        CloseTime = new DateTime(p.First().CloseTime.Year, p.First().CloseTime.Month, p.First().CloseTime.Day, 01, 0, 0),
                        OpenDateTyped = new DateTime(p.First().OpenDateTyped.Year, p.First().OpenDateTyped.Month, p.First().OpenDateTyped.Day, 00, 00, 00),
                        Interval = Interval.Night,
                        DishDiscountSumInt = decimal.Zero,
                        DiscountSum = decimal.Zero,
                        GuestNum = 0,
                        DishAmountInt = decimal.Zero,
                        DishDiscountSumAverageByGuest = decimal.Zero,
                        DishDiscountSumIntaverage = decimal.Zero,
                    });
                }
            }
            // Rows are sorted by day and then by the numeric order of the Interval enum, so each
            // day's intervals appear together. The averages are recomputed from the bucket totals
            // instead of being taken from the server rows. For example, revenue 1500 with GuestNum
            // 3 gives 500 per guest. A bucket with zero revenue, zero guests or zero orders gets
            // 0, which also avoids dividing by zero.
            var dataToWrite = groupedData
                .OrderBy(d => d.OpenDateTyped.Date)
                .ThenBy(i => i.Interval)
                .Select(x => new
                {
                    DateT = x.OpenDateTyped.ToString("dd.MM.yy"),
                    x.Interval,
                    // Выручка со скидкой
                    DishDiscountSumInt = x.DishDiscountSumInt.Round(2),
                    // Оплата сырьем выручка со скидкой (компонент)
                    Margin = (x.DishDiscountSumInt.Round(2) - x.ProductCostBaseProductCost.Round(2)),
                    DiscountSum = x.DiscountSum.Round(2),
                    x.GuestNum,
                    DishAmountInt = x.DishAmountInt.Round(),
                    DishDiscountSumAverageByGuest = x.DishDiscountSumInt > decimal.Zero && x.GuestNum > 0 ?
                                                    (x.DishDiscountSumInt / Convert.ToDecimal(x.GuestNum)).Round(2) : decimal.Zero,
                    DishDiscountSumIntaverage = x.DishDiscountSumInt > decimal.Zero && x.UniqOrderId > 0 ?
                                                (x.DishDiscountSumInt / Convert.ToDecimal(x.UniqOrderId)).Round(2) : decimal.Zero
                })
                .ToList();
            // Every OpenDateTyped value in the report has at least one row for each of the four
            // intervals.
            return dataToWrite;
        }
    }
}

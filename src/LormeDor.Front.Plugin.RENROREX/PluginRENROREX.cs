/*
 * Front-end plugin that builds three OLAP reports for a date period, saves them as CSV files and
 * emails them. The period comes either from a plugin-menu button, where the user picks start and
 * end dates, or automatically when the cafe session closes, covering the last five days. Both
 * paths end in SendReport. That method clears the storage directory, queries the server with one
 * token, writes the files and sends every file left in the directory. The subscriptions made in
 * the constructor are held until Dispose.
 */
using LormeDor.Front.Plugin.RENROREX.Clients;
using LormeDor.Front.Plugin.RENROREX.Helpers;
using LormeDor.Front.Plugin.RENROREX.Models;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LormeDor.Front.Plugin.RENROREX
{
    [PluginLicenseModuleId(21016318)]
    internal sealed class PluginRENROREX : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Holds the session-closing subscription and the menu button. Enumerating a stack yields
        /// items in reverse order, so the button is disposed first.
        /// </summary>
        readonly Stack<IDisposable> _subscribers = new Stack<IDisposable>();

        public PluginRENROREX()
        {
            // A failure here is only logged, so the plugin still loads with whichever
            // subscriptions were pushed before the error.
            try
            {
                _subscribers.Push(PluginContext.Notifications.CafeSessionClosing.Subscribe(x => { OnCloseSession(x.Item1, x.Item2); }));
                _subscribers.Push(PluginContext.Operations.AddButtonToPluginsMenu(
                    "PluginRENROREX",
                    OlapByPeriodButtonCallback
                ));
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }

        public void Dispose()
        {
            foreach (var disposable in _subscribers)
                disposable?.Dispose();
        }

        /// <summary>
        /// Async void handler: it returns to the caller at its first await, so exceptions thrown
        /// after that never reach the caller. SendReport catches its own exceptions.
        /// </summary>
        private async void OlapByPeriodButtonCallback((IViewManager viewManager, IReceiptPrinter printer) tuple)
        {
            DateTime? dateFrom = null;
            DateTime? dateTo = null;

            string textDateFrom = "Начало периода";
            string textDateTo = "Конец периода";

            // Index -1 means the chooser was closed without a choice, 0 picks the start date and 1
            // picks the end date.
            var index = tuple.viewManager.ShowChooserPopup("Выберите период", new List<string> { textDateFrom, textDateTo }, -1, ButtonWidth.Average);

            var isPeriodChoose = false;
            while (!isPeriodChoose)
            {
                if (index == -1) return;
                if (index == 0)
                {

                    // The calendar allows dates from three months back up to today.
                    dateFrom = tuple.viewManager.ShowCalendarPopup(DateTime.Today, "Выбор периода", DateTime.Today.AddMonths(-3), DateTime.Today);

                    // If the calendar is cancelled, the label is parsed back instead. It parses
                    // only when it already holds a date picked earlier, so cancelling keeps the
                    // previous choice. The initial label text does not parse, which leaves the
                    // date null.
                    if (dateFrom.HasValue)
                        textDateFrom = dateFrom.Value.ToString("yyyy-MM-dd");
                    else if (DateTime.TryParse(textDateFrom, out DateTime dFrom))
                        dateFrom = dFrom;
                }
                if (index == 1)
                {

                    dateTo = tuple.viewManager.ShowCalendarPopup(DateTime.Today, "Выбор периода", DateTime.Today.AddMonths(-3), DateTime.Today);

                    if (dateTo.HasValue)
                        textDateTo = dateTo.Value.ToString("yyyy-MM-dd");
                    else if (DateTime.TryParse(textDateTo, out DateTime dTo))
                        dateTo = dTo;
                }

                // A reversed period ends the whole flow rather than asking again.
                if (dateFrom != null && dateTo != null && dateFrom > dateTo)
                {
                    PluginContext.Operations.AddErrorMessage("Выбран некорректный период даты", "PluginRENROREX");
                    PluginContext.Log.Error("Incorrect date period is selected");
                    return;
                }

                // Until both dates are set, the chooser reopens and shows the chosen dates in
                // place of the labels. For example, picking the start first leaves the end null,
                // so the loop asks again; picking the end next sets both and exits the loop.
                if (dateTo.HasValue && dateFrom.HasValue)
                    isPeriodChoose = true;
                else index = tuple.viewManager.ShowChooserPopup("Выберите период", new List<string> { textDateFrom, textDateTo }, -1, ButtonWidth.Wide);

            }

            if (dateFrom != null && dateTo != null && dateFrom > dateTo)
            {
                PluginContext.Operations.AddErrorMessage("Выбран некорректный период даты", "PluginRENROREX");
                PluginContext.Log.Error("Incorrect date period is selected");
                return;
            }
            // By this point both labels hold yyyy-MM-dd strings, and these are what the report
            // queries receive.
            await SendReport(textDateFrom, textDateTo);
        }


        private async void OnCloseSession(IReceiptPrinter printer, IViewManager vm)
        {
            try
            {
                
                // The automatic period runs from five days before now to today, both formatted as
                // yyyy-MM-dd.
                var dateFrom = DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd");

                var dateTo = DateTime.Now.ToString("yyyy-MM-dd");
                await SendReport(dateFrom, dateTo);
            }

            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Any failure along the way shows one error message to the user and logs the exception.
        /// The success notification appears only if every step completes.
        /// </summary>
        private async Task SendReport(string dateFrom, string dateTo )
        {
            // Deleting every stored file first means the list mailed at the end holds only the
            // files this run writes.
            try
            {

                // Clearing files from previous session.
                FileSystemHelper.DeleteOldReports();

                //Getting API Token
                var token = await ApiClient.GetToken();

                // The three queries share one token and differ only in the fields they group by:
                // close time with open date, open date with dish group, and open date alone.
                Responce apiResultTimeIntervalReport, apiResultDishReport, apiResultGeneralReport;
                try
                {
                    apiResultTimeIntervalReport = await ApiClient.GetOlap(dateFrom, dateTo, new List<string>
                            { "CloseTime", "OpenDate.Typed" }, token, "TimeIntervalReport");

                    apiResultDishReport = await ApiClient.GetOlap(dateFrom, dateTo, new List<string>
                            { "OpenDate.Typed", "DishGroup" }, token, "DishReport");

                    apiResultGeneralReport = await ApiClient.GetOlap(dateFrom, dateTo, new List<string>
                            { "OpenDate.Typed" }, token, "GeneralReport");
                }
                finally
                {
                    // Releasing token to prevent locking maximum amount of simultaneous API sessions
                    await ApiClient.ReleaseToken(token);
                }

                //Convert data to write in CSV file.
                var generalReportToWrite = OlapConvertDataHelper.GeneralOlapToWrite(apiResultGeneralReport);
                var dishReportToWrite = OlapConvertDataHelper.DishesOlapToWrite(apiResultDishReport);
                var timeReportToWrite = OlapConvertDataHelper.TimeIntervalOlapToWrite(apiResultTimeIntervalReport);

                // Write files .csv
                var csvHelper = new Helpers.CsvHelper();

                // WriteCsv swallows I/O errors, so a report that fails to save is simply missing
                // from the mailed list and does not stop the send.
                csvHelper.WriteCsv(generalReportToWrite, "GeneralReport",false);
                csvHelper.WriteCsv(dishReportToWrite, "DishReport",false);
                csvHelper.WriteCsv(timeReportToWrite, "TimeIntervalReport",false);

                //Sending files by mail
                await EmailClient.Sent(FileSystemHelper.GetReportsList());

                PluginContext.Operations.AddNotificationMessage("Отчеты за период с " + dateFrom + " по " + dateTo + " успешно отправлены!", "PluginRENROREX");
            }

            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage("Отчеты не были отправлены, подробности в логе плагина!", "PluginRENROREX");
                PluginContext.Log.Error(e.Message, e);
            }
        }
    }
}

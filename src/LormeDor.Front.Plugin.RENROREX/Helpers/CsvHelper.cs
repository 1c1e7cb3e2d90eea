/*
 * Writes a sequence of records to a pipe-delimited CSV file in the plugin's data storage
 * directory, using windows-1251 encoding, ru-RU culture formatting and no header row. The records
 * are either written directly or, when the input is a list of lists, each inner sequence is
 * written in turn into the same file.
 */
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using CsvWriter = CsvHelper.CsvWriter;
using CsvConfiguration = CsvHelper.Configuration.CsvConfiguration;

namespace LormeDor.Front.Plugin.RENROREX.Helpers
{
    public class CsvHelper
    {
        public void WriteCsv(IEnumerable<object> dataToWrite, string reportName, bool isDataList)
        {
            var dataPath = PluginContext.Integration.GetDataStorageDirectoryPath();
            // The name is the report name followed by the current local time as day-month-year, a
            // T, then hour-minute. Because append is false, a second call with the same name in
            // the same minute overwrites the earlier file.
            var file = Path.Combine(dataPath, $"{reportName}{DateTime.Now.ToString("dd-MM-yyyyTHH-mm")}.csv");

            try
            {
                using (var writer = new StreamWriter(file, false, Encoding.GetEncoding("windows-1251")))
                using (var csv = new CsvWriter(writer,
                    new CsvConfiguration(CultureInfo.GetCultureInfo("ru-Ru"))
                    {
                        HasHeaderRecord = false,
                        Delimiter = "|"
                    }))
                {
                    // When isDataList is true, every element must itself be an
                    // IEnumerable<object>. Any other element fails the cast, which the general
                    // catch logs and rethrows.
                    if (isDataList)
                        foreach (IEnumerable<object> item in dataToWrite)
                        {
                            csv.WriteRecords(item);
                        }
                    else csv.WriteRecords(dataToWrite);
                    PluginContext.Log.Info("Report file was write to .csv " + reportName + "!");
                }
            }
            catch (IOException e)
            {
                // I/O failures are only logged, so the caller carries on as if the file had been
                // written.
                PluginContext.Log.Error(e.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
                throw;
            }
        }
    }
}

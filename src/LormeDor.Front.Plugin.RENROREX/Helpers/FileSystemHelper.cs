/*
 * Lists and clears the files in the plugin's data storage directory, which is the same directory
 * the CSV writer saves reports to. Both methods do nothing when the directory is missing. They log
 * and swallow I/O errors, and log then rethrow anything else.
 */
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LormeDor.Front.Plugin.RENROREX.Helpers
{
    public class FileSystemHelper
    {
        /// <summary>
        /// Read once, when the type is first used, so later changes to the storage path are not
        /// seen.
        /// </summary>
        private static readonly string reportsFilesPath = PluginContext.Integration.GetDataStorageDirectoryPath();

        public static List<string> GetReportsList()
        {
            List<string> result = new List<string>();
            try
            {
                // A missing directory yields an empty list rather than an error.
                if (Directory.Exists(reportsFilesPath))
                {
                    // Only files directly in the directory are returned, as full paths, and they
                    // can be of any kind, not just CSV files.
                    var files = Directory.GetFiles(reportsFilesPath).ToList();
                    foreach (var file in files)
                    {
                        result.Add(file);
                    }
                }
            }
            catch (IOException e)
            {
                PluginContext.Log.Error(e.Message);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.Message);
                throw;
            }

            return result;
        }

        public static void DeleteOldReports()
        {
            try
            {
                if (Directory.Exists(reportsFilesPath))
                {
                    // Every file is deleted, not only earlier reports. If one deletion throws an
                    // IOException, the loop stops there, the remaining files stay, and only the
                    // error is logged.
                    Directory.GetFiles(reportsFilesPath).ToList().ForEach(f =>
                    {
                        File.Delete(f);
                    });
                    PluginContext.Log.Info("Old reports files was deleted!");
                }
            }
            catch (IOException e)
            {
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

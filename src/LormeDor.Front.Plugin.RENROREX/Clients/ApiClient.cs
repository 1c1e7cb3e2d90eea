/*
 * Wraps the iiko server REST calls the plugin uses. GetToken logs in and returns a session key,
 * GetOlap posts a SALES OLAP request with that key, and ReleaseToken logs the key out, so callers
 * use them in that order. A null token passes through this chain: GetToken returns null on any
 * failure, and GetOlap and ReleaseToken then log an error and return without sending a request.
 * The connection settings are static fields, so they are read from the plugin settings once, when
 * the type is first used; later changes to those settings are not picked up. Each call creates and
 * disposes its own HttpClient.
 */
using LormeDor.Front.Plugin.RENROREX.Models;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace LormeDor.Front.Plugin.RENROREX.Clients
{
    /// <summary>
    /// Api клиент iiko
    /// </summary>
    public class ApiClient
    {
        /// <summary>
        /// Логин iiko
        /// </summary>
        static string login = Properties.Settings.Default.IikoLogin;
        /// <summary>
        /// Пароль iiko
        /// </summary>
        static string password = Properties.Settings.Default.IikoPassword;
        /// <summary>
        /// Имя сервера iiko
        /// </summary>
        static string serverAdress = Properties.Settings.Default.IikoServerAdress;
        /// <summary>
        /// Порт iiko
        /// </summary>
        static string port = Properties.Settings.Default.IikoServerPort;
        /// <summary>
        /// Получение токена авторизации
        /// </summary>
        /// <returns></returns>
        public static async Task<string> GetToken()
        {
            // Stays empty if the request throws, and the check below turns that into a null
            // result.
            string token = string.Empty;
            // Every exception is caught and only logged, so GetToken never throws, and callers
            // learn of a failure only through the null return.
            try
            {
                // Создать url для запроса
                var url = new Uri(serverAdress + ":" + port + "/resto/api/auth?login=" + login + "&pass=" + password);
                // The whole response body is read and used as the token before the client is
                // disposed.
                using (HttpClient client = new HttpClient())
                {
                    // Получение токена
                    token = await (await client.GetAsync(url)).Content.ReadAsStringAsync();
                }
            }
            catch (HttpRequestException ex)
            {
                PluginContext.Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                // Other failures land here and are logged the same way, for example a
                // UriFormatException from building the URL out of the settings.
                PluginContext.Log.Error(ex.Message);
            }
            // Null, not an empty string, is the failure signal that GetOlap and ReleaseToken check
            // for.
            if (string.IsNullOrEmpty(token))
                return null;
            PluginContext.Log.Info("Token has been received!");
            return token;
        }

        /// <summary>
        /// Освобождения токена авторизации
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async Task ReleaseToken(string token)
        {
            // A null token means GetToken failed and has already logged why, so no logout request
            // is sent.
            if (token == null) { PluginContext.Log.Error("Failed to get token, see error messages above!"); return; }
            {
                // Создать url для запроса
                var url = new Uri(serverAdress + ":" + port + "/resto/api/logout?key=" + token);
                try
                {
                    // Unlike GetToken, failures here are logged and then rethrown, so the
                    // exception reaches the caller's await.
                    using (HttpClient client = new HttpClient())
                    {
                        // Отправить запрос на освобождения токена
                        var response = await client.GetAsync(url);
                        // A non-success status is not treated as an error: nothing is logged and
                        // the method completes normally.
                        if (response.IsSuccessStatusCode)
                            PluginContext.Log.Info("Token was released");
                    }
                }
                catch (HttpRequestException e)
                {
                    PluginContext.Log.Error("Got HttpRequestException in ReleaseToken", e);
                    throw;
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error("Got " + e.GetType().Name + " in ReleaseToken", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Получить olap-отчет стандартным запросом
        /// </summary>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="groupBy"></param>
        /// <param name="token"></param>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public static async Task<Responce> GetOlap(string dateFrom, string dateTo, List<string> groupBy, string token, string reportName)
        {
            // Лог
            PluginContext.Log.Info("Execute the request " + reportName + " to get Olap responce");

            // This is the same null-token guard as in ReleaseToken. A null result from here makes
            // the OlapConvertDataHelper methods throw ArgumentException.
            if (token == null)
            {
                PluginContext.Log.Error("Failed to get token, see error messages above!");
                return null;
            }
            // Создать url для запроса
            var url = new Uri(serverAdress + ":" + port + "/resto/api/v2/reports/olap?key=" + token);
            // Filled only after a success status. The early return below leaves it unused.
            string responceData = string.Empty;
            // The report is SALES with no summary row, grouped by the caller's fields, with eight
            // fixed aggregates. The filters keep orders whose open date is in the inclusive
            // dateFrom..dateTo range and only NOT_DELETED orders. They drop both the
            // deleted-with-writeoff and deleted-without-writeoff values, and exclude every
            // restaurant group listed in the ExcludedRestGroups setting.
            try
            {
                // Создать таблицу запроса
                Request request = new Request
                {
                    ReportType = "SALES",
                    BuildSummary = false,
                    GroupByRowFields = groupBy,
                    AggregateFields = new List<string>
                    {"DishDiscountSumInt",
                    "ProductCostBase.ProductCost",
                    "DiscountSum",
                    "DishDiscountSumInt.averageByGuest",
                    "DishDiscountSumInt.average",
                    "GuestNum",
                    "DishAmountInt",
                    "UniqOrderId"},

                    Filters = new Filters
                    {
                        OpenDateTyped = new OpenDateTyped
                        {
                            FilterType = "DateRange",
                            PeriodType = "CUSTOM",
                            From = dateFrom,
                            To = dateTo,
                            IncludeLow = true,
                            IncludeHigh = true
                        },
                        OrderDeleted = new OrderDeleted
                        {
                            FilterType = "IncludeValues",
                            Values = new List<string> { "NOT_DELETED" }
                        },
                        DeletedWithWriteoff = new DeletedWithWriteoff
                        {
                            FilterType = "ExcludeValues",
                            Values = new List<string>
                            {
                                "DELETED_WITH_WRITEOFF",
                                "DELETED_WITHOUT_WRITEOFF"
                            }
                        },
                        RestorauntGroup = new RestorauntGroup
                        {
                            FilterType = "ExcludeValues",
                            Values = new List<string>()
                        }
                    }
                };
                // Исключить группы ресторанов из конфига
                if (Properties.Settings.Default.ExcludedRestGroups != null)
                    foreach (var nameGroup in Properties.Settings.Default.ExcludedRestGroups)
                        request.Filters.RestorauntGroup.Values.Add(nameGroup);
                // Перевести запрос в объект для отправки на сервер
                string requestJson = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                // The full request JSON goes to the info log before it is sent.
                PluginContext.Log.Info("REQUEST=========================================\n" + requestJson);

                var data = new StringContent(requestJson, Encoding.UTF8, "application/json");
                using (HttpClient client = new HttpClient())
                {
                    // Отправить запрос на сервер
                    var responce = await client.PostAsync(url, data);

                    // Вывести ошибку, если код состояния не 200
                    if (responce == null || !responce.IsSuccessStatusCode)
                    {
                        // A non-success status gives a warning and a null result rather than an
                        // exception, so callers must handle both a null return and a rethrown
                        // exception.
                        PluginContext.Log.Warn(String.Format("An error occurred while executing the olap report query {0}", responce.StatusCode));
                        return null;
                    }

                    // The raw body is kept so it can be deserialized after the client is disposed.
                    // The log line serializes the string again, so it appears there as a quoted,
                    // escaped JSON string.
                    responceData = await responce.Content.ReadAsStringAsync();
                    // И вывести в лог
                    PluginContext.Log.Info("RESPONCE=========================================\n" + Newtonsoft.Json.JsonConvert.SerializeObject(responceData));
                }
            }
            catch (HttpRequestException e)
            {
                PluginContext.Log.Error("Got HttpRequestException in GetOlap", e);
                // Transport and other errors inside the try are logged with the exception and
                // rethrown unchanged.
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got " + e.GetType().Name + " in GetOlap", e);
                throw;
            }
            // Deserialization is outside the try, so a body that does not fit Responce throws
            // without the GetOlap error log entry.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Responce>(responceData);
        }
    }
}

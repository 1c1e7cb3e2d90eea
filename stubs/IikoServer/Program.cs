// Stand-in for the iiko server's REST API (/resto/api): it issues and releases tokens and builds OLAP sales
// reports from a sales file, as the plugin's Clients/ApiClient.cs, Models/Request.cs and Models/Responce.cs ask for them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace IikoServer
{
    public static class Program
    {
        /// <summary>The plugin's default IikoServerAdress and IikoServerPort.</summary>
        const string DefaultUrl = "http://localhost:8081";

        // dotnet run --project stubs/IikoServer -- <sales file> <login> <password hash> [url]
        public static void Main(string[] args)
        {
            Start(args[0], args[1], args[2], args.Length > 3 ? args[3] : DefaultUrl).WaitForShutdown();
        }

        /// <summary>Starts serving on the url; the sales file is a JSON array of sale lines keyed by OLAP field names.</summary>
        public static WebApplication Start(string salesFile, string login, string passwordHash, string url = DefaultUrl)
        {
            var sales = JsonNode.Parse(File.ReadAllText(salesFile)).AsArray().Select(line => line.AsObject()).ToList();
            var tokens = new ConcurrentDictionary<string, bool>();
            var app = WebApplication.Create();
            app.Urls.Add(url);

            app.MapGet("/resto/api/auth", (HttpRequest request) =>
            {
                if (request.Query["login"] != login || request.Query["pass"] != passwordHash)
                    return Results.Unauthorized();
                var token = Guid.NewGuid().ToString();
                tokens[token] = true;
                return Results.Text(token);
            });
            app.MapGet("/resto/api/logout", (string key) => tokens.TryRemove(key, out _) ? Results.Ok() : Results.Unauthorized());
            app.MapPost("/resto/api/v2/reports/olap", (string key, JsonObject request) =>
                tokens.ContainsKey(key) ? Results.Text(new JsonObject { ["data"] = Olap(sales, request) }.ToJsonString(), "application/json")
                                        : Results.Unauthorized());

            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>Filters the sale lines, groups them by groupByRowFields and computes aggregateFields per group.</summary>
        static JsonArray Olap(List<JsonObject> sales, JsonObject request)
        {
            var groupBy = request["groupByRowFields"].AsArray().Select(field => (string)field).ToList();
            var kept = sales.Where(line => request["filters"].AsObject().All(filter => Keeps(line, filter.Key, filter.Value)));
            var data = new JsonArray();
            foreach (var group in kept.GroupBy(line => string.Join("|", groupBy.Select(field => line[field]?.ToJsonString()))))
            {
                var row = new JsonObject();
                foreach (var field in groupBy)
                    row[field] = group.First()[field]?.DeepClone();
                var orders = group.GroupBy(line => line["UniqOrderId"].ToJsonString()).ToList();
                // An order's guests are counted once, whatever number of lines it has.
                var guests = orders.Sum(order => Number(order.First(), "GuestNum"));
                foreach (var field in request["aggregateFields"].AsArray().Select(field => (string)field))
                {
                    if (field == "UniqOrderId")
                        row[field] = orders.Count;
                    else if (field == "GuestNum")
                        row[field] = guests;
                    else if (field.EndsWith(".averageByGuest"))
                        row[field] = guests == 0 ? null : (JsonNode)(group.Sum(line => Number(line, field[..^".averageByGuest".Length])) / guests);
                    else if (field.EndsWith(".average"))
                        row[field] = group.Sum(line => Number(line, field[..^".average".Length])) / orders.Count;
                    else
                        row[field] = group.Sum(line => Number(line, field));
                }
                data.Add(row);
            }
            return data;
        }

        static decimal Number(JsonObject line, string field) => line[field]?.GetValue<decimal>() ?? 0;

        static bool Keeps(JsonObject line, string field, JsonNode filter)
        {
            var value = line[field]?.ToString();
            switch ((string)filter["filterType"])
            {
                case "DateRange":
                    var date = DateTime.Parse(value, CultureInfo.InvariantCulture);
                    var from = DateTime.Parse((string)filter["from"], CultureInfo.InvariantCulture);
                    var to = DateTime.Parse((string)filter["to"], CultureInfo.InvariantCulture);
                    return (date > from || (bool)filter["includeLow"] && date == from)
                        && (date < to || (bool)filter["includeHigh"] && date == to);
                case "IncludeValues":
                    return filter["values"].AsArray().Any(v => (string)v == value);
                case "ExcludeValues":
                    return !filter["values"].AsArray().Any(v => (string)v == value);
                default:
                    throw new NotSupportedException("filterType " + filter["filterType"]);
            }
        }
    }
}

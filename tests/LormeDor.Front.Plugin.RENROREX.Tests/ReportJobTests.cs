/*
 * Runs the plugin end to end inside FrontHost against the IikoServer and MailServer stubs, then
 * checks the mail it sends. Each test starts its own Servers with the sale lines it needs. It
 * drives either the plugins-menu button or the cafe-session close through a scripted input, waits
 * for the plugin's closing message in the output, and reads the CSV attachments back from the
 * saved .eml files. Servers changes the process-wide Settings.Default and the certificate
 * callback, which is one more reason these tests share the Front collection with FrontHostTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LormeDor.Front.Plugin.RENROREX.Properties;
using Microsoft.AspNetCore.Builder;
using MimeKit;
using Xunit;

namespace LormeDor.Front.Plugin.RENROREX.Tests
{
    [Collection("Front")]
    public class ReportJobTests
    {
        const int SmtpPort = 2526;

        /// <summary>IikoServer on the plugin's default url and login, and MailServer with the plugin's mail account.</summary>
        sealed class Servers : IDisposable
        {
            /// <summary>
            /// A fresh folder for each Servers, so Mails() sees only the running test's messages.
            /// MailServer also writes its localhost.pem here.
            /// </summary>
            public readonly string Mailbox = Path.Combine(Path.GetTempPath(), "renrorex-mailbox-" + Guid.NewGuid().ToString("N"));
            readonly WebApplication iiko;
            readonly SmtpServer.SmtpServer mail;

            public Servers(params Dictionary<string, object>[] sales)
            {
                var salesFile = Path.Combine(Path.GetTempPath(), "renrorex-sales-" + Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(salesFile, System.Text.Json.JsonSerializer.Serialize(sales));
                // No url is passed, so IikoServer listens on its default url. The plugin's own
                // IikoLogin and IikoPassword settings are the credentials it accepts.
                iiko = IikoServer.Program.Start(salesFile, Settings.Default.IikoLogin, Settings.Default.IikoPassword);
                mail = MailServer.Program.Start(SmtpPort, Mailbox, Settings.Default.EmailClientLogin, Settings.Default.EmailClientPass);
                // Points the plugin's mail client at the MailServer on SmtpPort. Settings.Default
                // is shared by the whole process.
                Settings.Default.EmailSmtpServer = "localhost";
                Settings.Default.EmailSmtpPort = SmtpPort;
                // Trust the MailServer's own certificate, that one only.
                var certificate = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(Mailbox, "localhost.pem")));
#pragma warning disable SYSLIB0014
                // This must come after MailServer.Program.Start, which writes localhost.pem. A
                // certificate is accepted when its hash equals that file's, whatever the chain
                // errors.
                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                    cert != null && cert.GetCertHashString() == certificate.GetCertHashString();
#pragma warning restore SYSLIB0014
            }

            /// <summary>
            /// The *.eml pattern leaves out localhost.pem, which sits in the same folder.
            /// </summary>
            public List<MimeMessage> Mails() => Directory.GetFiles(Mailbox, "*.eml").Select(f => MimeMessage.Load(f)).ToList();

            public void Dispose()
            {
                // Stops the iiko web app, then asks the SMTP server to shut down and waits until
                // it has done so.
                iiko.DisposeAsync().AsTask().Wait();
                mail.Shutdown();
                mail.ShutdownTask.Wait();
            }
        }

        /// <summary>
        /// Builds one OLAP sale line keyed by the field names IikoServer filters and groups on. Any
        /// deleted value other than NOT_DELETED sets OrderDeleted to DELETED and is kept in
        /// DeletedWithWriteoff. For example, Sale(2, 19, ...) opens two days before today and
        /// closes that day at 19:00:00.
        /// </summary>
        static Dictionary<string, object> Sale(int daysAgo, int closeHour, string dishGroup, string order, int guests,
            decimal sum, decimal cost, decimal discount, decimal amount, string deleted = "NOT_DELETED", string restaurantGroup = "Main hall")
        {
            var day = DateTime.Today.AddDays(-daysAgo);
            return new Dictionary<string, object>
            {
                ["OpenDate.Typed"] = day.ToString("yyyy-MM-dd"),
                ["CloseTime"] = day.AddHours(closeHour).ToString("yyyy-MM-ddTHH:mm:ss"),
                ["DishGroup"] = dishGroup,
                ["UniqOrderId"] = order,
                ["GuestNum"] = guests,
                ["OrderDeleted"] = deleted == "NOT_DELETED" ? "NOT_DELETED" : "DELETED",
                ["DeletedWithWriteoff"] = deleted,
                ["RestorauntGroup"] = restaurantGroup,
                ["DishDiscountSumInt"] = sum,
                ["ProductCostBase.ProductCost"] = cost,
                ["DiscountSum"] = discount,
                ["DishAmountInt"] = amount,
            };
        }

        /// <summary>
        /// Gives the same day as Sale(daysAgo, ...) does. yyyy-MM-dd is the format of the popups
        /// and the plugin's messages, and dd.MM.yy the format of the CSV rows.
        /// </summary>
        static string Day(int daysAgo, string format) => DateTime.Today.AddDays(-daysAgo).ToString(format);

        /// <summary>The rows of the report's CSV attachment, read in windows-1251.</summary>
        static List<string> Rows(MimeMessage mail, string report)
        {
            // Single throws unless exactly one attachment name starts with the report name.
            var part = mail.Attachments.OfType<MimePart>().Single(a => a.FileName.StartsWith(report));
            using (var content = new MemoryStream())
            {
                part.Content.DecodeTo(content);
                // RemoveEmptyEntries drops empty pieces, such as one after a final line break.
                return Encoding.GetEncoding("windows-1251").GetString(content.ToArray())
                    .Split("\r\n", StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        /// <summary>
        /// Three of the seven lines are left out of every report: the deleted one, the one in
        /// RestGroup 1 and the one from three days ago. For two days ago the revenue is 300 + 100 +
        /// 150 = 550 and the margin 550 − 170 = 380. IikoServer counts order-1's 2 guests once, so
        /// with order-2 there are 3 guests, giving 183,33 per guest and 550 / 2 orders = 275.
        /// </summary>
        [Fact]
        public void Button_SendsTheReportsForTheChosenPeriod()
        {
            using (var servers = new Servers(
                Sale(2, 10, "Kitchen", "order-1", 2, 300, 100, 0, 2),
                Sale(2, 10, "Bar", "order-1", 2, 100, 20, 10.5m, 1),
                Sale(2, 19, "Kitchen", "order-2", 1, 150, 50, 0, 1),
                Sale(1, 11, "Bar", "order-3", 1, 80.5m, 30, 0, 2),
                Sale(2, 12, "Kitchen", "deleted", 1, 999, 1, 0, 1, deleted: "DELETED_WITH_WRITEOFF"),
                Sale(1, 12, "Kitchen", "excluded", 1, 777, 1, 0, 1, restaurantGroup: "RestGroup 1"),
                Sale(3, 10, "Kitchen", "before the period", 1, 555, 1, 0, 1)))
            {
                // The plugins-menu button, then start and end of the period in the popups.
                var (_, output) = FrontHostTests.RunFront($"1\n1\n{Day(2, "yyyy-MM-dd")}\n2\n{Day(1, "yyyy-MM-dd")}\nquit\n");

                FrontHostTests.WaitFor(output, $"Отчеты за период с {Day(2, "yyyy-MM-dd")} по {Day(1, "yyyy-MM-dd")} успешно отправлены!");
                // All three reports arrive as attachments of a single mail.
                var mail = Assert.Single(servers.Mails());
                Assert.Equal("reports@mail.example", mail.To.Mailboxes.Single().Address);
                Assert.Equal(3, mail.Attachments.Count());
                // In the dish report, Kitchen two days ago is 300 + 150 = 450, which gives 150
                // over 3 guests and 225 over 2 orders. In the time interval report, order-1 closes
                // at 10 (Morning) and order-2 at 19 (Evening), while the deleted line at 12 leaves
                // Day at zero.
                string d1 = Day(2, "dd.MM.yy"), d2 = Day(1, "dd.MM.yy");
                // date|revenue|margin|discount|guests|dishes|per guest|per order
                Assert.Equal(new[] { $"{d1}|550|380|10,5|3|4|183,33|275", $"{d2}|80,5|50,5|0|1|2|80,5|80,5" }, Rows(mail, "GeneralReport"));
                // date|dish group|revenue|margin|discount|dishes|per guest|per order
                Assert.Equal(new[]
                {
                    $"{d1}|Kitchen|450|300|0|3|150|225",
                    $"{d1}|Bar|100|80|10,5|1|50|100",
                    $"{d2}|Bar|80,5|50,5|0|2|80,5|80,5",
                }, Rows(mail, "DishReport"));
                // date|interval|revenue|margin|discount|guests|dishes|per guest|per order
                Assert.Equal(new[]
                {
                    $"{d1}|Morning|400|280|10,5|2|3|200|400",
                    $"{d1}|Day|0|0|0|0|0|0|0",
                    $"{d1}|Evening|150|100|0|1|1|150|150",
                    $"{d1}|Night|0|0|0|0|0|0|0",
                    $"{d2}|Morning|80,5|50,5|0|1|2|80,5|80,5",
                    $"{d2}|Day|0|0|0|0|0|0|0",
                    $"{d2}|Evening|0|0|0|0|0|0|0",
                    $"{d2}|Night|0|0|0|0|0|0|0",
                }, Rows(mail, "TimeIntervalReport"));
            }
        }

        [Fact]
        public void Button_WithTheStartAfterTheEnd_SendsNothing()
        {
            using (var servers = new Servers(Sale(1, 11, "Bar", "order-1", 1, 80, 30, 0, 2)))
            {
                // Day(1) is chosen as the start and Day(2) as the end, so the start falls after
                // the end.
                var (_, output) = FrontHostTests.RunFront($"1\n1\n{Day(1, "yyyy-MM-dd")}\n2\n{Day(2, "yyyy-MM-dd")}\nquit\n");

                var text = FrontHostTests.WaitFor(output, "Error message from PluginRENROREX: Выбран некорректный период даты");
                // The job would have cleared the data folder before its first await.
                Assert.DoesNotContain("Old reports files was deleted!", text);
                // With the period rejected, the mailbox stays empty.
                Assert.Empty(servers.Mails());
            }
        }

        [Fact]
        public void Button_WhenAReportRequestFails_StillReleasesTheToken()
        {
            // An order still open has no close time: the plugin can't read the time interval report.
            var openOrder = Sale(0, 11, "Bar", "order-1", 1, 80, 30, 0, 2);
            // Without CloseTime, IikoServer groups the time interval report by a missing value and
            // returns a row whose CloseTime is null.
            openOrder.Remove("CloseTime");
            using (var servers = new Servers(openOrder))
            {
                // Today is both start and end, so the open order falls inside the period.
                var (_, output) = FrontHostTests.RunFront($"1\n1\n{Day(0, "yyyy-MM-dd")}\n2\n{Day(0, "yyyy-MM-dd")}\nquit\n");

                var text = FrontHostTests.WaitFor(output, "Error message from PluginRENROREX: Отчеты не были отправлены");
                // The logout must still be logged after the failed request.
                Assert.Contains("[INFO] Token was released", text);
                Assert.Empty(servers.Mails());
            }
        }

        [Fact]
        public void CafeSessionClosing_SendsTheReportsOfTheLastFiveDays()
        {
            // Five days ago and today fall inside the period chosen on close, while six days ago
            // does not.
            using (var servers = new Servers(
                Sale(5, 10, "Kitchen", "order-1", 1, 100, 40, 0, 1),
                Sale(0, 20, "Bar", "order-2", 2, 60, 20, 0, 2),
                Sale(6, 10, "Kitchen", "six days ago", 1, 999, 1, 0, 1)))
            {
                // close fires CafeSessionClosing with no popups, so the plugin chooses the period
                // itself.
                var (_, output) = FrontHostTests.RunFront("close\nquit\n");

                // Today's row: 60 − 20 = 40 margin, 60 / 2 guests = 30 per guest and 60 for its
                // single order.
                FrontHostTests.WaitFor(output, $"Отчеты за период с {Day(5, "yyyy-MM-dd")} по {Day(0, "yyyy-MM-dd")} успешно отправлены!");
                var mail = Assert.Single(servers.Mails());
                Assert.Equal(new[] { $"{Day(5, "dd.MM.yy")}|100|60|0|1|1|100|100", $"{Day(0, "dd.MM.yy")}|60|40|0|2|2|30|60" },
                    Rows(mail, "GeneralReport"));
            }
        }
    }
}

// Stand-in for the SMTP server the plugin mails its reports through: STARTTLS with a self-signed certificate
// for localhost, authentication required, each accepted message saved as a .eml file in the mailbox folder.
using System;
using System.Buffers;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace MailServer
{
    public static class Program
    {
        // dotnet run --project stubs/MailServer -- <port> <mailbox folder> <user> <password>
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1], args[2], args[3]).ShutdownTask.Wait();
        }

        /// <summary>
        /// Starts serving on the port. The certificate is written as PEM to localhost.pem in the mailbox folder:
        /// a client trusts it with SSL_CERT_FILE pointing at that file.
        /// </summary>
        public static SmtpServer.SmtpServer Start(int port, string mailboxFolder, string user, string password)
        {
            Directory.CreateDirectory(mailboxFolder);
            var request = new CertificateRequest("CN=localhost", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            File.WriteAllText(Path.Combine(mailboxFolder, "localhost.pem"), certificate.ExportCertificatePem());

            var options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(b => b.Port(port).AuthenticationRequired().Certificate(certificate))
                .Build();
            var services = new ServiceProvider();
            services.Add(new Mailbox(mailboxFolder));
            services.Add(new DelegatingUserAuthenticator((context, u, p) => u == user && p == password));
            var server = new SmtpServer.SmtpServer(options, services);
            _ = server.StartAsync(CancellationToken.None);
            return server;
        }

        /// <summary>Saves each accepted message as a .eml file.</summary>
        sealed class Mailbox : MessageStore
        {
            readonly string folder;

            public Mailbox(string folder)
            {
                this.folder = folder;
            }

            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                var path = Path.Combine(folder, $"{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.eml");
                using (var file = File.Create(path))
                    foreach (var segment in buffer)
                        await file.WriteAsync(segment, cancellationToken);
                return SmtpResponse.Ok;
            }
        }
    }
}

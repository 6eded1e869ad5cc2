// Stands in for the update service at https://localhost:4595/ that SysaRio.Client and
// SetupHelper.DrabetiaHelper call: GET api/v1/Notifications answers the notifications of the JSON
// file it is started with; POST api/v4/Master/ScInstallationComplete appends the body to the
// record file and answers 200 when an ScAuthentication authorization header is there, else 401.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace UpdateService
{
    /// <summary>
    /// Usage: mono UpdateService.exe &lt;notifications.json&gt; &lt;record file&gt;; runs until
    /// killed. The first start for a HOME makes a self-signed certificate for localhost where
    /// Mono's HttpListener takes it and trusts it for that HOME with cert-sync --user.
    /// </summary>
    public static class Program
    {
        private const int Port = 4595;

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UpdateService.exe <notifications.json> <record file>");
                return 2;
            }
            MakeCertificate();
            var listener = new HttpListener();
            listener.Prefixes.Add($"https://localhost:{Port}/");
            listener.Start();
            Console.WriteLine($"listening on https://localhost:{Port}/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, args[0], args[1]);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {context.Response.StatusCode}");
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, string notificationsFile, string recordFile)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            if (request.HttpMethod == "GET" && path.Equals("/api/v1/Notifications", StringComparison.OrdinalIgnoreCase))
            {
                byte[] body = File.ReadAllBytes(notificationsFile);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else if (request.HttpMethod == "POST" && path.Equals("/api/v4/Master/ScInstallationComplete", StringComparison.OrdinalIgnoreCase))
            {
                string authorization = request.Headers["Authorization"] ?? string.Empty;
                if (!authorization.StartsWith("ScAuthentication ", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                {
                    File.AppendAllText(recordFile, reader.ReadToEnd() + Environment.NewLine);
                }
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        /// <summary>
        /// Mono's HttpListener reads the certificate and key of a port from
        /// ApplicationData/.mono/httplistener/PORT.cer and PORT.pvk.
        /// </summary>
        private static void MakeCertificate()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            string stem = Path.Combine(folder, Port.ToString());
            if (File.Exists(stem + ".cer"))
            {
                return;
            }
            Directory.CreateDirectory(folder);
            // HttpListener hands the key to Mono's TLS library with each part padded to its full
            // length, and that library refuses a part whose padding is not a minimal integer: make
            // keys until none is short.
            do
            {
                Run("openssl", $"genrsa -traditional -out \"{stem}.key\" 2048");
            }
            while (!FullLength(Run("openssl", $"asn1parse -in \"{stem}.key\"")));
            Run("openssl", $"req -x509 -key \"{stem}.key\" -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost -out \"{stem}.pem\"");
            Run("openssl", $"rsa -in \"{stem}.key\" -outform PVK -pvk-none -out \"{stem}.pvk\"");
            Run("cert-sync", $"--user \"{stem}.pem\"");
            Run("openssl", $"x509 -in \"{stem}.pem\" -outform DER -out \"{stem}.cer\"");
        }

        /// <summary>
        /// The INTEGERs of an RSA private key as asn1parse prints them (without sign byte):
        /// version, n, e, d, p, q, dp, dq, qinv; d is as long as n, the others half of it.
        /// </summary>
        private static bool FullLength(string asn1)
        {
            int[] lengths = Regex.Matches(asn1, @"INTEGER\s*:(\w+)").Cast<Match>().Select(m => m.Groups[1].Value.Length / 2).ToArray();
            return lengths[3] == lengths[1] && lengths.Skip(4).All(length => length == lengths[1] / 2);
        }

        private static string Run(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"{fileName} {arguments} failed: {output}");
                }
                return output;
            }
        }
    }
}

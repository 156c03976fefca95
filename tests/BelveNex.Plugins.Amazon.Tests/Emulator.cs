using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using BelveNex.Plugins.Runtime;
using Xunit;

namespace BelveNex.Plugins.Amazon.Tests
{
    /// <summary>Starts the AWS emulator (stubs/aws/server.py) on a free port for all tests.</summary>
    public sealed class Emulator : IDisposable
    {
        public static readonly string Root = FindRoot();
        private readonly Process process;
        public string Url { get; }

        public Emulator()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Root, "stubs", "aws", "server.py")}\" {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The AWS emulator did not start.");
        }

        /// <summary>Runs the steps after a create_session step named "s" for the given element.</summary>
        public TaskResult Run(string element, string steps)
        {
            string session = $"<{element} ACTIVITY=\"create_session\" SESSION=\"s\" ACCESSKEY=\"key\" SECRETKEY=\"secret\" SERVICEURL=\"{Url}\"/>";
            var output = new StringWriter();
            var runner = new TaskRunner(output);
            int code = runner.Run(XElement.Parse("<TASK>" + session + steps + "</TASK>"));
            return new TaskResult { ExitCode = code, Output = output.ToString(), Runner = runner };
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "BelveNex.Amazon.sln"))) folder = Path.GetDirectoryName(folder);
            return folder;
        }
    }

    public class TaskResult
    {
        public int ExitCode { get; set; }
        public string Output { get; set; }
        public TaskRunner Runner { get; set; }

        /// <summary>The task ran to its end; the output is shown when it did not.</summary>
        public TaskResult Succeeded()
        {
            Assert.True(ExitCode == 0, Output);
            return this;
        }
    }

    [CollectionDefinition("emulator")]
    public class EmulatorCollection : ICollectionFixture<Emulator> { }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using InsiteCssService.Helper;
using Xunit;

namespace InsiteCssService.Tests
{
    /// <summary>
    /// Runs as one collection: the tests share CssRequestManager.CSSFileName, the failure dictionary and the Guidanz folder.
    /// </summary>
    public class GuidanzRequestTests : IDisposable
    {
        private static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torlalor_Inc", "InsiteGuidanzService.log");
        private readonly PersistedRequestHandler persistedRequestHandler = new PersistedRequestHandler();
        /// <summary>
        /// It is unique per instance and names the stash folder, the server's job order folder and
        /// the failing job order, so leftovers from other runs cannot match.
        /// </summary>
        private readonly string runId = Guid.NewGuid().ToString("N");
        private readonly string guidanzFolder;
        private readonly string stashedGuidanzFolder;
        private readonly string jobOrderFolder;
        private readonly GuidanzServer.Server server;

        public GuidanzRequestTests()
        {
            guidanzFolder = persistedRequestHandler.GetPersistedGuidanzRequestPath();
            stashedGuidanzFolder = guidanzFolder + "." + runId;
            // The existing folder is moved aside before the empty one is created; otherwise its
            // requests would be sent as well, and Dispose could not restore them.
            if (Directory.Exists(guidanzFolder))
            {
                Directory.Move(guidanzFolder, stashedGuidanzFolder);
            }
            Directory.CreateDirectory(guidanzFolder);
            jobOrderFolder = Path.Combine(Path.GetTempPath(), runId);
            string serverUrl = LoopbackUrl();
            server = new GuidanzServer.Server(serverUrl, jobOrderFolder);
            // The URL ends in "/" because CSSWrapperClass appends "token" and "joborders/{id}"
            // directly to it.
            Environment.SetEnvironmentVariable("GUIDANZ_SERVER_URL", serverUrl);
            // A fresh dictionary per test lets Assert.Single see only this test's failure.
            CssRequestHandler.CSSPackageFailureDictionary = new Dictionary<string, CSSPackageFailureStatus>();
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(jobOrderFolder, true);
            // The temporary folder must be deleted first; Directory.Move throws if the stash's
            // target still exists.
            Directory.Delete(guidanzFolder, true);
            if (Directory.Exists(stashedGuidanzFolder))
            {
                Directory.Move(stashedGuidanzFolder, guidanzFolder);
            }
        }

        [Fact]
        public async Task SendsPersistedRequestsAndDeletesTheirFiles()
        {
            // Both bodies are JSON objects, so the server stores each unchanged as {id}.json. The
            // umlaut checks that non-ASCII text survives the XOR file, the read and the UTF-8
            // upload.
            WriteRequest("JO-1", "{\"JobOrder\":\"JO-1\",\"Steps\":[1,2]}");
            WriteRequest("JO-2", "{\"JobOrder\":\"JO-2\",\"Note\":\"Prüfung\"}");

            await CssRequestManager.SendPersistedRequests();

            Assert.Equal("{\"JobOrder\":\"JO-1\",\"Steps\":[1,2]}", File.ReadAllText(Path.Combine(jobOrderFolder, "JO-1.json")));
            Assert.Equal("{\"JobOrder\":\"JO-2\",\"Note\":\"Prüfung\"}", File.ReadAllText(Path.Combine(jobOrderFolder, "JO-2.json")));
            Assert.Empty(Directory.GetFiles(guidanzFolder));
        }

        /// <summary>
        /// In reach, the server answers "not json" with Status ERROR. Out of reach, the URL names a
        /// port nobody listens on, so the token request fails and CSSWrapperClass returns 2.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task KeepsAFailedRequestAndLogsItsErrorOnce(bool serverInReach)
        {
            if (!serverInReach)
            {
                Environment.SetEnvironmentVariable("GUIDANZ_SERVER_URL", LoopbackUrl());
            }
            string jobOrderId = "JO-" + runId;
            string requestFile = WriteRequest(jobOrderId, "not json");

            await CssRequestManager.SendPersistedRequests();

            Assert.True(File.Exists(requestFile));
            KeyValuePair<string, CSSPackageFailureStatus> failure = Assert.Single(CssRequestHandler.CSSPackageFailureDictionary);
            // The key is the full path that CssRequestManager stored in CSSFileName.
            Assert.EndsWith(jobOrderId + ".dat", failure.Key);
            Assert.Equal(serverInReach, failure.Value.ResponseStatusNotOk);
            Assert.Equal(!serverInReach, failure.Value.ErrorRetrievingAuthToken);
            // Exactly one matching line shows the error is logged once per failed file.
            Assert.Single(File.ReadAllLines(LogFile), line => line.Contains("JobOrder Id " + jobOrderId));
        }

        [Fact]
        public void ReadsRequestFilesAndDeletesEmptyOnes()
        {
            string requestFile = WriteRequest("JO-3", "{\"JobOrder\":\"JO-3\"}");
            // The empty file encodes to an empty string, which GetCSSRequestFromFile returns as ""
            // while deleting the file.
            string emptyFile = WriteRequest("JO-4", "");

            Assert.Equal("{\"JobOrder\":\"JO-3\"}", persistedRequestHandler.GetCSSRequestFromFile(requestFile));
            Assert.Equal("", persistedRequestHandler.GetCSSRequestFromFile(emptyFile));
            Assert.False(File.Exists(emptyFile));
        }

        /// <summary>
        /// Writes a request file as the request files are stored: each character XORed with 13.
        /// </summary>
        private string WriteRequest(string jobOrderId, string json)
        {
            string requestFile = Path.Combine(guidanzFolder, jobOrderId + ".dat");
            // XOR is its own inverse: '{' (0x7B) ^ 13 gives 'v' (0x76), and XOR with 13 again
            // gives '{'.
            File.WriteAllText(requestFile, new string(json.Select(c => (char)(c ^ 13)).ToArray()), Encoding.UTF8);
            return requestFile;
        }

        private static string LoopbackUrl()
        {
            // Port 0 makes the OS pick a free port, which is released at once for the server or,
            // in the out-of-reach case, left unused.
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            return "http://127.0.0.1:" + port + "/";
        }
    }
}

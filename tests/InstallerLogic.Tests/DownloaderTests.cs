/*
 * Runs Downloader against an HttpListener on a free loopback port that serves a fixed 36-byte body
 * and honours "bytes=N-" Range headers unless _ignoreRange is set. Each test gets its own listener
 * from the constructor. The serve loop runs on a pool thread and stores the request's Range header
 * in _rangeSeen, which the tests read after request returns. The cases are a whole download with
 * progress, a resume that appends, a server that ignores the range, and a resume past the end that
 * gets a 416.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace InstallerLogic.Tests
{
    /// <summary>
    /// Downloader against a server on 127.0.0.1 that answers Range requests.
    /// </summary>
    public class DownloaderTests : IDisposable
    {
        private static readonly byte[] Installer = Encoding.ASCII.GetBytes("0123456789abcdefghijklmnopqrstuvwxyz");

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;
        private string _rangeSeen;
        private bool _ignoreRange;

        public DownloaderTests()
        {
            // Port 0 has the system choose a free port; the probe is stopped so that HttpListener
            // can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _url = string.Format("http://127.0.0.1:{0}/installer.exe", port);
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            // GetContext blocks, so the loop runs off the test thread.
            Task.Run(() => serve());
        }

        public void Dispose()
        {
            // Closing the listener makes the pending GetContext throw, and the catch in serve then
            // ends the loop.
            _listener.Close();
        }

        private void serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                var response = context.Response;
                _rangeSeen = context.Request.Headers["Range"];
                // For "bytes=10-", the text after "bytes=" is "10-", trimming the dash leaves
                // "10", so from is 10; with _ignoreRange set, from stays 0 and the whole body is
                // sent even when a range was asked.
                int from = _rangeSeen == null || _ignoreRange ? 0 : int.Parse(_rangeSeen.Substring("bytes=".Length).TrimEnd('-'));
                // A range starting at or past the end, such as from 36, gets 416 and no body.
                if (from >= Installer.Length)
                {
                    response.StatusCode = 416;
                }
                else
                {
                    // A resumed request gets 206 and only the remaining bytes, such as 36 - 10 =
                    // 26.
                    response.StatusCode = from == 0 ? 200 : 206;
                    response.ContentLength64 = Installer.Length - from;
                    response.OutputStream.Write(Installer, from, Installer.Length - from);
                }
                response.Close();
            }
        }

        [Fact]
        public void aWholeDownloadReportsProgressUpToTheTotal()
        {
            var progress = new List<int[]>();
            // With 10-byte chunks over 36 bytes, several reads happen, so more than one progress
            // call is expected.
            var downloader = new Downloader(CancellationToken.None) { ChunkSize = 10 };

            Assert.True(downloader.request(_url, (done, total) => progress.Add(new[] { done, total })));

            // No OutputStream is set here, and the test expects the downloader to have supplied a
            // MemoryStream.
            Assert.Equal(Installer, ((MemoryStream)downloader.OutputStream).ToArray());
            // A fresh, empty output should send no Range header at all.
            Assert.Null(_rangeSeen);
            Assert.Equal(Downloader.States.Finished, downloader.State);
            Assert.True(progress.Count > 1);
            Assert.Equal(new[] { Installer.Length, Installer.Length }, progress.Last());
        }

        [Fact]
        public void aResumeAsksForTheRestAndAppendsIt()
        {
            var output = new MemoryStream();
            // The output already holds the first 10 bytes, so the downloader is expected to ask
            // for "bytes=10-".
            output.Write(Installer, 0, 10);
            var downloader = new Downloader(CancellationToken.None) { OutputStream = output };
            int lastTotal = 0;

            Assert.True(downloader.request(_url, (done, total) => lastTotal = total));

            Assert.Equal("bytes=10-", _rangeSeen);
            Assert.Equal(Installer, output.ToArray());
            // The reported total is the whole length, 36, not the 26 bytes still to come.
            Assert.Equal(Installer.Length, lastTotal);
        }

        [Fact]
        public void aResumeAnsweredWithTheWholeFileStartsTheOutputOver()
        {
            // The server then answers 200 with all 36 bytes, and the output must end as exactly
            // those bytes, not 10 plus 36.
            _ignoreRange = true;
            var output = new MemoryStream();
            output.Write(Installer, 0, 10);
            var downloader = new Downloader(CancellationToken.None) { OutputStream = output };

            Assert.True(downloader.request(_url));

            Assert.Equal("bytes=10-", _rangeSeen);
            Assert.Equal(Installer, output.ToArray());
        }

        [Fact]
        public void rangeNotSatisfiableCountsAsFinished()
        {
            var output = new MemoryStream();
            // A full 36-byte output leads to "bytes=36-", which the server answers with 416, and
            // request must still return true.
            output.Write(Installer, 0, Installer.Length);
            var downloader = new Downloader(CancellationToken.None) { OutputStream = output };

            Assert.True(downloader.request(_url));

            Assert.Equal(HttpStatusCode.RequestedRangeNotSatisfiable, downloader.HttpStatus);
            Assert.Equal(Installer, output.ToArray());
        }
    }
}

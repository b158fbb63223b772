/*
 * Downloads one URL over HTTP into OutputStream, reporting progress and supporting resume and
 * cancellation. request blocks the caller: it sends a GET that completes once the headers arrive,
 * then waits on processResponse, which copies the body into the stream in ChunkSize pieces. When
 * OutputStream already holds data, a Range header asks for the rest, and a 416 reply counts as
 * already complete. Failures and cancellation pass through processException, which sets State, and
 * request returns true only when State ends as Finished.
 */
using System;
using System.Net.Http;
using System.Net;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http.Headers;

namespace InstallerLogic
{
    internal class Downloader
    {
        internal enum States { None, WaitResponce, ProcessResponce, Finished, Cancelled, Failed }

        private HttpClient _client = new HttpClient();

        internal Uri RequestUrl { get { return _client.BaseAddress; } set { _client.BaseAddress = value; } }
        internal TimeSpan RequestTimeout  { get { return _client.Timeout; } set { _client.Timeout = value; } }
        internal TimeSpan ReadWriteTimeout { get; set; } = TimeSpan.Zero;
        internal int ChunkSize { get; set; } = 65535;

        internal Stream OutputStream { get; set; }

        internal HttpStatusCode HttpStatus { get; private set; } = HttpStatusCode.OK;
        internal int FullSize { get; private set; }
        internal CancellationToken CancelToken { get; private set; }
        internal States State { get; private set; }
        internal WebExceptionStatus WebExStatus { get; private set; }


        internal Downloader(CancellationToken cancelToken)
        {
            CancelToken = cancelToken;
        }

        internal bool request(string url, Action<int, int> progress = null)
        {
            if(OutputStream == null)
            {
                // Without a stream from the caller the body goes to a MemoryStream, and because a
                // new one is empty no Range header is sent.
                OutputStream = new MemoryStream(ChunkSize);
            }

            try
            {
                //////////////////////////////////////////
                //// Prepare the request
                HttpRequestHeaders headers = _client.DefaultRequestHeaders;
                
                // Range
                if(OutputStream.Length > 0) // resume
                {
                    // Asks for an open-ended range from the current length: with 1000 bytes
                    // stored, the header is bytes=1000-.
                    headers.Range = new RangeHeaderValue(OutputStream.Length, null);
                }
                
                //////////////////////////////////////////
                /// Request response
                State = States.WaitResponce;
                var responseTask = _client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, CancelToken);
                // Waiting with the token throws OperationCanceledException when cancellation is
                // requested, and the catch below records that as Cancelled.
                responseTask.Wait(CancelToken);
                CancelToken.ThrowIfCancellationRequested();

                if(responseTask.IsFaulted)
                {
                    Logging.Log(string.Format("Get task failed: {0}", responseTask.Exception));
                    State = States.Failed;
                    return false;
                }

                //////////////////////////////////////////
                /// Process response
                processResponse(responseTask.Result, progress).Wait(CancelToken);
            }
            catch(Exception ex)
            {
                processException(ex);
            }
            return State == States.Finished;
        }

        private void processException(Exception ex)
        {
            // Cancellation is checked first, goes only to the extended log, and leaves WebExStatus
            // untouched.
            var caEx = ex as OperationCanceledException;
            if(caEx != null)
            {
                State = States.Cancelled;
                Logging.LogExt(string.Format("Cancelled exception: {0}", caEx));
                return;
            }

            Logging.Log(string.Format("Http downloader error: {0}", ex));
            State = States.Failed;

            // search WebException to get the most concrete status
            WebException webEx = null;
            var currEx = ex;
            // Walks the InnerException chain to the first WebException, through wrappers such as
            // AggregateException; if there is none, WebExStatus keeps its previous value.
            while(currEx != null && (webEx = currEx as WebException) == null)
                currEx = currEx.InnerException;

            if(webEx != null)
            {
                WebExStatus = webEx.Status;
                // The error body, when the response carries one, is logged in full.
                var webRespStream = webEx.Response?.GetResponseStream();
                if(webRespStream != null)
                {
                    using(var reader = new StreamReader(webRespStream))
                    {
                        Logging.Log("\tError details: " + reader.ReadToEnd());
                    }
                }
            }
        }

        private async Task<bool> processResponse(HttpResponseMessage resp, Action<int, int> progress)
        {
            try
            {
                State = States.ProcessResponce;
                HttpStatus = resp.StatusCode;
                
                // A 416 reply means the requested range starts at or past the end of the resource,
                // so with resume data the file counts as complete and no body is read.
                if(HttpStatus == HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    State = States.Finished;
                    return true;
                }
                
                // Any other non-2xx status throws HttpRequestException here, and the download ends
                // as Failed while HttpStatus keeps the code.
                resp = resp.EnsureSuccessStatusCode();

                // A server that ignores the Range sends the whole resource again, so the output
                // starts over.
                if(OutputStream.Length > 0 && HttpStatus != HttpStatusCode.PartialContent)
                    OutputStream.SetLength(0);

                int buffSize = ChunkSize > 0 ? ChunkSize : 65535;

                var respSize = resp.Content.Headers.ContentLength;
                // FullSize is the bytes already kept plus what this response announces: 1000 bytes
                // kept and a 206 with Content-Length 4000 give 5000. Without Content-Length it is
                // only the kept length.
                var total = FullSize = (int)(OutputStream.Length + (respSize ?? 0));
                
                using (var respStream = await resp.Content.ReadAsStreamAsync())
                {
                    byte[] buff = new byte[buffSize];
                    int count = 0;
                    while((count=respStream.Read(buff, 0, buffSize)) > 0)
                    {
                        OutputStream.Write(buff, 0, count);
                        if(progress != null)
                        {
                            // Progress reports the stream position, so resumed bytes count toward
                            // it, against the same total on every call.
                            int progressVal = (int)OutputStream.Position;
                            progress(progressVal, total);
                        }
                        // Cancellation is checked after each chunk, so a cancelled download stops
                        // within one chunk.
                        CancelToken.ThrowIfCancellationRequested();
                    }
                }
                CancelToken.ThrowIfCancellationRequested();
                State = States.Finished;
                return true;
            }
            catch(Exception ex)
            {
                processException(ex);
                return false;
            }
        }
    }
}

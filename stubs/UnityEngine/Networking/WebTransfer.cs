// Part of the stand-in for UnityEngine.Networking (also used by the YooAsset and Mirror stand-ins): real HTTP GETs
// with System.Net.Http on a background task, and the hand-over of results to the main thread.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal static class WebTransfer
    {
        internal sealed class Response
        {
            internal long code;
            internal byte[] data;
            internal string error;
        }

        static readonly HttpClient s_Http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>GETs the url; timeoutSeconds &lt;= 0 means no limit. Never throws: failures land in Response.error.</summary>
        internal static async Task<Response> Get(string url, int timeoutSeconds, CancellationToken cancel)
        {
            var r = new Response();
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancel))
            {
                if (timeoutSeconds > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                try
                {
                    using (var resp = await s_Http.GetAsync(url, cts.Token).ConfigureAwait(false))
                    {
                        r.code = (long)resp.StatusCode;
                        r.data = await resp.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                        if (!resp.IsSuccessStatusCode) r.error = "HTTP/1.1 " + r.code + " " + resp.ReasonPhrase;
                    }
                }
                catch (OperationCanceledException)
                {
                    r.error = cancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
                }
                catch (Exception ex)
                {
                    r.error = "Cannot connect to destination host (" + (ex.InnerException ?? ex).Message + ")";
                }
            }
            return r;
        }

        /// <summary>Runs the action on the main thread inside the frame (directly when there is no frame loop).</summary>
        internal static void OnMainThread(Action action)
        {
            var ctx = EngineLoop.Context;
            if (ctx != null) ctx.Post(_ => action(), null);
            else action();
        }
    }
}

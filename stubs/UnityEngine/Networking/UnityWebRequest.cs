// Stand-in for UnityEngine.Networking.UnityWebRequest, UnityWebRequestAsyncOperation and DownloadHandler:
// a real HTTP GET (System.Net.Http on a background task); the operation completes on the main thread when the
// response arrives or the timeout (seconds, 0 = none) runs out.
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] m_Data;
        public byte[] data { get { return m_Data; } }
        public string text { get { return m_Data == null ? null : Encoding.UTF8.GetString(m_Data); } }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation m_Operation;

        string m_Url;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { m_Url = uri, downloadHandler = new DownloadHandler() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            var op = m_Operation = new UnityWebRequestAsyncOperation();
            WebTransfer.Get(m_Url, timeout, m_Cancel.Token)
                .ContinueWith(t => WebTransfer.OnMainThread(() => Finish(t.Result)), TaskScheduler.Default);
            return op;
        }

        /// <summary>
        /// The response is used only to set result: unlike Unity, which exposes the error text and
        /// status code as error and responseCode, this stub keeps neither.
        /// </summary>
        void Finish(WebTransfer.Response r)
        {
            if (downloadHandler != null) downloadHandler.m_Data = r.data;
            result = r.error == null ? Result.Success : r.code > 0 ? Result.ProtocolError : Result.ConnectionError;
            m_Operation.Complete();
        }

        public void Dispose() { m_Cancel.Cancel(); }
    }
}

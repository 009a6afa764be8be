// Stand-in for YooAsset's operations and handles (AsyncOperationBase, the package operations, DownloaderOperation,
// HandleBase, AssetHandle). They can be yielded in coroutines; their status changes on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace YooAsset
{
    public abstract class AsyncOperationBase : IEnumerator
    {
        public EOperationStatus Status { get; private set; } = EOperationStatus.Processing;
        public string Error { get; private set; }
        internal bool IsDone { get { return Status == EOperationStatus.Succeed || Status == EOperationStatus.Failed; } }

        internal void Succeed() { Status = EOperationStatus.Succeed; }
        internal void Fail(string error) { Error = error; Status = EOperationStatus.Failed; }
        internal void Begin() { Status = EOperationStatus.Processing; }
        internal void Idle() { Status = EOperationStatus.None; }

        /// <summary>Runs work off the main thread; its result (null = success, else the error) is applied on the main thread.</summary>
        internal void RunInBackground(Func<Task<string>> work, Action onSuccess)
        {
            Task.Run(work).ContinueWith(t =>
            {
                string err = t.IsFaulted ? t.Exception.GetBaseException().Message : t.Result;
                WebTransfer.OnMainThread(() =>
                {
                    if (err != null) { Fail(err); return; }
                    try { onSuccess?.Invoke(); Succeed(); }
                    catch (Exception ex) { Fail(ex.Message); }
                });
            }, TaskScheduler.Default);
        }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }
    }

    public class InitializationOperation : AsyncOperationBase { }

    public class RequestPackageVersionOperation : AsyncOperationBase
    {
        public string PackageVersion { get; internal set; }
    }

    public class UpdatePackageManifestOperation : AsyncOperationBase { }

    public class DownloaderOperation : AsyncOperationBase
    {
        readonly ResourcePackage m_Package;
        readonly List<PackageManifest.Entry> m_Files;
        readonly int m_MaxParallel, m_Retries;
        long m_CurrentBytes;
        bool m_Started;

        internal DownloaderOperation(ResourcePackage package, List<PackageManifest.Entry> files, int maxParallel, int retries)
        {
            m_Package = package;
            m_Files = files;
            m_MaxParallel = Math.Max(1, maxParallel);
            m_Retries = Math.Max(0, retries);
            foreach (var f in files) TotalDownloadBytes += Math.Max(0, f.size);
            Idle();
        }

        public int TotalDownloadCount { get { return m_Files.Count; } }
        public long TotalDownloadBytes { get; }
        public long CurrentDownloadBytes { get { return Interlocked.Read(ref m_CurrentBytes); } }

        public void BeginDownload()
        {
            if (m_Started) return;
            m_Started = true;
            Begin();
            RunInBackground(async () =>
            {
                using (var gate = new SemaphoreSlim(m_MaxParallel))
                {
                    var jobs = new List<Task<string>>();
                    foreach (var f in m_Files)
                        jobs.Add(Task.Run(async () =>
                        {
                            await gate.WaitAsync().ConfigureAwait(false);
                            try
                            {
                                string err = null;
                                for (int attempt = 0; attempt <= m_Retries; attempt++)
                                {
                                    err = await m_Package.DownloadFile(f, 60).ConfigureAwait(false);
                                    if (err == null) break;
                                }
                                if (err == null) Interlocked.Add(ref m_CurrentBytes, Math.Max(0, f.size));
                                return err;
                            }
                            finally { gate.Release(); }
                        }));
                    var errors = await Task.WhenAll(jobs).ConfigureAwait(false);
                    foreach (var e in errors) if (e != null) return e;
                    return null;
                }
            }, null);
        }
    }

    public abstract class HandleBase : IEnumerator
    {
        public EOperationStatus Status { get; internal set; } = EOperationStatus.Processing;
        public string LastError { get; internal set; }
        internal bool IsDone { get { return Status == EOperationStatus.Succeed || Status == EOperationStatus.Failed; } }
        internal bool m_Released;

        /// <summary>
        /// In this stub Release only flags the handle so that AssetObject turns null, and nothing
        /// is unloaded; YooAsset's Release instead drops the handle's reference to its provider so
        /// that the loaded asset can be unloaded.
        /// </summary>
        public void Release() { m_Released = true; }

        object IEnumerator.Current { get { return null; } }
        bool IEnumerator.MoveNext() { return !IsDone; }
        void IEnumerator.Reset() { }
    }

    public sealed class AssetHandle : HandleBase
    {
        UnityEngine.Object m_Asset;
        Action<AssetHandle> m_Completed;

        /// <summary>The loaded asset; null when loading failed or after Release.</summary>
        public UnityEngine.Object AssetObject { get { return m_Released ? null : m_Asset; } }

        public event Action<AssetHandle> Completed
        {
            add { if (IsDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Finish(UnityEngine.Object asset, string error)
        {
            m_Asset = asset;
            LastError = error;
            Status = error == null ? EOperationStatus.Succeed : EOperationStatus.Failed;
            var cb = m_Completed;
            m_Completed = null;
            cb?.Invoke(this);
        }
    }
}

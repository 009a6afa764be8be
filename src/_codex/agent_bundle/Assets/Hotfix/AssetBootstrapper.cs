/*
 * Runs a single coroutine that calls the asset service's update and, while the service is still
 * not ready, waits 30 real-time seconds before trying again. Awake registers this component as the
 * static instance and runs the server config self-check. Begin does nothing until Awake has run.
 */
using System.Collections;
using UnityEngine;

namespace TorsaVia
{
    /// <summary>Keeps retrying the asset update until the asset service reports ready.</summary>
    public class AssetBootstrapper : MonoBehaviour
    {
        const float RetryInterval = 30f;
        bool _running;

        static AssetBootstrapper Instance { get; set; }

        void Awake()
        {
            Instance = this;
            ServerConfig.SelfCheck();
        }

        public static void Begin()
        {
            if (Instance == null) return;
            Instance.BeginInternal();
        }

        void BeginInternal()
        {
            // Both guards make repeated Begin calls harmless. _running is never cleared, so only
            // one retry loop can exist for the component's lifetime.
            if (HunterRes.AssetService.Ready) return;
            if (_running) return;
            _running = true;
            StartCoroutine(Loop());
        }

        IEnumerator Loop()
        {
            while (!HunterRes.AssetService.Ready)
            {
                yield return HunterRes.AssetService.RunUpdate();
                if (!HunterRes.AssetService.Ready)
                    yield return new WaitForSecondsRealtime(RetryInterval);
            }
        }
    }
}

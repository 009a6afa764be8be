/*
 * Closes the skin warehouse when its liveness check fails, or when Escape or the B key is pressed;
 * Initialize supplies both callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossSkinWarehouseLifetime : MonoBehaviour
    {
        Func<bool> live;
        Action close;
        public void Initialize(Func<bool> check, Action done) { live = check; close = done; }
        void Update() { if (live != null && !live()) { if (close != null) close(); return; } if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.B)) { if (close != null) close(); } }
    }
}

/*
 * Pairs monster numbers with dialogue lines for an energy encounter.
 */
using System;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    [Serializable]
    public sealed class WbEnergyContent
    {
        public WbRemnantNumbers monster;
        public string[] dialogues;
    }
}

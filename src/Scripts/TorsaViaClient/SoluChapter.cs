/*
 * Plain data holders for a chapter's state, an action request and reward entries. The state's
 * flag, challenge and reward collections start out empty rather than null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public sealed class SoluChapterStateDto
{
    public string tankId;
    public bool replay;
    public int goldReward;
    public long? goldBalance;
    public Dictionary<string, int> flags = new Dictionary<string, int>();
    public Dictionary<string, bool> canChallenge = new Dictionary<string, bool>();
    public List<SoluChapterReward> rewards = new List<SoluChapterReward>();
}

[Serializable]
public sealed class SoluChapterActionDto
{
    public string action;
}

public sealed class SoluChapterReward
{
    public string itemId, affixId, instanceId, dropToken;
    public int num, star;
}

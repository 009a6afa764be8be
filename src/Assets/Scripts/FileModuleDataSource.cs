/*
 * Plain serializable data for one map: a grid of tile cells with per-cell walkability, plus
 * anchors, portals, actors and room objects, each placed by column and row. A portal names a
 * target map and an anchor id, which links one layout to another. The classes hold no behavior,
 * and their field initializers give each new instance its defaults.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class YierLayout
{
    public string mapId;
    public int width;
    public int height;
    public int tileCount;
    public int atlasColumns;
    public int atlasPadding;
    public int atlasStride = 32;
    /// <summary>
    /// Starts at -1, a value that no zero-based tile index takes.
    /// </summary>
    public int backdropTile = -1;
    public string nativeTileSet;
    public int[] cells;
    public int[] westBackdrop;
    public bool[] walkable;
    /// <summary>
    /// Each list starts empty rather than null on a new instance.
    /// </summary>
    public List<YierAnchor> anchors = new List<YierAnchor>();
    public List<YierPortal> portals = new List<YierPortal>();
    public List<YierActor> actors = new List<YierActor>();
    public List<YierRoomObject> objects = new List<YierRoomObject>();
}

[Serializable]
public sealed class YierRoomObject
{
    public string id;
    public string kind;
    public string closedSprite;
    public string openSprite;
    public string wantedId;
    public string noticeDescription;
    public string noticeTitle;
    public string noticeArt;
    public int noticeGold;
    public int col;
    public int row;
    public int gold;
    /// <summary>
    /// Defaults to -1, while row and col default to 0.
    /// </summary>
    public int interactionRow = -1;
    public int height = 1;
}

[Serializable]
public sealed class YierAnchor
{
    public string id;
    public int col;
    public int row;
}

[Serializable]
public sealed class YierPortal
{
    public string id;
    public string targetMap;
    public string targetAnchor;
    public string kind;
    public int col;
    public int row;
}

[Serializable]
public sealed class YierActor
{
    public string id;
    public string name;
    public string kind;
    public string spriteSet;
    public string spriteTexture;
    public Direction facing = Direction.Down;
    public bool walkThrough;
    public string service;
    public List<string> talkList = new List<string>();
    public int col;
    public int row;
    /// <summary>
    /// Both counter coordinates default to -1, unlike col and row, which default to 0.
    /// </summary>
    public int counterCol = -1;
    public int counterRow = -1;
}

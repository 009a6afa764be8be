/*
 * Serializable data holders for a grid map: its size and per-cell arrays, plus lists of anchors,
 * portals and actors, each placed by column and row.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class GuanghuanLayout
{
    public string mapId;
    public int width;
    public int height;
    public int tileCount;
    public int atlasColumns;
    /// <summary>
    /// The cells and walkable arrays have no initializer, so they stay null until assigned.
    /// </summary>
    public int[] cells;
    public bool[] walkable;
    public int rubbleSampleCol;
    public int rubbleSampleRow;
    public int roadSampleCol;
    public int roadSampleRow;
    /// <summary>
    /// The three lists start empty rather than null, so a layout built in code can be added to
    /// without creating them first.
    /// </summary>
    public List<GuanghuanAnchor> anchors = new List<GuanghuanAnchor>();
    public List<GuanghuanPortal> portals = new List<GuanghuanPortal>();
    public List<GuanghuanActor> actors = new List<GuanghuanActor>();
}

[Serializable]
public sealed class GuanghuanAnchor
{
    public string id;
    public int col;
    public int row;
}

[Serializable]
public sealed class GuanghuanPortal
{
    public string id;
    public string targetMap;
    public string targetAnchor;
    public string kind;
    public int col;
    public int row;
}

[Serializable]
public sealed class GuanghuanActor
{
    public string name;
    public string kind;
    public string spriteSet;
    public string exitPortal;
    public int col;
    public int row;
    public int guideStep;
}

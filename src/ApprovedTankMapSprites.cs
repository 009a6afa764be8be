/*
 * Replaces a tank config's four directional sprite arrays with sprites loaded from Resources, but
 * only for the four chassis ids listed. Each chassis is loaded once and then served from the
 * cache. If a folder lacks any of its sixteen expected frames, the config keeps its existing
 * sprites and nothing is cached, so the load is tried again on the next call.
 */
using System.Collections.Generic;
using UnityEngine;

internal static class ApprovedTankMapSprites
{
    private static readonly Dictionary<string, Sprite[][]> cache = new Dictionary<string, Sprite[][]>();
    private static readonly string[] approvedChassis =
    { "tank_smzz", "tank_xslm", "tank_ltcj", "no6" };

    internal static void Apply(TankConfig config)
    {
        if (config == null || System.Array.IndexOf(approvedChassis, config.id) < 0) return;
        Sprite[][] directions;
        if (!cache.TryGetValue(config.id, out directions))
        {
            directions = Load(config.id);
            if (directions == null) return;
            cache.Add(config.id, directions);
        }
        // The index order comes from Load's outer loop: 0 is down, 1 is left, 2 is right and 3 is
        // up.
        config.spriteArrDown = directions[0];
        config.spriteArrLeft = directions[1];
        config.spriteArrRight = directions[2];
        config.spriteArrUp = directions[3];
    }

    private static Sprite[][] Load(string chassis)
    {
        bool no6 = chassis == "no6";
        string folder = no6 ? "Image/Tank/no6A" : "ApprovedTankMap/" + chassis;
        string prefix = no6 ? "no6A_" : chassis + "_";
        Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        Sprite[][] directions;
        foreach (Sprite sprite in Resources.LoadAll<Sprite>(folder)) sprites[sprite.name] = sprite;
        directions = new Sprite[4][];
        for (int direction = 0; direction < 4; direction++)
        {
            directions[direction] = new Sprite[4];
            for (int frame = 0; frame < 4; frame++)
            {
                // Sprite names are the prefix plus direction*4+frame, so direction 2, frame 3 of
                // tank_xslm looks up "tank_xslm_11". A single missing name makes the whole load
                // return null.
                if (!sprites.TryGetValue(prefix + (direction * 4 + frame), out directions[direction][frame])) return null;
            }
        }
        return directions;
    }
}

/*
 * Holds art for world boss battle motions as a Resources asset. Ready is true only when the
 * breathing sequence is ready, exactly six shield sequences exist and all of them are ready, and
 * both meshes and the gun material are set; the audio clips are not checked. Load returns null
 * when the asset is absent.
 */
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>
    /// 世界BOSS战斗动作美术：待机呼吸帧、各属性护盾常驻帧（Normal..Laser 共6组），
    /// 以及猎枪动作用的上半身／持枪手臂网格、材质与枪声、命中音。缺少时沿用分层或单张美术。
    /// </summary>
    public sealed class WorldBossBattleMotionArt : ScriptableObject
    {
        public WbSpriteSequence breathing;
        public WbSpriteSequence[] shieldIdle;
        public Mesh body, gunArm;
        public Material gunMaterial;
        public AudioClip gunshot, impact;

        public bool Ready => breathing != null && breathing.Ready
            && shieldIdle != null && shieldIdle.Length == 6 && System.Array.TrueForAll(shieldIdle, s => s != null && s.Ready)
            && body != null && gunArm != null && gunMaterial != null;

        public static WorldBossBattleMotionArt Load()
        { return Resources.Load<WorldBossBattleMotionArt>("WorldBoss/BattleMotionArt"); }
    }
}

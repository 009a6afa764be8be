/*
 * Sets an actor's strength from a formula of level and profession instead of accumulated growth:
 * 10 at level 1, plus a per-level step of 2.5 for Hunter and Dog, 3.5 for Mechanic and 4.5 for
 * Soldier. Normalize changes nothing and returns false for null, levels outside 1-40, a missing
 * config or any other profession. Value normalizes and then reads strength; NormalizeSave applies
 * Normalize to the actor list and the initial stat dictionary of a save.
 */
using UnityEngine;

public static class ActorStrengthRules
{
    public static bool Normalize(ActorStat actor)
    {
        if (actor == null || actor.level < 1 || actor.level > 40)
        {
            return false;
        }
        if (!DataUtil.TryGetActorConfig(actor.id, out ActorConfig config) || config == null)
        {
            return false;
        }
        float growth;
        switch (config.prof)
        {
            case ActorProfession.Hunter:
                growth = 2.5f;
                break;
            case ActorProfession.Mechanic:
                growth = 3.5f;
                break;
            case ActorProfession.Soldier:
                growth = 4.5f;
                break;
            case ActorProfession.Dog:
                growth = 2.5f;
                break;
            default:
                return false;
        }
        // A level-10 Soldier gets 10 + 9 * 4.5 = 50.5.
        actor.strength = 10f + (actor.level - 1) * growth;
        return true;
    }

    public static float Value(ActorStat actor)
    {
        Normalize(actor);
        return actor == null ? 0f : actor.strength;
    }

    public static void NormalizeSave(SavePlayer save)
    {
        if (save == null)
        {
            return;
        }
        if (save.actors != null)
        {
            foreach (ActorStat actor in save.actors)
            {
                Normalize(actor);
            }
        }
        if (save.initActorStatDic != null)
        {
            foreach (ActorStat actor in save.initActorStatDic.Values)
            {
                Normalize(actor);
            }
        }
    }
}

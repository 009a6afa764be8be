/// <summary>
/// Maps an actor id to its name in the current save's nameDic. It falls back to the id itself on
/// any miss or exception, and returns "" for an empty id.
/// </summary>
public static class ActorNameLookup
{
    public static string Of(string actorId)
    {
        if(string.IsNullOrEmpty(actorId))
            return "";
        try
        {
            var sp = SaveManager.GetSavePlayer();
            string n;
            if(sp != null && sp.nameDic != null && sp.nameDic.TryGetValue(actorId, out n) && !string.IsNullOrEmpty(n))
                return n;
        }
        catch { }
        return actorId;
    }
}

/// <summary>
/// Passes event status reads and updates straight to the save player from
/// SaveManager.GetSavePlayer.
/// </summary>
public class EventHelper {
    public static int GetEventStat(string code) {
        return SaveManager.GetSavePlayer().GetEventStat(code);
    }

    internal static void UpdateEventStat(string eventId, int eventStat) {
        SaveManager.GetSavePlayer().UpdateEventStat(eventId, eventStat);
    }
}

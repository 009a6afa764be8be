/*
 * Copies save-related files, once per install, from a sibling of persistentDataPath named after a
 * legacy product into the current persistentDataPath. It runs automatically at subsystem
 * registration and writes a marker file when it finishes, so later launches skip it. Any exception
 * is logged and the marker is not written, so the import runs again next launch. Existing targets
 * are never overwritten, which lets a rerun skip files already copied.
 */
using System;
using System.IO;
using UnityEngine;

internal static class BrandDataCompatibility
{
    private const string LegacyProduct = "重装机兵•猎萌";
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ImportLegacyProfile()
    {
        try
        {
            string root = Application.persistentDataPath;
            string marker = Path.Combine(root, ".brand-profile-imported-v1");
            if(File.Exists(marker))
                return;
            // The legacy folder is the legacy product name placed beside the current data folder,
            // under the same parent.
            string old = Path.Combine(Directory.GetParent(root).FullName, LegacyProduct);
            // When the current folder already is the legacy folder, nothing is copied and no
            // marker is written.
            if(string.Equals(old, root, StringComparison.OrdinalIgnoreCase))
                return;
            CopyOwnedFiles(old, root);
            // Needed before the marker write because CopyOwnedFiles returns without creating the
            // folder when the legacy folder is absent.
            Directory.CreateDirectory(root);
            File.WriteAllText(marker, "1");
        }
        catch(Exception ex)
        {
            Debug.LogWarning("[Profile] Legacy data retained; import will retry: " + ex.GetType().Name);
        }
    }
    internal static void CopyOwnedFiles(string oldRoot, string newRoot)
    {
        if(!Directory.Exists(oldRoot))
            return;
        Directory.CreateDirectory(newRoot);
        // These patterns match files at the legacy root only; the folders below are copied
        // recursively.
        foreach(string pattern in new[] { "Data*.save", "equipment-operations-*.json", "server*.ini" })
            foreach(string file in Directory.GetFiles(oldRoot, pattern, SearchOption.TopDirectoryOnly))
                Copy(file, Path.Combine(newRoot, Path.GetFileName(file)));
        foreach(string childName in new[] { "verified-income", "income-reports", "BattleSettlements", "WorldBossRequests" })
        {
            string child = Path.Combine(oldRoot, childName);
            if(!Directory.Exists(child))
                continue;
            foreach(string file in Directory.GetFiles(child, "*", SearchOption.AllDirectories))
                Copy(file, Path.Combine(newRoot, childName, file.Substring(child.Length + 1)));
        }
    }
    private static void Copy(string source, string target)
    {
        if(File.Exists(target))
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        string temp = target + ".brand-import.tmp";
        // Writing to a temp file and flushing it to disk before the move keeps a half-written file
        // from ever appearing under the target name. Overwrite is allowed so a temp file left by a
        // failed run is replaced.
        File.Copy(source, temp, true);
        using(FileStream stream = new FileStream(temp, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            stream.Flush(true);
        File.Move(temp, target);
    }
}

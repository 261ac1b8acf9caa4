using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Localised texts from the table in StreamingAssets/localization.txt: tab-separated lines of
/// locale, key and text, where the lines of one key form its array in order.
/// </summary>
public class UITextLocScript : MonoBehaviour
{
    private static string[][] table;

    public static string[] GetLocalizationText(string key, bool fallbackToEnglish)
    {
        if (table == null)
        {
            table = File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, "localization.txt"))
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split('\t'))
                .Where(parts => parts.Length == 3)
                .ToArray();
        }
        string[] texts = table.Where(row => row[0] == SettingsManagerScript.LocStr && row[1] == key).Select(row => row[2]).ToArray();
        if (texts.Length == 0 && fallbackToEnglish)
        {
            texts = table.Where(row => row[0] == "eng" && row[1] == key).Select(row => row[2]).ToArray();
        }
        return texts;
    }
}

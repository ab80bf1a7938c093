using UnityEngine;
using System.Collections;
using System.IO;

namespace Torrobex.Game {
/// <summary>
/// The player's save file under Application.persistentDataPath; encrypted while encrypt is set.
/// </summary>
public static class SaveMgr
{
    public static bool encrypt = false;

    static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "player.sav"); }
    }

    public static void Save(IDictionary dict)
    {
        string text = Json.Serialize(dict);
        if (encrypt)
            text = Crypt.Encrypt(text);
        Directory.CreateDirectory(Application.persistentDataPath);
        // Written beside the old file first so a crash mid-write keeps the previous save.
        string tmp = FilePath + ".tmp";
        File.WriteAllText(tmp, text);
        File.Move(tmp, FilePath, true);
    }

    /// <summary>
    /// Null when there is no save yet.
    /// </summary>
    public static IDictionary Load()
    {
        if (!File.Exists(FilePath))
            return null;
        string text = File.ReadAllText(FilePath);
        if (encrypt)
            text = Crypt.Decrypt(text);
        return Json.Deserialize(text) as IDictionary;
    }
}
}

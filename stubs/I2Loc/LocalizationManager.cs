// Stand-in for the I2 Localization plugin: terms come from the plain file Resources/I2Terms.json.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static Dictionary<string, object> terms;

        /// <summary>
        /// The language name; the term file holds English.
        /// </summary>
        public static string CurrentLanguage { get; set; } = "English";

        /// <summary>
        /// False for a term the file does not hold.
        /// </summary>
        public static bool TryGetTermTranslation(string Term, out string Translation, bool FixForRTL = true)
        {
            if (terms == null)
            {
                TextAsset file = Resources.Load<TextAsset>("I2Terms");
                terms = file != null && file.text.Length > 0
                    ? (Dictionary<string, object>)Torrobex.Game.Json.Deserialize(file.text)
                    : new Dictionary<string, object>();
            }
            object text;
            Translation = terms.TryGetValue(Term, out text) ? text as string : null;
            return Translation != null;
        }
    }
}

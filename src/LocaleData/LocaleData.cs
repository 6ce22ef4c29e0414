/*
 * Holds the program's user-facing texts in a fixed table keyed by names. Some texts have {0} and
 * {1} slots to be filled by string.Format.
 */
using System;
using System.Collections.Generic;

namespace LocaleData
{
    public static class LocaleData
    {
        /// <summary>
        /// A launch option's key is the option name followed by " descr". The "LibView|" prefix
        /// groups the texts of the library view.
        /// </summary>
        static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            {"ArgsHelpFormTitle", "Launch options"},
            {"RunWithNewArgs", "Run"},
            {"!conf descr", "Open this dialog to edit the launch options before running"},
            {"!debug descr", "List the optimized statements before running them"},
            {"!lib_m descr", "Library mode"},
            {"!supr descr", "Suppress input and output"},
            {"Running", "Running"},
            {"SetKey", "Set key"},
            {"LibView|CurrLib", "Library: {0}"},
            {"LibView|RootLib", "Parent library: {0}"},
            {"LibView|SubLibs", "Libraries:"},
            {"LibView|Scripts", "Scripts:"},
            {"LibView|LibElement", "{0}: {1}"},
            {"LibView|LibBack", "Back:" + Environment.NewLine + "-1: back"},
            {"LibView|Read", "Type a number or a name: "},
            {"LibView|InvalidId", "There is no entry {0}"},
            {"LibView|AnsNotDef", "\"{0}\" is neither a name nor a number of an entry"},
        };

        /// <summary>
        /// An unknown key throws KeyNotFoundException from the dictionary indexer; there is no
        /// fallback text.
        /// </summary>
        public static string Translate(string key) => Texts[key];
    }
}

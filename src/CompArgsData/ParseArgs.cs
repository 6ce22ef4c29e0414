/*
 * Turns launch arguments into an ExecParams. Each argument has its surrounding quotes trimmed and
 * is split at its first '=' into a name and an optional bool value, and the name picks which flag
 * is set.
 */
using System.Collections.Generic;
using MiscData;

namespace CompArgsData
{
    public static class CompArgsData
    {
        /// <summary>
        /// Reads launch options such as !debug, "!supr" or !lib_m=false; an option not named stays
        /// off.
        /// </summary>
        public static ExecParams ParseArgs(IEnumerable<string> args)
        {
            ExecParams Result = new ExecParams();
            Result.ip();
            foreach (string arg in args)
            {
                // A count of 2 keeps any later '=' in the value, so "!debug=a=b" gives the value
                // "a=b", which TryParse refuses.
                string[] nv = arg.Trim('"').Split(new char[] { '=' }, 2);
                // A bare name such as !debug counts as true.
                bool val = true;
                if (nv.Length == 2 && !bool.TryParse(nv[1], out val))
                    throw new CannotParseBoolArgException();
                switch (nv[0])
                {
                    case "!conf": Result.help_conf = val; break;
                    case "!debug": Result.debug = val; break;
                    case "!lib_m": Result.lib_mode = val; break;
                    case "!supr": Result.SupprIO = val; break;
                    default: throw new UndefinedCompArgNameException();
                }
            }
            return Result;
        }
    }
}

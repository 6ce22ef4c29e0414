/*
 * Builds a tree of script libraries from a directory on disk and lets the user walk it through a
 * console menu until a script is picked. Each subdirectory that holds a Main.sac file becomes a
 * ScriptFile, and every other subdirectory becomes a nested Lib that is scanned the same way.
 * Lib.AskUser prints the current level, reads an answer and returns either a Lib to move to or a
 * ScriptFile to run. ConsoleCursor records the first row below the menu, so error messages
 * overwrite each other instead of scrolling the menu away. ScriptFile.Start hands control to the
 * script window and halts once it closes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using ScriptExecutor;

namespace SAC
{
    public class ScriptFile
    {
        /// <summary>
        /// Holds the absolute path of the script's directory, and Start appends the entry file name
        /// to it.
        /// </summary>
        internal string path;
        internal string name;

        [DllImport("kernel32.dll")]
        public static extern void FreeConsole();

        /// <summary>
        /// Turns null into an empty string, so that MatchesScript can call ToLower on name without
        /// throwing.
        /// </summary>
        public void EnsureStringsSet()
        {
            if (string.IsNullOrEmpty(path))
                path = "";
            if (string.IsNullOrEmpty(name))
                name = "";
        }

        internal ScriptFile(string fname)
        {
            EnsureStringsSet();
            // fname is a directory path; FileInfo supplies its absolute form and its last path
            // segment.
            FileInfo fi = new FileInfo(fname);
            path = fi.FullName;
            name = fi.Name;
        }

        protected internal ScriptFile()
        {
            EnsureStringsSet();
        }

        /// <summary>
        /// The ScriptExecutionForm constructor runs the message loop itself, so Halt is reached
        /// only after the window closes.
        /// </summary>
        internal void Start()
        {
            FreeConsole();
            new ScriptExecutionForm(path + "\\main.sac");
            PABCSystem.PABCSystem.Halt();
        }
    }

    public class ConsoleCursor
    {
        public int CursorRow;

        public void ClearLine()
        {
            Console.SetCursorPosition(0, CursorRow);
            // Blanks every cell from CursorRow to the bottom of the screen and then puts the
            // cursor back at that row; with WH 25, WW 80 and row 5, it writes 20*80-1 = 1599
            // spaces.
            PABCSystem.PABCSystem.Write(PABCSystem.PABCSystem.GetChar(' ', (Program.WH - CursorRow) * Program.WW - 1));
            Console.SetCursorPosition(0, CursorRow);
        }
    }

    public class AnswerMatcher
    {
        public string Answer;

        public void EnsureAnswerSet()
        {
            if (string.IsNullOrEmpty(Answer))
                Answer = "";
        }

        public bool MatchesScript(ScriptFile script)
        {
            // Answer is already lowercased by AskUser, so lowering the name makes the comparison
            // case-insensitive.
            return script.name.ToLower() == Answer;
        }

        public bool MatchesLib(Lib lib)
        {
            return lib.name.ToLower() == Answer;
        }

        public AnswerMatcher()
        {
            EnsureAnswerSet();
        }
    }

    public class Lib
    {
        internal string path;
        internal string name;
        internal Lib root;
        internal List<Lib> SubLibs;
        internal List<ScriptFile> Scripts;

        /// <summary>
        /// Must run before the constructor fills the lists.
        /// </summary>
        public void InitializeCollections()
        {
            if (string.IsNullOrEmpty(path))
                path = "";
            if (string.IsNullOrEmpty(name))
                name = "";
            SubLibs = new List<Lib>();
            Scripts = new List<ScriptFile>();
        }

        internal object AskUser()
        {
            object ret = null;
            ConsoleCursor cursor = new ConsoleCursor();
            Console.Clear();
            PABCSystem.PABCSystem.WritelnFormat(LocaleData.LocaleData.Translate("LibView|CurrLib"), name);
            if (root != null)
                PABCSystem.PABCSystem.WritelnFormat(LocaleData.LocaleData.Translate("LibView|RootLib"), root.name);
            PABCSystem.PABCSystem.Write(PABCSystem.PABCSystem.GetChar('=', Program.WW));
            // CursorRow counts the rows printed so far: the current-library line, the optional
            // root line and the full-width '=' rule.
            cursor.CursorRow = root != null ? 3 : 2;
            bool first = true;
            if (SubLibs.Count > 0)
            {
                PABCSystem.PABCSystem.Writeln(LocaleData.LocaleData.Translate("LibView|SubLibs"));
                for (int n = 0; n < SubLibs.Count; ++n)
                    PABCSystem.PABCSystem.WritelnFormat(LocaleData.LocaleData.Translate("LibView|LibElement"), n, SubLibs[n].name);
                cursor.CursorRow = cursor.CursorRow + (1 + SubLibs.Count);
                first = false;
            }
            if (Scripts.Count > 0)
            {
                if (!first)
                    PABCSystem.PABCSystem.Write(PABCSystem.PABCSystem.GetChar('-', Program.WW));
                PABCSystem.PABCSystem.Writeln(LocaleData.LocaleData.Translate("LibView|Scripts"));
                for (int m = 0; m < Scripts.Count; ++m)
                    PABCSystem.PABCSystem.WritelnFormat(LocaleData.LocaleData.Translate("LibView|LibElement"), m + SubLibs.Count, Scripts[m].name);
                cursor.CursorRow = cursor.CursorRow + (Scripts.Count + (first ? 1 : 2));
                first = false;
            }
            if (root != null)
            {
                if (!first)
                    PABCSystem.PABCSystem.Write(PABCSystem.PABCSystem.GetChar('-', Program.WW));
                PABCSystem.PABCSystem.Writeln(LocaleData.LocaleData.Translate("LibView|LibBack"));
                cursor.CursorRow = cursor.CursorRow + (first ? 2 : 3);
                first = false;
            }
            if (!first)
            {
                PABCSystem.PABCSystem.Write(PABCSystem.PABCSystem.GetChar('=', Program.WW));
                // After the closing rule, CursorRow is the prompt row, which is where clearLine
                // starts wiping.
                cursor.CursorRow = cursor.CursorRow + 1;
            }
            ClearLineAction clearLine = cursor.ClearLine;
            AnswerMatcher matcher;
            int id = 0;
            while (true)
            {
                matcher = new AnswerMatcher();
                matcher.Answer = PABCSystem.PABCSystem.ReadlnString(LocaleData.LocaleData.Translate("LibView|Read")).ToLower();
                // If there is no root, "back" leaves ret null and falls through to name matching.
                if (matcher.Answer == "back")
                    ret = root;
                // Sub-libraries are searched before scripts, so when two entries share a name the
                // sub-library wins, and among duplicates the first one listed wins.
                if (ret == null)
                    ret = SubLibs.Where(matcher.MatchesLib).FirstOrDefault();
                if (ret == null)
                    ret = Scripts.Where(matcher.MatchesScript).FirstOrDefault();
                if (ret != null)
                    break;
                // Numeric ids are tried only when no name matched, so an entry named "0" takes
                // precedence over id 0.
                if (PABCSystem.PABCSystem.TryStrToInt(matcher.Answer, ref id))
                {
                    // -1 is valid only when a root exists; with 2 sub-libraries, 3 scripts and a
                    // root, the valid range is -1..4, and id 3 maps to Scripts[1].
                    if (id < (root != null ? -1 : 0) || id >= SubLibs.Count + Scripts.Count)
                    {
                        clearLine();
                        PABCSystem.PABCSystem.WritelnFormat(LocaleData.LocaleData.Translate("LibView|InvalidId"), id);
                        continue;
                    }
                    else
                    {
                        if (id == -1)
                            ret = root;
                        else if (id >= SubLibs.Count)
                            ret = Scripts[id - SubLibs.Count];
                        else ret = SubLibs[id];
                        break;
                    }
                }
                else
                {
                    clearLine();
                    PABCSystem.PABCSystem.WritelnFormat(LocaleData.LocaleData.Translate("LibView|AnsNotDef"), matcher.Answer);
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the whole subtree eagerly through recursion; a directory that holds Main.sac is
        /// treated as a script and is not scanned any further.
        /// </summary>
        internal Lib([Optional, DefaultParameterValue("lib")]string dir, Lib root)
        {
            InitializeCollections();
            path = dir;
            name = Path.GetFileName(dir);
            this.root = root;
            foreach (string s in Directory.EnumerateDirectories(dir))
            {
                if (File.Exists(s + "\\Main.sac"))
                    Scripts.Add(new ScriptFile(s));
                else SubLibs.Add(new Lib(s, this));
            }
            // Trims spare capacity down to the final counts.
            SubLibs.Capacity = SubLibs.Count;
            Scripts.Capacity = Scripts.Count;
        }
    }
}

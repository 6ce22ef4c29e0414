using System;
using System.IO;
using System.Linq;
using CompArgsData;
using MiscData;
using ScriptExecutor;

namespace SAC
{
    public delegate void ClearLineAction();

    public static class Program
    {
        internal static int WW => Console.WindowWidth;

        internal static int WH => Console.WindowHeight;

        /// <summary>
        /// With no arguments, browses the library in ./lib and runs the script chosen; else runs
        /// the script args[0] with the launch options after it.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                object cur = new Lib(Path.GetFullPath("lib"), null);
                while (cur is Lib)
                    cur = ((Lib)cur).AskUser();
                ((ScriptFile)cur).Start();
            }
            else
            {
                ExecParams ep = CompArgsData.CompArgsData.ParseArgs(args.Skip(1));
                // The dialog edits the whole command line, each argument quoted.
                if (ep.help_conf)
                    ep = new ArgsHelpForm(ep, args[0], string.Join(" ", args.Select(a => "\"" + a + "\""))).Parameters;
                new ScriptExecutionForm(args[0], ep);
            }
        }
    }
}

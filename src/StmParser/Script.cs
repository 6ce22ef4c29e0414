using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExprParser;
using MiscData;

namespace StmParser
{
    public delegate void OutputHandler(string text);

    public enum VarAccessT { none, read_only, init_only }

    /// <summary>
    /// A script read from its entry file and made ready to run: statements checked against the
    /// !SngDef definitions, constants put in, optimized twice, then turned into actions.
    /// </summary>
    public class Script
    {
        public OutputHandler otp;
        public Action susp_called;
        public Action stoped;
        public ExecParams ep;
        internal List<StmBase> stms;
        internal List<Action<ExecutingContext>> calc;
        internal Dictionary<string, StmBlock> files = new Dictionary<string, StmBlock>();
        internal Dictionary<string, (bool is_num, object value, VarAccessT access, string fname)> sng_defs =
            new Dictionary<string, (bool is_num, object value, VarAccessT access, string fname)>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// entry_point is the file's path, maybe followed by '#' and more, which is not read.
        /// </summary>
        public Script(string entry_point, ExecParams ep)
        {
            this.ep = ep;
            stms = ReadFile(null, entry_point.Split('#')[0]).stms;
            stms.ForEach(s => s.CheckSngDef());
            foreach (OptExprWrapper e in stms.SelectMany(s => s.GetAllExprs()))
                ReplaceAllConstsFor(e);
            HashSet<string> nvn = TypedNames(true);
            HashSet<string> svn = TypedNames(false);
            stms = stms.ConvertAll(s => s.Optimize(nvn, svn));
            nvn = TypedNames(true);
            svn = TypedNames(false);
            var ovn = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            stms = stms.ConvertAll(s => s.FinalOptimize(nvn, svn, ovn));
            calc = stms.SelectMany(s => s.GetCalc()).ToList();
        }

        HashSet<string> TypedNames(bool is_num)
            => new HashSet<string>(sng_defs.Where(d => d.Value.is_num == is_num).Select(d => d.Key), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The block of the file fname, read from text, or from the disk when text is null; a file
        /// is read once, later calls give the same block.
        /// </summary>
        public StmBlock ReadFile(string text, string fname)
        {
            StmBlock Result;
            if (!files.TryGetValue(fname, out Result))
                Result = new StmBlock(this, fname, text ?? File.ReadAllText(fname));
            return Result;
        }

        public void AddSngDef(string name, bool is_num, object value, VarAccessT access, string fname)
        {
            sng_defs[name] = (is_num, value, access, fname);
        }

        /// <summary>
        /// Throws when a statement of the file fname may not write vname: a const, or a readonly
        /// name of another file.
        /// </summary>
        public void CheckCanOverride(string vname, string fname)
        {
            if (sng_defs.TryGetValue(vname, out var d) && (d.access == VarAccessT.init_only || d.access == VarAccessT.read_only && d.fname != fname))
                throw new VarOverrideException(vname, d.access);
        }

        /// <summary>
        /// Puts the value of every const in place of its name.
        /// </summary>
        public void ReplaceAllConstsFor(OptExprWrapper e)
        {
            e.main = e.main.ReplaceVars(name => sng_defs.TryGetValue(name, out var d) && d.access == VarAccessT.init_only ? OptExprBase.Literal(d.value) : null);
        }

        /// <summary>
        /// Runs the script on the calling thread; with ep.debug the statements are listed through
        /// otp first. stoped is raised at the end.
        /// </summary>
        public void Execute()
        {
            var ec = new ExecutingContext(this);
            if (ep.debug)
                foreach (StmBase s in stms)
                    otp?.Invoke(s.ToString());
            foreach (Action<ExecutingContext> a in calc)
                a(ec);
            stoped?.Invoke();
        }
    }

    /// <summary>
    /// The statements of one file, one a line; blank lines and // comments are skipped, and
    /// directives act while the file is read.
    /// </summary>
    public class StmBlock
    {
        public Script scr;
        public string fname;
        public List<StmBase> stms = new List<StmBase>();

        public StmBlock(Script scr, string fname, string text)
        {
            this.scr = scr;
            this.fname = fname;
            // Known before its lines are read, so a file that refers back to it is not read again.
            scr.files.Add(fname, this);
            foreach (string line in text.Split('\n'))
            {
                string l = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(line, "//", 2)[0].Trim();
                if (l == "")
                    continue;
                string[] par = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(l, " ", -1).Where(a => a != "").ToArray();
                StmBase stm;
                switch (par[0].ToLower())
                {
                    case "sleep": stm = new OperSleep(this, par); break;
                    case "output": stm = new OperOutput(this, par); break;
                    case "random": stm = new OperRandom(this, par); break;
                    case "susp": stm = new OperSusp(); break;
                    case "!fref": DrctFRef.Create(this, par); continue;
                    case "!sngdef": DrctSngDef.Create(this, par); continue;
                    default:
                        string[] ve = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(l, "=", 2);
                        if (ve.Length < 2)
                            throw new UnknownStmException(l);
                        stm = new ExprStm(ve[0].Trim(), OptExprWrapper.FromExpr(Expr.FromString(ve[1]), null));
                        break;
                }
                stm.bl = this;
                stm.scr = scr;
                stms.Add(stm);
            }
        }
    }

    /// <summary>
    /// The variables of a running script, by name in any case; an unset variable reads null.
    /// </summary>
    public class ExecutingContext
    {
        public Script scr;
        public Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ExecutingContext(Script scr)
        {
            this.scr = scr;
            // A name !SngDef gives a type starts with its const value, or 0 or "".
            foreach (var d in scr.sng_defs)
                vars[d.Key] = d.Value.value ?? (d.Value.is_num ? (object)0.0 : "");
        }

        public void SetVar(string name, object value)
        {
            vars[name] = value;
        }

        public object GetVar(string name) => vars.TryGetValue(name, out object Result) ? Result : null;
    }
}

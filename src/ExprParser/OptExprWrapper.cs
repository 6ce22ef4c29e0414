using System;
using System.Collections.Generic;
using System.Linq;
using ExprParser_implementation______;
using StmParser;

namespace ExprParser
{
    /// <summary>
    /// An optimized expression with its variable slots: numeric, string and object ones, each slot
    /// named by the entry of the same index in the names arrays.
    /// </summary>
    public abstract class OptExprWrapper
    {
        public double[] n_vars;
        public string[] s_vars;
        public object[] o_vars;
        public string[] n_vars_names;
        public string[] s_vars_names;
        public string[] o_vars_names;
        internal OptExprBase main;

        protected OptExprWrapper(OptExprBase main)
        {
            this.main = main;
        }

        public static OptExprWrapper FromExpr(Expr e, Func<OptExprBase, OptExprBase> conv) => new OptConverter().GetOptExprWrapper(e, conv);

        public OptExprBase GetMain() => main;

        /// <summary>
        /// Variables named in nvn (svn) get numeric (string) slots, and the expression is folded;
        /// the wrapper itself comes back when that changes nothing.
        /// </summary>
        public OptExprWrapper Optimize(HashSet<string> nvn, HashSet<string> svn) => Optimize(main, nvn, svn);

        /// <summary>
        /// As Optimize, and first the variables named in ovn, known to hold null, become null.
        /// </summary>
        public OptExprWrapper FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
            => Optimize(main.ReplaceVars(name => ovn.Contains(name) ? new OptNullLiteralExpr() : null), nvn, svn);

        OptExprWrapper Optimize(OptExprBase m, HashSet<string> nvn, HashSet<string> svn)
        {
            var names = new List<string>();
            m.ReplaceVars(name =>
            {
                if (!names.Contains(name))
                    names.Add(name);
                return null;
            });
            string[] nn = names.Where(a => n_vars_names.Contains(a) || nvn.Contains(a)).ToArray();
            string[] sn = names.Where(a => !nn.Contains(a) && (s_vars_names.Contains(a) || svn.Contains(a))).ToArray();
            string[] on = names.Except(nn).Except(sn).ToArray();
            if (m.Optimize() == main && nn.SequenceEqual(n_vars_names) && sn.SequenceEqual(s_vars_names) && on.SequenceEqual(o_vars_names.Distinct()))
                return this;
            var n = new double[nn.Length];
            var s = new string[sn.Length];
            var o = new object[on.Length];
            m = m.FixVarExprs(n, s, o, nn, sn, on).Optimize();
            OptExprWrapper Result;
            if (m is OptNExprBase)
                Result = new OptNExprWrapper(m as OptNExprBase);
            else if (m is OptSExprBase)
                Result = new OptSExprWrapper(m as OptSExprBase);
            else
                Result = new OptOExprWrapper(m as OptOExprBase);
            Result.n_vars = n;
            Result.s_vars = s;
            Result.o_vars = o;
            Result.n_vars_names = nn;
            Result.s_vars_names = sn;
            Result.o_vars_names = on;
            return Result;
        }

        /// <summary>
        /// The value, with every slot filled from the context's variables first.
        /// </summary>
        public object Calc(ExecutingContext ec)
        {
            for (int i = 0; i < n_vars.Length; i++)
                n_vars[i] = (double)ec.GetVar(n_vars_names[i]);
            for (int i = 0; i < s_vars.Length; i++)
                s_vars[i] = (string)ec.GetVar(s_vars_names[i]);
            for (int i = 0; i < o_vars.Length; i++)
                o_vars[i] = ec.GetVar(o_vars_names[i]);
            return main.GetRes();
        }

        public override string ToString() => main.ToString();
    }

    public sealed class OptNExprWrapper : OptExprWrapper
    {
        public OptNExprWrapper(OptNExprBase main) : base(main) { }
    }

    public sealed class OptSExprWrapper : OptExprWrapper
    {
        public OptSExprWrapper(OptSExprBase main) : base(main) { }
    }

    public sealed class OptOExprWrapper : OptExprWrapper
    {
        public OptOExprWrapper(OptOExprBase main) : base(main) { }
    }
}

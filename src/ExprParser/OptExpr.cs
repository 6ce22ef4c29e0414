using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ExprParser_implementation______;

namespace ExprParser
{
    public interface IOptExpr
    {
        OptExprBase FixVarExprs(double[] n_vars, string[] s_vars, object[] o_vars, string[] n_vars_names, string[] s_vars_names, string[] o_vars_names);
    }

    public interface IOptLiteralExpr : IOptExpr { }

    public interface IOptPlusExpr : IOptExpr { }

    public interface IOptMltExpr : IOptExpr { }

    public interface IOptPowExpr : IOptExpr { }

    public interface IOptFuncExpr : IOptExpr { }

    /// <summary>
    /// A node of an optimized expression. A function call keeps its name and operands in fname
    /// and par; the other nodes keep their operands in fields of their own.
    /// </summary>
    public abstract class OptExprBase : IOptExpr
    {
        internal string fname;
        internal OptExprBase[] par = new OptExprBase[0];

        public abstract object GetRes();

        internal virtual IEnumerable<OptExprBase> Operands => par;

        /// <summary>
        /// This node with f applied to each operand; the node itself when f changes none.
        /// </summary>
        internal virtual OptExprBase Map(Func<OptExprBase, OptExprBase> f)
        {
            OptExprBase[] np = par.Select(f).ToArray();
            return np.SequenceEqual(par) ? this : (OptExprBase)OptConverter.FuncTypes[fname](np);
        }

        /// <summary>
        /// Every variable whose name f maps to a node is replaced by that node; f gives null to
        /// keep it.
        /// </summary>
        internal virtual OptExprBase ReplaceVars(Func<string, OptExprBase> f) => Map(a => a.ReplaceVars(f));

        /// <summary>
        /// Folds every node whose operands are all literals into a literal.
        /// </summary>
        public OptExprBase Optimize()
        {
            OptExprBase Result = Map(a => a.Optimize());
            if (Result.Operands.Any() && Result.Operands.All(a => a is IOptLiteralExpr))
                Result = Literal(Result.GetRes());
            return Result;
        }

        /// <summary>
        /// Binds each variable to its slot: a numeric one when its name is in n_vars_names, a
        /// string one when in s_vars_names, else an object one.
        /// </summary>
        public OptExprBase FixVarExprs(double[] n_vars, string[] s_vars, object[] o_vars, string[] n_vars_names, string[] s_vars_names, string[] o_vars_names)
        {
            return ReplaceVars(name =>
            {
                if (n_vars_names.Contains(name))
                    return new OptNVarExpr(name, n_vars, Array.IndexOf(n_vars_names, name));
                if (s_vars_names.Contains(name))
                    return new OptSVarExpr(name, s_vars, Array.IndexOf(s_vars_names, name));
                return new OptOVarExpr(name, o_vars, Array.IndexOf(o_vars_names, name));
            });
        }

        public override string ToString() => fname + "(" + string.Join(",", par.Select(a => a.ToString())) + ")";

        /// <summary>
        /// A numeric expression as it is; a string one calls notNum; any other gets deflynum, which
        /// checks its value at run time.
        /// </summary>
        public static OptNExprBase AsDefinitelyNumExpr(OptExprBase e, Action notNum)
        {
            if (e is OptSExprBase)
                notNum();
            return e as OptNExprBase ?? new OptFunc_DeflyNum(new OptExprBase[] { e });
        }

        public static OptSExprBase AsStrExpr(OptExprBase e) => e as OptSExprBase ?? new OptFunc_Str(new OptExprBase[] { e });

        internal static OptExprBase Literal(object v)
        {
            if (v is double)
                return new OptNLiteralExpr((double)v);
            if (v is string)
                return new OptSLiteralExpr((string)v);
            return new OptNullLiteralExpr();
        }

        internal static double ToNum(object v)
        {
            if (v is double)
                return (double)v;
            throw new InvalidCastException($"{(v is string ? "\"" + v + "\"" : "null")} is not a number");
        }

        internal static string ToStr(object v)
        {
            if (v is double)
                return ((double)v).ToString(CultureInfo.InvariantCulture);
            return v as string ?? "null";
        }

        /// <summary>
        /// Text of a number that Expr.FromString reads back to the same number.
        /// </summary>
        internal static string NumText(double v)
        {
            if (double.IsNaN(v))
                return "nan";
            if (double.IsInfinity(v))
                return v > 0 ? "inf" : "(-inf)";
            string Result = v.ToString("R", CultureInfo.InvariantCulture);
            return v < 0 ? "(" + Result + ")" : Result;
        }

        /// <summary>
        /// The node with f applied to the operands of both lists; the node itself when f changes
        /// none.
        /// </summary>
        internal OptExprBase MapLists<T>(List<T> positive, List<T> negative, Func<OptExprBase, OptExprBase> f, Func<List<T>, List<T>, OptExprBase> make) where T : OptExprBase
        {
            List<T> p = positive.ConvertAll(a => (T)f(a));
            List<T> n = negative.ConvertAll(a => (T)f(a));
            return p.SequenceEqual(positive) && n.SequenceEqual(negative) ? this : make(p, n);
        }

        internal static string ListText<T>(List<T> positive, List<T> negative, string pos_op, string neg_op) where T : OptExprBase
            => "(" + string.Join(pos_op, positive) + string.Concat(negative.Select(a => neg_op + a)) + ")";
    }

    /// <summary>
    /// A node whose value is always a number (double).
    /// </summary>
    public abstract class OptNExprBase : OptExprBase { }

    /// <summary>
    /// A node whose value is always a string.
    /// </summary>
    public abstract class OptSExprBase : OptExprBase { }

    /// <summary>
    /// A node whose value may be a number, a string or null.
    /// </summary>
    public abstract class OptOExprBase : OptExprBase { }

    public sealed class OptNLiteralExpr : OptNExprBase, IOptLiteralExpr
    {
        public double val;

        public OptNLiteralExpr(double val)
        {
            this.val = val;
        }

        public override object GetRes() => val;

        public override string ToString() => NumText(val);
    }

    public sealed class OptSLiteralExpr : OptSExprBase, IOptLiteralExpr
    {
        public string val;

        public OptSLiteralExpr(string val)
        {
            this.val = val;
        }

        public override object GetRes() => val;

        public override string ToString() => "\"" + val + "\"";
    }

    public sealed class OptNullLiteralExpr : OptOExprBase, IOptLiteralExpr
    {
        public override object GetRes() => null;

        public override string ToString() => "null";
    }

    /// <summary>
    /// Numbers add up; when a string is among the operands and nothing is subtracted, all are
    /// joined as text.
    /// </summary>
    public sealed class OptOPlusExpr : OptOExprBase, IOptPlusExpr
    {
        public List<OptExprBase> Positive = new List<OptExprBase>();
        public List<OptExprBase> Negative = new List<OptExprBase>();

        internal override IEnumerable<OptExprBase> Operands => Positive.Concat(Negative);

        internal override OptExprBase Map(Func<OptExprBase, OptExprBase> f)
            => MapLists(Positive, Negative, f, (p, n) => new OptOPlusExpr { Positive = p, Negative = n });

        public override object GetRes()
        {
            List<object> vals = Positive.ConvertAll(a => a.GetRes());
            if (Negative.Count == 0 && vals.Any(v => v is string))
                return string.Concat(vals.Select(ToStr));
            return vals.Sum(ToNum) - Negative.Sum(a => ToNum(a.GetRes()));
        }

        public override string ToString() => ListText(Positive, Negative, "+", "-");
    }

    /// <summary>
    /// Numbers multiply and divide; one string times whole numbers is that string repeated.
    /// </summary>
    public sealed class OptOMltExpr : OptOExprBase, IOptMltExpr
    {
        public List<OptExprBase> Positive = new List<OptExprBase>();
        public List<OptExprBase> Negative = new List<OptExprBase>();

        internal override IEnumerable<OptExprBase> Operands => Positive.Concat(Negative);

        internal override OptExprBase Map(Func<OptExprBase, OptExprBase> f)
            => MapLists(Positive, Negative, f, (p, n) => new OptOMltExpr { Positive = p, Negative = n });

        public override object GetRes()
        {
            List<object> vals = Positive.ConvertAll(a => a.GetRes());
            List<string> strs = vals.OfType<string>().ToList();
            if (strs.Count == 1 && Negative.Count == 0)
            {
                double n = vals.Where(v => !(v is string)).Aggregate(1.0, (r, v) => r * ToNum(v));
                if (n >= 0 && n == Math.Floor(n))
                    return string.Concat(Enumerable.Repeat(strs[0], (int)n));
            }
            return vals.Aggregate(1.0, (r, v) => r * ToNum(v)) / Negative.Aggregate(1.0, (r, a) => r * ToNum(a.GetRes()));
        }

        public override string ToString() => ListText(Positive, Negative, "*", "/");
    }

    /// <summary>
    /// a^b^c is a^(b^c).
    /// </summary>
    public sealed class OptNPowExpr : OptNExprBase, IOptPowExpr
    {
        public List<OptNExprBase> Positive = new List<OptNExprBase>();

        internal override IEnumerable<OptExprBase> Operands => Positive;

        internal override OptExprBase Map(Func<OptExprBase, OptExprBase> f)
            => MapLists(Positive, new List<OptNExprBase>(), f, (p, n) => new OptNPowExpr { Positive = p });

        public override object GetRes() => Positive.Select(a => ToNum(a.GetRes())).Reverse().Aggregate((r, b) => Math.Pow(b, r));

        public override string ToString() => ListText(Positive, new List<OptNExprBase>(), "^", "");
    }

    /// <summary>
    /// A variable not yet bound to a slot (see FixVarExprs).
    /// </summary>
    public sealed class UnOptVarExpr : OptOExprBase
    {
        public string name;

        public UnOptVarExpr(string name)
        {
            this.name = name;
        }

        public override object GetRes() => null;

        internal override OptExprBase ReplaceVars(Func<string, OptExprBase> f) => f(name) ?? this;

        public override string ToString() => name;
    }

    /// <summary>
    /// A variable known to hold a number, read from its slot in vars.
    /// </summary>
    public sealed class OptNVarExpr : OptNExprBase
    {
        public string name;
        readonly double[] vars;
        readonly int i;

        public OptNVarExpr(string name, double[] vars, int i)
        {
            this.name = name;
            this.vars = vars;
            this.i = i;
        }

        public override object GetRes() => vars[i];

        internal override OptExprBase ReplaceVars(Func<string, OptExprBase> f) => f(name) ?? this;

        public override string ToString() => name;
    }

    /// <summary>
    /// A variable known to hold a string, read from its slot in vars.
    /// </summary>
    public sealed class OptSVarExpr : OptSExprBase
    {
        public string name;
        readonly string[] vars;
        readonly int i;

        public OptSVarExpr(string name, string[] vars, int i)
        {
            this.name = name;
            this.vars = vars;
            this.i = i;
        }

        public override object GetRes() => vars[i];

        internal override OptExprBase ReplaceVars(Func<string, OptExprBase> f) => f(name) ?? this;

        public override string ToString() => name;
    }

    /// <summary>
    /// A variable of a type not known, read from its slot in vars.
    /// </summary>
    public sealed class OptOVarExpr : OptOExprBase
    {
        public string name;
        readonly object[] vars;
        readonly int i;

        public OptOVarExpr(string name, object[] vars, int i)
        {
            this.name = name;
            this.vars = vars;
            this.i = i;
        }

        public override object GetRes() => vars[i];

        internal override OptExprBase ReplaceVars(Func<string, OptExprBase> f) => f(name) ?? this;

        public override string ToString() => name;
    }

    public sealed class OptFunc_Length : OptNExprBase, IOptFuncExpr
    {
        public OptFunc_Length(OptExprBase[] par)
        {
            fname = "length";
            this.par = par;
        }

        public override object GetRes() => (double)ToStr(par[0].GetRes()).Length;
    }

    /// <summary>
    /// A string read as a number; a number stays as it is.
    /// </summary>
    public sealed class OptFunc_Num : OptNExprBase, IOptFuncExpr
    {
        public OptFunc_Num(OptExprBase[] par)
        {
            fname = "num";
            this.par = par;
        }

        public override object GetRes()
        {
            object v = par[0].GetRes();
            return v is string ? double.Parse((string)v, CultureInfo.InvariantCulture) : ToNum(v);
        }
    }

    /// <summary>
    /// The virtual key code of a key name, e.g. keycode("A") is 65.
    /// </summary>
    public sealed class OptFunc_KeyCode : OptNExprBase, IOptFuncExpr
    {
        public OptFunc_KeyCode(OptExprBase[] par)
        {
            fname = "keycode";
            this.par = par;
        }

        public override object GetRes() => (double)(int)(Keys)Enum.Parse(typeof(Keys), ToStr(par[0].GetRes()), true);
    }

    /// <summary>
    /// Its operand, which must be a number when it is computed.
    /// </summary>
    public sealed class OptFunc_DeflyNum : OptNExprBase, IOptFuncExpr
    {
        public OptFunc_DeflyNum(OptExprBase[] par)
        {
            fname = "deflynum";
            this.par = par;
        }

        public override object GetRes() => ToNum(par[0].GetRes());
    }

    public sealed class OptFunc_Floor : OptNExprBase, IOptFuncExpr
    {
        public OptFunc_Floor(OptExprBase[] par)
        {
            fname = "floor";
            this.par = par;
        }

        public override object GetRes() => Math.Floor(ToNum(par[0].GetRes()));
    }

    public sealed class OptFunc_Round : OptNExprBase, IOptFuncExpr
    {
        public OptFunc_Round(OptExprBase[] par)
        {
            fname = "round";
            this.par = par;
        }

        public override object GetRes() => Math.Round(ToNum(par[0].GetRes()));
    }

    public sealed class OptFunc_Ceil : OptNExprBase, IOptFuncExpr
    {
        public OptFunc_Ceil(OptExprBase[] par)
        {
            fname = "ceil";
            this.par = par;
        }

        public override object GetRes() => Math.Ceiling(ToNum(par[0].GetRes()));
    }

    public sealed class OptFunc_Str : OptSExprBase, IOptFuncExpr
    {
        public OptFunc_Str(OptExprBase[] par)
        {
            fname = "str";
            this.par = par;
        }

        public override object GetRes() => ToStr(par[0].GetRes());
    }

    /// <summary>
    /// cutstr(s,a,b): the characters a to b of s, counted from 1, both included.
    /// </summary>
    public sealed class OptFunc_CutStr : OptSExprBase, IOptFuncExpr
    {
        public OptFunc_CutStr(OptExprBase[] par)
        {
            fname = "cutstr";
            this.par = par;
        }

        public override object GetRes()
        {
            string s = ToStr(par[0].GetRes());
            int a = (int)ToNum(par[1].GetRes());
            int b = (int)ToNum(par[2].GetRes());
            return s.Substring(a - 1, b - a + 1);
        }
    }
}

/*
 * Defines the statements a script is made of and how each is optimized, run, shown and stored.
 * Optimizing runs in passes that carry nvn and svn, the names known to hold a number or a string,
 * plus ovn in FinalOptimize. Each pass may return a new statement. GetCalc then yields the actions
 * that run the statement against an ExecutingContext. Save writes a kind byte and a statement
 * code, which Load reads back to pick the class before reading the statement's own fields;
 * expressions are stored as text and parsed again. The input value classes let a statement take
 * either a fixed literal or an expression whose action computes into res.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExprParser;

namespace StmParser
{
    public abstract class StmBase
    {
        /// <summary>
        /// Set after construction; ExprStm.Simplify copies them onto any new statement it makes,
        /// and Load leaves them unset.
        /// </summary>
        public StmBlock bl;
        public Script scr;

        /// <summary>
        /// The default returns the same statement and leaves the type sets as they are, so a
        /// statement that writes no variable changes no known types.
        /// </summary>
        public virtual StmBase Optimize(HashSet<string> nvn, HashSet<string> svn) => this;

        public virtual StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn) => this;

        public virtual IEnumerable<OptExprWrapper> GetAllExprs() => new OptExprWrapper[0];

        public virtual bool DoesRewriteVar(string vn) => false;

        /// <summary>
        /// Throws when the statement writes a name that !SngDef keeps from it.
        /// </summary>
        public virtual void CheckSngDef()
        {
        }

        /// <summary>
        /// The base part holds no data of its own: bl and scr belong to the script that loads the
        /// statement.
        /// </summary>
        public virtual void Save(BinaryWriter bw)
        {
        }

        public abstract IEnumerable<Action<ExecutingContext>> GetCalc();

        public static string ObjToStr(object o) => OptExprBase.ToStr(o);

        /// <summary>
        /// Convert.ToInt32 rounds a double to the nearest integer with halves to even (2.5 gives 2,
        /// 3.5 gives 4) and throws OverflowException outside the int range.
        /// </summary>
        public static int NumToInt(Script scr, object o) => Convert.ToInt32(o);

        /// <summary>
        /// Appends " //" and each variable the expressions read, with the type of its slot.
        /// </summary>
        public static void AddVarTypesComments(StringBuilder sb, IEnumerable<OptExprWrapper> exprs)
        {
            // Each name is tagged with the slot type it was bound to, so a number read of x shows
            // as "x:num". Distinct drops repeats across expressions, and nothing is appended when
            // no variable is read.
            List<string> vars = exprs.SelectMany(e => e.n_vars_names.Select(a => a + ":num")
                .Concat(e.s_vars_names.Select(a => a + ":str"))
                .Concat(e.o_vars_names.Select(a => a + ":obj"))).Distinct().ToList();
            if (vars.Count > 0)
                sb.Append(" //" + string.Join(" ", vars));
        }

        /// <summary>
        /// Reads a statement that Save wrote: the base data, the kind tag (6: operator) and the
        /// statement's code, then the statement's own data.
        /// </summary>
        public static StmBase Load(BinaryReader br)
        {
            // The kind tag is read and not compared; the statement code alone picks the class.
            br.ReadByte();
            byte code = br.ReadByte();
            switch (code)
            {
                case 1: return OperSleep.Load(br);
                case 2: return OperRandom.Load(br);
                case 3: return OperOutput.Load(br);
                case 4: return ExprStm.Load(br);
                case 5: return OperSusp.Load(br);
                case 129: return OperConstSleep.Load(br);
                case 131: return OperConstOutput.Load(br);
                default: throw new InvalidDataException($"Unknown statement code {code}");
            }
        }
    }

    public abstract class OperStmBase : StmBase
    {
    }

    /// <summary>
    /// Directives act through their static Create while the file is read, so they have nothing to
    /// run.
    /// </summary>
    public abstract class DrctStmBase : StmBase
    {
        public override IEnumerable<Action<ExecutingContext>> GetCalc() => new Action<ExecutingContext>[0];
    }

    /// <summary>
    /// vname=expr: the value of expr is stored in vname.
    /// </summary>
    public sealed class ExprStm : OperStmBase
    {
        public string vname;
        public OptExprWrapper expr;

        public ExprStm(string vname, OptExprWrapper expr)
        {
            this.vname = vname;
            this.expr = expr;
        }

        public override void CheckSngDef()
        {
            // The write to vname is checked together with the file name of the block this
            // statement belongs to.
            scr.CheckCanOverride(vname, bl.fname);
        }

        /// <summary>
        /// After this statement vname is known to hold what expr gives: a number, a string, null
        /// (only FinalOptimize tracks this in ovn) or anything.
        /// </summary>
        public StmBase Simplify(OptExprWrapper nexpr, HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
        {
            // vname's old type is dropped first, so after x=2 and then x="a", x is in svn only. A
            // value of unknown type leaves vname in no set.
            nvn.Remove(vname);
            svn.Remove(vname);
            ovn?.Remove(vname);
            if (nexpr.GetMain() is OptNExprBase)
                nvn.Add(vname);
            else if (nexpr.GetMain() is OptSExprBase)
                svn.Add(vname);
            else if (nexpr.GetMain() is OptNullLiteralExpr)
                ovn?.Add(vname);
            // Returning this when the expression is unchanged lets a caller tell by reference that
            // the pass changed nothing.
            return nexpr == expr ? this : new ExprStm(vname, nexpr) { bl = bl, scr = scr };
        }

        public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn) => Simplify(expr.Optimize(nvn, svn), nvn, svn, null);

        public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
            => Simplify(expr.FinalOptimize(nvn, svn, ovn), nvn, svn, ovn);

        public override IEnumerable<OptExprWrapper> GetAllExprs() => new OptExprWrapper[] { expr };

        public override void Save(BinaryWriter bw)
        {
            base.Save(bw);
            // 6 is the kind tag and 4 the code that StmBase.Load maps back to ExprStm. The
            // expression is kept only as text, so the slot types found by optimizing are not
            // stored.
            bw.Write((byte)6);
            bw.Write((byte)4);
            bw.Write(vname);
            bw.Write(expr.ToString());
        }

        public static OperStmBase Load(BinaryReader br)
        {
            // Only the fields written after the two tag bytes are read here, because StmBase.Load
            // has already taken those bytes.
            string vname = br.ReadString();
            return new ExprStm(vname, OptExprWrapper.FromExpr(Expr.FromString(br.ReadString()), null));
        }

        public override IEnumerable<Action<ExecutingContext>> GetCalc()
            => new Action<ExecutingContext>[] { ec => ec.SetVar(vname, expr.Calc(ec)) };

        public override string ToString()
        {
            var sb = new StringBuilder(vname + "=" + expr);
            AddVarTypesComments(sb, GetAllExprs());
            return sb.ToString();
        }
    }

    /// <summary>
    /// Susp: raises susp_called, which pauses the script until it is resumed.
    /// </summary>
    public sealed class OperSusp : OperStmBase
    {
        public override void Save(BinaryWriter bw)
        {
            base.Save(bw);
            bw.Write((byte)6);
            bw.Write((byte)5);
        }

        public static OperStmBase Load(BinaryReader br) => new OperSusp();

        public override IEnumerable<Action<ExecutingContext>> GetCalc()
            => new Action<ExecutingContext>[] { ec => ec.scr.susp_called?.Invoke() };

        public override string ToString() => "Susp";
    }

    /// <summary>
    /// A number given to a statement: a literal (SInputNValue) or an expression (DInputNValue),
    /// whose action puts its value in res.
    /// </summary>
    public abstract class InputNValue
    {
        /// <summary>
        /// For a literal res is set once in the constructor. For an expression the action from
        /// GetCalc must run before res is read.
        /// </summary>
        public double res;

        public static InputNValue Load(BinaryReader br)
            => br.ReadBoolean() ? (InputNValue)new DInputNValue(br.ReadString()) : new SInputNValue(br.ReadDouble());

        public abstract void Save(BinaryWriter bw);

        public virtual InputNValue Optimize(HashSet<string> nvn, HashSet<string> svn) => this;

        public virtual InputNValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn) => this;

        public virtual IEnumerable<OptExprWrapper> GetAllExprs() => new OptExprWrapper[0];

        /// <summary>
        /// A literal needs no computing, so its action does nothing.
        /// </summary>
        public virtual Action<ExecutingContext> GetCalc() => ec => { };
    }

    public sealed class SInputNValue : InputNValue
    {
        public SInputNValue(double res)
        {
            this.res = res;
        }

        public override void Save(BinaryWriter bw)
        {
            bw.Write(false);
            bw.Write(res);
        }

        public override string ToString() => OptExprBase.NumText(res);
    }

    public sealed class DInputNValue : InputNValue
    {
        public OptExprWrapper expr;

        /// <summary>
        /// An expression that can't give a number is refused.
        /// </summary>
        public DInputNValue(string s)
            : this(OptExprWrapper.FromExpr(Expr.FromString(s), e => OptExprBase.AsDefinitelyNumExpr(e, () => throw new InvalidCastException($"{s} is not a number"))))
        {
        }

        DInputNValue(OptExprWrapper expr)
        {
            this.expr = expr;
        }

        InputNValue Simplify(OptExprWrapper nexpr)
        {
            // Once optimizing has reduced the expression to a literal, the value is kept as an
            // SInputNValue, so "2*3" becomes the number 6 and needs no action; the result is
            // unboxed as a double.
            if (nexpr.GetMain() is IOptLiteralExpr)
                return new SInputNValue((double)nexpr.GetMain().GetRes());
            return nexpr == expr ? this : new DInputNValue(nexpr);
        }

        public override InputNValue Optimize(HashSet<string> nvn, HashSet<string> svn) => Simplify(expr.Optimize(nvn, svn));

        public override InputNValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
            => Simplify(expr.FinalOptimize(nvn, svn, ovn));

        public override IEnumerable<OptExprWrapper> GetAllExprs() => new OptExprWrapper[] { expr };

        public override void Save(BinaryWriter bw)
        {
            bw.Write(true);
            bw.Write(expr.ToString());
        }

        /// <summary>
        /// The result is unboxed as double, and a boxed value of any other type throws
        /// InvalidCastException.
        /// </summary>
        public override Action<ExecutingContext> GetCalc() => ec => res = (double)expr.Calc(ec);

        public override string ToString() => expr.ToString();
    }

    /// <summary>
    /// A string given to a statement: a literal (SInputSValue) or an expression (DInputSValue),
    /// whose action puts its value in res.
    /// </summary>
    public abstract class InputSValue
    {
        public string res;

        public static InputSValue Load(BinaryReader br)
            => br.ReadBoolean() ? (InputSValue)new DInputSValue(br.ReadString()) : new SInputSValue(br.ReadString());

        public abstract void Save(BinaryWriter bw);

        public virtual InputSValue Optimize(HashSet<string> nvn, HashSet<string> svn) => this;

        public virtual InputSValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn) => this;

        public virtual IEnumerable<OptExprWrapper> GetAllExprs() => new OptExprWrapper[0];

        public virtual Action<ExecutingContext> GetCalc() => ec => { };
    }

    public sealed class SInputSValue : InputSValue
    {
        public SInputSValue(string res)
        {
            this.res = res;
        }

        public override void Save(BinaryWriter bw)
        {
            bw.Write(false);
            bw.Write(res);
        }

        public override string ToString() => new OptSLiteralExpr(res).ToString();
    }

    /// <summary>
    /// An expression that gives no string is turned into one by str().
    /// </summary>
    public sealed class DInputSValue : InputSValue
    {
        public OptExprWrapper expr;

        public DInputSValue(string s) : this(OptExprWrapper.FromExpr(Expr.FromString(s), OptExprBase.AsStrExpr))
        {
        }

        DInputSValue(OptExprWrapper expr)
        {
            this.expr = expr;
        }

        InputSValue Simplify(OptExprWrapper nexpr)
        {
            // A string expression that folds to a literal, such as "a"+"b", becomes an
            // SInputSValue holding "ab".
            if (nexpr.GetMain() is IOptLiteralExpr)
                return new SInputSValue((string)nexpr.GetMain().GetRes());
            return nexpr == expr ? this : new DInputSValue(nexpr);
        }

        public override InputSValue Optimize(HashSet<string> nvn, HashSet<string> svn) => Simplify(expr.Optimize(nvn, svn));

        public override InputSValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
            => Simplify(expr.FinalOptimize(nvn, svn, ovn));

        public override IEnumerable<OptExprWrapper> GetAllExprs() => new OptExprWrapper[] { expr };

        public override void Save(BinaryWriter bw)
        {
            bw.Write(true);
            bw.Write(expr.ToString());
        }

        /// <summary>
        /// A null result stays null through the cast, and a result that is not a string throws
        /// InvalidCastException.
        /// </summary>
        public override Action<ExecutingContext> GetCalc() => ec => res = (string)expr.Calc(ec);

        public override string ToString() => expr.ToString();
    }

    public class InvalidSleepLengthException : Exception
    {
        public InvalidSleepLengthException(Script scr, int l) : base($"Invalid sleep length: {l}") { }
    }

    public class InsufficientStmParamCount : Exception
    {
        public InsufficientStmParamCount(Script scr, int n, string[] par)
            : base($"{par[0]} takes {n - 1} parameter(s), given {par.Length - 1}: {string.Join(" ", par)}") { }
    }

    public class ConstExprExpectedException : Exception
    {
        public ConstExprExpectedException(string text, OptExprBase e) : base($"A constant expression was expected: {text}") { }
    }

    public class InvalidVarTypeException : Exception
    {
        public InvalidVarTypeException(Script scr, string type) : base($"Unknown variable type: {type} (num or str)") { }
    }

    public class InvalidUseOfConstDefException : Exception
    {
        public InvalidUseOfConstDefException(Script scr) : base("A const is defined as :const=expression") { }
    }

    public class InvalidVarAccessTypeException : Exception
    {
        public InvalidVarAccessTypeException(Script scr, string access) : base($"Unknown variable access: {access} (readonly or const=...)") { }
    }

    public class VarDefOtherTException : Exception
    {
        public VarDefOtherTException(Script scr) : base("The const's value is not of the variable's type") { }
    }

    public class VarOverrideException : Exception
    {
        public VarOverrideException(string vname, VarAccessT access) : base($"{vname} can't be written here: it is {access}") { }
    }

    public class UnknownStmException : Exception
    {
        public UnknownStmException(string line) : base($"Unknown statement: {line}") { }
    }
}

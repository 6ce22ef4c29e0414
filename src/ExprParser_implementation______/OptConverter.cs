/*
 * Turns a tree of parsed Expr nodes into the Opt expression tree and wraps it for evaluation.
 * GetOptExpr dispatches on the runtime node type, and the per-kind methods convert their children
 * back through it, so one call covers the whole tree. Variable nodes record their names in
 * var_names as they are reached. GetOptExprWrapper then sizes the object slots from that list,
 * lets FixVarExprs bind the tree, and picks a numeric, string or object wrapper from the result.
 * Function calls are built by factories in the static FuncTypes table, keyed by lower-case name.
 */
using PABCSystem;
using CompArgsData;
using ExprParser;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ExprParser_implementation______
{
  	public sealed class OptConverter
	{
    	/// <summary>
    	/// The static constructor adds nine entries once. Keys are lower case because
    	/// GetOptFuncExpr lowercases the called name before the lookup, and Add throws if a key is
    	/// added twice.
    	/// </summary>
    	internal static Dictionary<string, Func<OptExprBase[], IOptFuncExpr>> FuncTypes =
            new Dictionary<string, Func<OptExprBase[], IOptFuncExpr>>();
        /// <summary>
        /// Only InitVarNames resets this list, and the public constructor calls it. Names from
        /// earlier conversions on the same instance stay in the list and still get slots in later
        /// wrappers.
        /// </summary>
        internal List<string> var_names;

        public void InitVarNames()
        {
            var_names = new List<string>();
          	return;
        }

        static OptConverter()
        {
            FuncTypes.Add("length", CreateLengthFunc);
            FuncTypes.Add("num", CreateNumFunc);
            FuncTypes.Add("keycode", CreateKeyCodeFunc);
            FuncTypes.Add("deflynum", CreateDeflyNumFunc);
            FuncTypes.Add("floor", CreateFloorFunc);
            FuncTypes.Add("round", CreateRoundFunc);
            FuncTypes.Add("ceil", CreateCeilFunc);
            FuncTypes.Add("str", CreateStrFunc);
            FuncTypes.Add("cutstr", CreateCutStrFunc);
        }

        public OptConverter()
        {
            InitVarNames();
          	return;
        }

        internal OptNLiteralExpr GetOptLiteralExpr(NLiteralExpr e)
        {
            OptNLiteralExpr Result = new OptNLiteralExpr(e.val);
            return Result;
        }

        internal OptSLiteralExpr GetOptLiteralExpr(SLiteralExpr e)
        {
            OptSLiteralExpr Result = new OptSLiteralExpr(e.val);
            return Result;
        }

        /// <summary>
        /// Sums always become the object-typed OptOPlusExpr, with each Positive and Negative
        /// operand converted in order.
        /// </summary>
        internal IOptPlusExpr GetOptPlusExpr(PlusExpr e)
        {
            IOptPlusExpr Result;
            OptOPlusExpr res = new OptOPlusExpr();
            res.Positive = e.Positive.ConvertAll((Expr a)=>{return GetOptExpr(a) as OptExprBase;});
            res.Negative = e.Negative.ConvertAll((Expr a)=>{return GetOptExpr(a) as OptExprBase;});
            Result = res;
            return Result;
        }

        /// <summary>
        /// Products follow the same shape as sums and always become OptOMltExpr.
        /// </summary>
        internal IOptMltExpr GetOptMltExpr(MltExpr e)
        {
            IOptMltExpr Result;
            OptOMltExpr res = new OptOMltExpr();
            res.Positive = e.Positive.ConvertAll((Expr a)=>{return GetOptExpr(a) as OptExprBase;});
            res.Negative = e.Negative.ConvertAll((Expr a)=>{return GetOptExpr(a) as OptExprBase;});
            Result = res;
            return Result;
        }

        /// <summary>
        /// Any operand in Negative makes the power fail with UnexpectedNegativePow before
        /// conversion. Each Positive operand goes through AsDefinitelyNumExpr with a callback that
        /// throws CannotPowStringException.
        /// </summary>
        internal IOptPowExpr GetOptPowExpr(PowExpr e)
        {
            IOptPowExpr Result;
            if (e.Negative.Any())
            {
                throw new UnexpectedNegativePow(e);
            }
            OptNPowExpr res = new OptNPowExpr();
            res.Positive = e.Positive.ConvertAll((Expr a)=>{return OptExprBase.AsDefinitelyNumExpr(GetOptExpr(a) as OptExprBase,(()=>{throw new CannotPowStringException(null);}));});
            Result = res;
            return Result;
        }

        /// <summary>
        /// Lookup ignores case, so Floor and FLOOR both reach CreateFloorFunc. Arguments are
        /// converted before the factory runs. An unknown name throws UnknownFunctionNameException
        /// carrying the name as written.
        /// </summary>
        internal IOptFuncExpr GetOptFuncExpr(FuncExpr e)
        {
            IOptFuncExpr Result;
            var fname = e.name.ToLower();
            if (FuncTypes.ContainsKey(fname))
            {
                Func<OptExprBase[], IOptFuncExpr> f = FuncTypes[fname];
                var par = PABCSystem_implementation______.PABCSystem_implementation______.ConvertAll(e.par,((Expr a)=>{return GetOptExpr(a) as OptExprBase;}));
                Result = f(par);
            }
            else
                {
                    throw new UnknownFunctionNameException(e,e.name);
                }
            return Result;
        }

        /// <summary>
        /// null, nan and inf, in any case, become literals and are not recorded. Every other name
        /// is added to var_names unless an exception is thrown first.
        /// </summary>
        internal IOptExpr GetOptVarExpr(VarExpr e)
        {
            IOptExpr Result;
            if (e.name.ToLower() == "null")
            {
                Result = new OptNullLiteralExpr();
            }
            else if (e.name.ToLower() == "nan")
            {
                Result = new OptNLiteralExpr(double.NaN);
            }
            else if (e.name.ToLower() == "inf")
            {
                Result = new OptNLiteralExpr(double.PositiveInfinity);
            }
            else
                {
                    var opt_e = new UnOptVarExpr(e.name);
                    Result = opt_e;
                    if (e.name.Contains("["))
                    {
                        // The arithmetic treats b_pos and e_pos as 1-based. For s[1..3], of length
                        // 7, b_pos is 2 and e_pos is 7, which passes the end check. inner is then
                        // Substring(2, 4) = 1..3, and Remove(1) cuts the name back to s. Text
                        // after the first closing bracket fails the end check.
                        int b_pos = ExprParser_implementation______.FindNext(e.name,1,'[');
                        int e_pos = ExprParser_implementation______.FindNext(e.name,b_pos + 1,']');
                        if (e_pos != e.name.Length)
                        {
                            throw new InvalidVarException(e.name,"Invalid use of indexing");
                        }
                        string inner = e.name.Substring(b_pos, e_pos - b_pos - 1);
                        // An index without .., such as a[2], keeps the whole text, brackets
                        // included, as the variable name.
                        if (inner.Contains(".."))
                        {
                            var cut_pars = ExprParser_implementation______.SmartSplit(inner,"..",-1);
                            if (cut_pars.Length != 2)
                            {
                                throw new InvalidVarException(e.name,"Invalid use of string cuting");
                            }
                            // Builds OptFunc_CutStr from the variable and the two parsed bounds,
                            // in the argument order the cutstr factory receives. Names used inside
                            // the bounds are recorded too, since they pass through GetOptExpr on
                            // this converter.
                            opt_e.name = opt_e.name.Remove(b_pos - 1);
                            var args = new OptExprBase[3];
                            args[0] = opt_e;
                            args[1] = GetOptExpr(Expr.FromString(cut_pars[0])) as OptExprBase;
                            args[2] = GetOptExpr(Expr.FromString(cut_pars[1])) as OptExprBase;
                            Result = new OptFunc_CutStr(args);
                        }
                    }
                    // Checked after the index is stripped, so a name such as [1..2] also fails
                    // here.
                    if (opt_e.name.Length == 0)
                    {
                        throw new InvalidVarException(e.name,"Var name can't be empty");
                    }
                    PABCSystem_implementation______.PABCSystem_implementation______.apr(var_names,opt_e.name);
                }
            return Result;
        }

        /// <summary>
        /// Each Expr kind is tested in turn. Any other type, including null, throws
        /// UnexpectedExprTypeException with the type, or null.
        /// </summary>
        internal IOptExpr GetOptExpr(Expr e)
        {
            IOptExpr Result;
            if (e is NLiteralExpr)
            {
                Result = GetOptLiteralExpr(e as NLiteralExpr);
            }
            else if (e is SLiteralExpr)
            {
                Result = GetOptLiteralExpr(e as SLiteralExpr);
            }
            else if (e is PlusExpr)
            {
                Result = GetOptPlusExpr(e as PlusExpr);
            }
            else if (e is MltExpr)
            {
                Result = GetOptMltExpr(e as MltExpr);
            }
            else if (e is PowExpr)
            {
                Result = GetOptPowExpr(e as PowExpr);
            }
            else if (e is FuncExpr)
            {
                Result = GetOptFuncExpr(e as FuncExpr);
            }
            else if (e is VarExpr)
            {
                Result = GetOptVarExpr(e as VarExpr);
            }
            else
                {
                    throw new UnexpectedExprTypeException(e,((e != null)?e.GetType():null));
                }
            return Result;
        }

        /// <summary>
        /// conv, when given, rewrites the converted tree before binding. Only object slots are made
        /// here. The numeric and string name and value arrays are empty, and o_vars has one null
        /// per recorded name, in recording order. The same array instances go to FixVarExprs and to
        /// the wrapper.
        /// </summary>
        internal OptExprWrapper GetOptExprWrapper(Expr e,Func<OptExprBase,OptExprBase> conv)
        {
            OptExprWrapper Result;
            var opt_e = GetOptExpr(e);
            if (conv != null)
            {
                opt_e = conv(opt_e as OptExprBase);
            }
            var n_vars_names = new string[0];
            var s_vars_names = new string[0];
            var o_vars_names = var_names.ToArray();
            var n_vars = new double[0];
            var s_vars = new string[0];
            var o_vars = PABCSystem.PABCSystem.ArrFill<object>(var_names.Count,null);
            opt_e = opt_e.FixVarExprs(n_vars,s_vars,o_vars,n_vars_names,s_vars_names,o_vars_names);
            // The wrapper type follows the bound tree: numeric first, then string, otherwise
            // object.
            if (opt_e is OptNExprBase)
            {
                Result = new OptNExprWrapper(opt_e as OptNExprBase);
            }
            else if (opt_e is OptSExprBase)
            {
                Result = new OptSExprWrapper(opt_e as OptSExprBase);
            }
            else
                {
                    Result = new OptOExprWrapper(opt_e as OptOExprBase);
                }
            Result.n_vars = n_vars;
            Result.s_vars = s_vars;
            Result.o_vars = o_vars;
            Result.n_vars_names = n_vars_names;
            Result.s_vars_names = s_vars_names;
            Result.o_vars_names = o_vars_names;
            return Result;
        }

        /// <summary>
        /// Each Create factory only builds its function node from the converted arguments, which
        /// gives every FuncTypes entry the same signature.
        /// </summary>
        public static IOptFuncExpr CreateLengthFunc(OptExprBase[] a)
        {
            IOptFuncExpr Result;
            Result = new OptFunc_Length(a);
            return Result;
        }

        public static IOptFuncExpr CreateNumFunc(OptExprBase[] a)
        {
            IOptFuncExpr Result;
            Result = new OptFunc_Num(a);
            return Result;
        }

        public static IOptFuncExpr CreateKeyCodeFunc(OptExprBase[] a)
        {
            IOptFuncExpr Result;
            Result = new OptFunc_KeyCode(a);
            return Result;
        }

        public static IOptFuncExpr CreateDeflyNumFunc(OptExprBase[] a)
        {
            IOptFuncExpr Result;
            Result = new OptFunc_DeflyNum(a);
            return Result;
        }

        public static IOptFuncExpr CreateFloorFunc(OptExprBase[] a)
        {
            IOptFuncExpr Result;
            Result = new OptFunc_Floor(a);
            return Result;
        }

        public static IOptFuncExpr CreateRoundFunc(OptExprBase[] a)
        {
            IOptFuncExpr Result;
            Result = new OptFunc_Round(a);
            return Result;
        }

        public static IOptFuncExpr CreateCeilFunc(OptExprBase[] a)
        {
            IOptFuncExpr Result;
            Result = new OptFunc_Ceil(a);
            return Result;
        }

        public static IOptFuncExpr CreateStrFunc(OptExprBase[] a)
        {
            IOptFuncExpr Result;
            Result = new OptFunc_Str(a);
            return Result;
        }

        public static IOptFuncExpr CreateCutStrFunc(OptExprBase[] a)
        {
            IOptFuncExpr Result;
            Result = new OptFunc_CutStr(a);
            return Result;
        }

	}

}

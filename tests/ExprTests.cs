/*
 * Checks the expression reader together with the converter and optimizer. Most cases parse text,
 * optimize it with no types known, compute it in a context built on an empty script and compare
 * the value. Other cases check the folding of known parts, the typed variable slots, that printed
 * text reads back to the same value, and which exception each kind of bad input raises.
 */
using System;
using System.Collections.Generic;
using ExprParser;
using StmParser;
using Xunit;

public class ExprTests
{
    /// <summary>
    /// One script loaded from empty text owns the context of every case.
    /// </summary>
    static readonly Script Empty = ScriptTests.Load("");

    /// <summary>
    /// text as a statement takes it: converted, optimized with no types known, then computed with
    /// the variables given as name, value pairs.
    /// </summary>
    static object Eval(string text, params object[] vars)
    {
        OptExprWrapper w = OptExprWrapper.FromExpr(Expr.FromString(text), null).Optimize(new HashSet<string>(), new HashSet<string>());
        var ec = new ExecutingContext(Empty);
        // vars alternate name and value, so ("x", 2.0) sets x to 2.0.
        for (int i = 0; i < vars.Length; i += 2)
            ec.SetVar((string)vars[i], vars[i + 1]);
        return w.Calc(ec);
    }

    [Fact]
    public void ArithmeticKeepsPrecedence()
    {
        // 19 = 1+2*9: the power binds tighter than *, which binds tighter than +.
        Assert.Equal(19.0, Eval("1+2*3^2"));
        Assert.Equal(-4.0, Eval("-2^2"));
        Assert.Equal(9.0, Eval("(1+x)*3", "x", 2.0));
        Assert.Equal(4.0, Eval("7-x-1", "x", 2.0));
        Assert.Equal(2.0, Eval("8/x/2", "x", 2.0));
        // With x = 2, 2^3^x is 2^(3^2) = 2^9 = 512, not (2^3)^2 = 64.
        Assert.Equal(512.0, Eval("2^3^x", "x", 2.0));
        Assert.Equal(-6.0, Eval("2*-3"));
    }

    [Fact]
    public void StringsAndFunctions()
    {
        Assert.Equal("abcd", Eval("\"ab\"+\"cd\""));
        // A string plus a number appends the number's text, and a string times a number repeats
        // the string.
        Assert.Equal("ab3", Eval("s+3", "s", "ab"));
        Assert.Equal("ababab", Eval("s*3", "s", "ab"));
        // The cut [2..4] is 1-based and inclusive: characters 2 to 4 of "abcdef" are "bcd".
        Assert.Equal("bcd", Eval("s[2..4]", "s", "abcdef"));
        Assert.Equal("bcd", Eval("cutstr(s,2,4)", "s", "abcdef"));
        Assert.Equal(5.0, Eval("length(\"hello\")"));
        Assert.Equal("3", Eval("str(1+2)"));
        Assert.Equal(3.0, Eval("num(\"1.5\")*2"));
        Assert.Equal(2.0, Eval("deflynum(x)", "x", 2.0));
        Assert.Equal(new object[] { 2.0, 2.0, 3.0 }, new[] { Eval("floor(2.7)"), Eval("round(2.4)"), Eval("Ceil(2.1)") });
        Assert.Equal(65.0, Eval("keycode(\"A\")"));
        Assert.Null(Eval("null"));
        Assert.Equal(double.NaN, Eval("nan"));
        Assert.Equal(double.PositiveInfinity, Eval("inf"));
    }

    [Fact]
    public void KnownPartsFoldAndKnownTypesBindTypedSlots()
    {
        var none = new HashSet<string>();
        OptExprWrapper w = OptExprWrapper.FromExpr(Expr.FromString("str(2*300)+x+s+o"), null)
            .Optimize(new HashSet<string> { "x" }, new HashSet<string> { "s" });
        // 2*300 folds to 600 and str of it to "600". x, s and o stay names, each bound to the slot
        // of its known type, and o to the untyped slot.
        Assert.Equal("(\"600\"+x+s+o)", w.ToString());
        Assert.Equal(new[] { "x", "s", "o" }, new[] { w.n_vars_names[0], w.s_vars_names[0], w.o_vars_names[0] });
        // A second pass with nothing new returns the same wrapper, not a copy.
        Assert.Same(w, w.Optimize(none, none));
        // With o known to hold null, FinalOptimize puts the literal null in its place.
        Assert.Equal("(\"600\"+x+s+null)", w.FinalOptimize(none, none, new HashSet<string> { "o" }).ToString());
        Assert.IsType<OptNLiteralExpr>(OptExprWrapper.FromExpr(Expr.FromString("2*300"), null).Optimize(none, none).GetMain());
    }

    [Theory]
    [InlineData("0-1.5")]
    [InlineData("1E+20*10")]
    [InlineData("0-inf")]
    [InlineData("\"a\"*2")]
    [InlineData("x^-2")]
    [InlineData("cutstr(str(x),1,1)")]
    public void TextReadsBackToTheSameValue(string text)
    {
        OptExprWrapper w = OptExprWrapper.FromExpr(Expr.FromString(text), null).Optimize(new HashSet<string>(), new HashSet<string>());
        // The optimized tree is printed, read again and computed; both results must match, so
        // 1E+20*10 must keep its exponent form when printed.
        Assert.Equal(Eval(text, "x", 2.0), Eval(w.ToString(), "x", 2.0));
    }

    [Fact]
    public void ErrorsHaveTheirOwnExceptions()
    {
        Assert.Throws<UnknownFunctionNameException>(() => Eval("foo(1)"));
        Assert.Contains("indexing", Assert.Throws<InvalidVarException>(() => Eval("s[1..2]x")).Message);
        Assert.Contains("cuting", Assert.Throws<InvalidVarException>(() => Eval("s[1..2..3]")).Message);
        Assert.Contains("empty", Assert.Throws<InvalidVarException>(() => Eval("[1..2]")).Message);
        Assert.Throws<CannotPowStringException>(() => Eval("\"a\"^2"));
        Assert.Throws<InvalidCastException>(() => Eval("deflynum(x)", "x", "a"));
        Assert.Throws<FormatException>(() => Eval("1+"));
    }
}

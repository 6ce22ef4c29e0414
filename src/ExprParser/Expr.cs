/*
 * Reads expression text into a tree by recursive descent. FromString hands the text to a Reader,
 * whose ReadSum, ReadMlt, ReadPow and ReadUnit each read one precedence level and call the next
 * level down for their operands. The Reader's pos is the only shared state: Peek skips spaces
 * before every look, and Take moves pos only on a match. The node classes are plain data holders,
 * and the reader itself only ever throws FormatException; the other exception classes are not
 * thrown here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ExprParser
{
    /// <summary>
    /// Parse tree of an expression: numbers, "strings", names (with an optional [a..b] cut),
    /// calls name(a,b), + - * / ^ with the usual precedence, unary minus and parentheses.
    /// </summary>
    public abstract class Expr
    {
        /// <summary>
        /// The whole text must be used. Anything left after the top-level sum, such as the ')' in
        /// "1)", makes the read fail at the first unread character.
        /// </summary>
        public static Expr FromString(string s)
        {
            var r = new Reader(s);
            Expr Result = r.ReadSum();
            if (r.Peek() != '\0')
                throw r.Error();
            return Result;
        }

        class Reader
        {
            readonly string s;
            /// <summary>
            /// Index of the next unread character; Error reports it as pos + 1, a 1-based position.
            /// </summary>
            int pos;

            internal Reader(string s)
            {
                this.s = s;
            }

            internal FormatException Error() => new FormatException($"Can't read expression {s} at position {pos + 1}");

            /// <summary>
            /// Moves pos past spaces, so callers see the next real character; '\0' is returned at
            /// the end of the text.
            /// </summary>
            internal char Peek()
            {
                while (pos < s.Length && s[pos] == ' ')
                    pos++;
                return pos < s.Length ? s[pos] : '\0';
            }

            bool Take(char c)
            {
                // The pos == s.Length check keeps Take('\0') from matching at the end, so the '\0'
                // that ReadPow passes as its negative operator never matches.
                if (Peek() != c || pos == s.Length)
                    return false;
                pos++;
                return true;
            }

            /// <summary>
            /// Operands joined by pos_op or neg_op, each operand read by next; a lone operand is
            /// returned as it is.
            /// </summary>
            Expr ReadList(Expr Result, List<Expr> positive, List<Expr> negative, char pos_op, char neg_op, Func<Expr> next, bool neg)
            {
                // The first operand goes to negative when neg is already true, which is how
                // ReadSum records a leading minus. In the loop neg_op is tried first, so for
                // "7-x-1" Positive gets 7 and Negative gets x and 1.
                do
                    (neg ? negative : positive).Add(next());
                while ((neg = Take(neg_op)) || Take(pos_op));
                // With one positive operand and no negative ones the unused Result node is
                // dropped, so "x" reads as a VarExpr and not as a sum of one item.
                return positive.Count == 1 && negative.Count == 0 ? positive[0] : Result;
            }

            internal Expr ReadSum()
            {
                var e = new PlusExpr();
                // Take('-') runs before ReadList, so "-2^2" puts 2^2 in Negative and gives -4.
                return ReadList(e, e.Positive, e.Negative, '+', '-', ReadMlt, Take('-'));
            }

            Expr ReadMlt()
            {
                var e = new MltExpr();
                return ReadList(e, e.Positive, e.Negative, '*', '/', ReadPow, false);
            }

            Expr ReadPow()
            {
                var e = new PowExpr();
                return ReadList(e, e.Positive, e.Negative, '^', '\0', ReadUnit, false);
            }

            Expr ReadUnit()
            {
                char c = Peek();
                int start = pos;
                // A minus inside a unit binds to a whole power, so in "2*-2^2" the operand is
                // -(2^2).
                if (Take('-'))
                {
                    var Result = new PlusExpr();
                    Result.Negative.Add(ReadPow());
                    return Result;
                }
                if (Take('('))
                {
                    Expr Result = ReadSum();
                    if (!Take(')'))
                        throw Error();
                    return Result;
                }
                if (Take('"'))
                {
                    // No escapes are read: the literal ends at the next quote, and start + 1 skips
                    // the opening quote.
                    int end = s.IndexOf('"', pos);
                    if (end < 0)
                        throw Error();
                    pos = end + 1;
                    return new SLiteralExpr(s.Substring(start + 1, end - start - 1));
                }
                if (char.IsDigit(c) || c == '.')
                {
                    // An exponent is read as well, as numbers are written back in that form.
                    while (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] == '.' || s[pos] == 'E' || (s[pos - 1] == 'E' && (s[pos] == '-' || s[pos] == '+'))))
                        pos++;
                    // In "1E+20" the '+' is taken only because the character before it is 'E'. The
                    // invariant culture keeps '.' as the decimal point whatever the system locale.
                    return new NLiteralExpr(double.Parse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture));
                }
                // A name may start with '[', so "[1..2]" gets through here as a name with nothing
                // before the cut.
                if (!char.IsLetter(c) && c != '_' && c != '[')
                    throw Error();
                // A name takes in every [...] part, so that the converter sees the cut whole.
                while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_' || s[pos] == '['))
                {
                    // depth counts open brackets, so the do-while moves one character when outside
                    // brackets and past a whole nested "[...]" inside one. An unclosed '[' stops
                    // at the end of the text.
                    int depth = 0;
                    do
                    {
                        if (s[pos] == '[')
                            depth++;
                        else if (s[pos] == ']')
                            depth--;
                        pos++;
                    }
                    while (depth > 0 && pos < s.Length);
                }
                string name = s.Substring(start, pos - start);
                // A name followed by '(' is a call, and "f()" gives an empty argument array.
                if (!Take('('))
                    return new VarExpr(name);
                var par = new List<Expr>();
                if (!Take(')'))
                {
                    do
                        par.Add(ReadSum());
                    while (Take(','));
                    if (!Take(')'))
                        throw Error();
                }
                return new FuncExpr(name, par.ToArray());
            }
        }
    }

    public class NLiteralExpr : Expr
    {
        public double val;

        public NLiteralExpr(double val)
        {
            this.val = val;
        }
    }

    public class SLiteralExpr : Expr
    {
        public string val;

        public SLiteralExpr(string val)
        {
            this.val = val;
        }
    }

    /// <summary>
    /// a+b-c: Positive holds a and b, Negative holds c.
    /// </summary>
    public class PlusExpr : Expr
    {
        public List<Expr> Positive = new List<Expr>();
        public List<Expr> Negative = new List<Expr>();
    }

    /// <summary>
    /// a*b/c: Positive holds a and b, Negative holds c.
    /// </summary>
    public class MltExpr : Expr
    {
        public List<Expr> Positive = new List<Expr>();
        public List<Expr> Negative = new List<Expr>();
    }

    /// <summary>
    /// a^b^c, taken as a^(b^c); the reader puts nothing in Negative.
    /// </summary>
    public class PowExpr : Expr
    {
        public List<Expr> Positive = new List<Expr>();
        public List<Expr> Negative = new List<Expr>();
    }

    public class FuncExpr : Expr
    {
        public string name;
        public Expr[] par;

        public FuncExpr(string name, Expr[] par)
        {
            this.name = name;
            this.par = par;
        }
    }

    public class VarExpr : Expr
    {
        public string name;

        public VarExpr(string name)
        {
            this.name = name;
        }
    }

    public class UnexpectedNegativePow : Exception
    {
        public UnexpectedNegativePow(Expr e) : base("A power can't have a negative part") { }
    }

    public class CannotPowStringException : Exception
    {
        public CannotPowStringException(Expr e) : base("A string can't take part in a power") { }
    }

    public class UnknownFunctionNameException : Exception
    {
        public UnknownFunctionNameException(Expr e, string name) : base($"Unknown function name: {name}") { }
    }

    public class InvalidVarException : Exception
    {
        public InvalidVarException(string name, string text) : base($"{text}: {name}") { }
    }

    public class UnexpectedExprTypeException : Exception
    {
        public UnexpectedExprTypeException(Expr e, Type t) : base($"Unexpected expression type: {t}") { }
    }
}

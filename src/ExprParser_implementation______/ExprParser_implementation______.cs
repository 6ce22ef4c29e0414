using System.Collections.Generic;

namespace ExprParser_implementation______
{
    public static class ExprParser_implementation______
    {
        /// <summary>
        /// Splits s on sep where sep stands outside double quotes, () and []; n is the most parts
        /// made (-1: no limit), the last part keeping the rest.
        /// </summary>
        public static string[] SmartSplit(string s, string sep, int n)
        {
            var Result = new List<string>();
            int depth = 0;
            int start = 0;
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '"')
                    quoted = !quoted;
                else if (quoted)
                    continue;
                else if (c == '(' || c == '[')
                    depth++;
                else if (c == ')' || c == ']')
                    depth--;
                else if (depth == 0 && Result.Count + 1 != n && string.CompareOrdinal(s, i, sep, 0, sep.Length) == 0)
                {
                    Result.Add(s.Substring(start, i - start));
                    start = i + sep.Length;
                    i = start - 1;
                }
            }
            Result.Add(s.Substring(start));
            return Result.ToArray();
        }

        /// <summary>
        /// 1-based position of the next c at or after the 1-based position from; 0 when there is
        /// none.
        /// </summary>
        public static int FindNext(string s, int from, char c)
        {
            int Result = s.IndexOf(c, from - 1) + 1;
            return Result;
        }
    }
}

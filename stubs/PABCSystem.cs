// Stand-in for the runtime library of the language this program was converted from: only the
// members the program calls, written from their callers. Not part of the program itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace PABCSystem
{
    public static class PABCSystem
    {
        static readonly Random rnd = new Random();

        public static int Max(int a, int b) => Math.Max(a, b);

        /// <summary>
        /// Ends the process at once, whatever thread calls it.
        /// </summary>
        public static void Halt() => Environment.Exit(0);

        public static void Sleep(int ms) => Thread.Sleep(ms);

        public static void Write(object o) => Console.Write(o);

        public static void Writeln(object o) => Console.WriteLine(o);

        public static void WritelnFormat(string format, params object[] args) => Console.WriteLine(format, args);

        public static string Readln() => Console.ReadLine();

        public static string ReadlnString(string prompt)
        {
            Console.Write(prompt);
            return Console.ReadLine();
        }

        /// <summary>
        /// n copies of c; none when n is not positive.
        /// </summary>
        public static string GetChar(char c, int n) => new string(c, Math.Max(n, 0));

        public static string apn(char c, int n) => GetChar(c, n);

        public static bool TryStrToInt(string s, ref int value) => int.TryParse(s, out value);

        public static double Random()
        {
            lock (rnd)
                return rnd.NextDouble();
        }

        public static int Ceil(double x) => (int)Math.Ceiling(x);

        public static T[] ArrFill<T>(int n, T value) => Enumerable.Repeat(value, n).ToArray();

        /// <summary>
        /// A resource embedded in the program's own assembly (the one this file is compiled into).
        /// </summary>
        public static Stream GetResourceStream(string name) => typeof(PABCSystem).Assembly.GetManifestResourceStream(name);
    }
}

namespace PABCSystem_implementation______
{
    public static class PABCSystem_implementation______
    {
        public static void apr(ref StringBuilder sb, string s) => sb.Append(s);

        public static void apr<T>(List<T> l, T item) => l.Add(item);

        /// <summary>
        /// s without any occurrence of each of parts, removed in order.
        /// </summary>
        public static string Remove(string s, string[] parts)
        {
            foreach (string p in parts)
                s = s.Replace(p, "");
            return s;
        }

        public static U[] ConvertAll<T, U>(T[] a, Func<T, U> f) => a.Select(f).ToArray();
    }
}

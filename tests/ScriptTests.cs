/*
 * Checks scripts end to end. Each case writes script text to a file in its own temporary folder,
 * loads it into a Script and runs it, collecting what Output sends through otp. The cases cover
 * statement order, comments and blank lines, Susp, the !SngDef and !FRef directives, errors found
 * while reading or while running, and saving and loading each kind of statement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiscData;
using StmParser;
using Xunit;

public class ScriptTests
{
    /// <summary>
    /// Writes text to a new file in a folder of its own and gives its path.
    /// </summary>
    internal static string Write(string text, string name = "Main.sac")
    {
        // A fresh folder per call keeps the files of different cases apart, so !FRef paths point
        // only at files written for that case.
        string dir = Path.Combine(Path.GetTempPath(), "sac-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, name), text);
        return Path.Combine(dir, name);
    }

    /// <summary>
    /// Only debug is set in the launch options. With debug on, the optimized statements come out
    /// through otp ahead of the run's own lines.
    /// </summary>
    internal static Script Load(string text, bool debug = false) => new Script(Write(text), new ExecParams { debug = debug });

    internal static List<string> Run(Script scr)
    {
        var Result = new List<string>();
        // The handler is attached before Execute, so every line Output sends is collected in
        // order.
        scr.otp += Result.Add;
        scr.Execute();
        return Result;
    }

    [Fact]
    public void StatementsRunInOrderThenStop()
    {
        // Lines may end in \n or \r\n, and a // comment after a statement is dropped. X = 2 is
        // read back as x, so names ignore case.
        Script scr = Load("// a comment\n\nOutput \"hi there\" // says hi\r\nX = 2\nOutput str(x * 3)\nRandom r\nSleep 20\nSleep x*10\nOutput str(floor(r))");
        bool stopped = false;
        scr.stoped += () => stopped = true;
        // floor(r) gives "0", so r is not negative and is below 1. Sleep takes both a literal and
        // a computed length.
        Assert.Equal(new[] { "hi there", "6", "0" }, Run(scr));
        Assert.True(stopped);
    }

    [Fact]
    public void SuspRaisesSuspCalled()
    {
        Script scr = Load("Output \"a\"\nSusp\nOutput \"b\"");
        var seen = new List<string>();
        scr.susp_called += () => seen.Add("susp");
        scr.otp += seen.Add;
        scr.Execute();
        Assert.Equal(new[] { "a", "susp", "b" }, seen);
    }

    [Fact]
    public void SngDefConstStandsForItsValueAndReadonlyIsWrittenByItsFile()
    {
        Script scr = Load("!SngDef K=num:const=2*3\n!SngDef s=str:readonly\ns=\"x\"+str(k)\nOutput s\nOutput str(k)", true);
        // k folds to 6 in both places and is marked //Const. The assignment to s folds to "x6",
        // but Output s still reads the variable, shown with its slot type.
        Assert.Equal(new[] { "s=\"x6\"", "Output str(s) //s:str", "Output \"6\" //Const", "x6", "6" }, Run(scr));
    }

    [Theory]
    [InlineData("!SngDef k=num:const=1\nk=2", typeof(VarOverrideException))]
    [InlineData("!SngDef k=num:const=1\nRandom k", typeof(VarOverrideException))]
    [InlineData("!SngDef k=bool", typeof(InvalidVarTypeException))]
    [InlineData("!SngDef k=num:writable", typeof(InvalidVarAccessTypeException))]
    [InlineData("!SngDef k=num:constant", typeof(InvalidUseOfConstDefException))]
    [InlineData("!SngDef k=num:const=\"a\"", typeof(VarDefOtherTException))]
    [InlineData("!SngDef k=num:const=x", typeof(ConstExprExpectedException))]
    [InlineData("!FRef x", typeof(ConstExprExpectedException))]
    [InlineData("Sleep 0-5", typeof(InvalidSleepLengthException))]
    [InlineData("Sleep", typeof(InsufficientStmParamCount))]
    [InlineData("Jump 1", typeof(UnknownStmException))]
    public void ScriptErrorsStopReading(string text, Type error)
    {
        // Each text must fail while loading, before anything runs, with exactly the listed type;
        // if nothing is thrown the check fails.
        Assert.IsType(error, Record.Exception(() => Load(text)));
    }

    [Fact]
    public void ComputedNegativeSleepFailsAtRunTime()
    {
        // The length is known only when the statement runs, so the check happens in Execute rather
        // than while loading.
        Script scr = Load("x=0-5\nSleep x");
        Assert.Throws<InvalidSleepLengthException>(() => scr.Execute());
    }

    [Fact]
    public void FRefReadsAFileOnceForItsDefinitionsOnly()
    {
        string main = Write("");
        // other refers back to main, so this also shows that a cycle of !FRef is read without
        // looping.
        string other = Write($"!SngDef n=num:const=5\n!SngDef s=str:readonly\nOutput \"not run\"\n!FRef \"{main}\"");
        File.WriteAllText(main, $"!FRef \"{other}\"\n!FRef \"{other}\"\nOutput str(n)");
        var scr = new Script(main, new ExecParams());
        // Only main's Output runs and other's Output is skipped; both !FRef lines naming other
        // count once, giving two files.
        Assert.Equal(new[] { "5" }, Run(scr));
        Assert.Equal(2, scr.files.Count);
        File.WriteAllText(main, $"!FRef \"{other}\"\ns=\"a\"");
        // s is readonly in other, so writing it from main fails while loading.
        Assert.Throws<VarOverrideException>(() => new Script(main, new ExecParams()));
    }

    [Fact]
    public void EveryStatementSavesAndLoadsBack()
    {
        Script scr = Load("x=2\ns=\"a\"\nSleep x\nSleep 1\nOutput s+str(x)\nOutput \"c\"\nRandom r\nSusp\nOutput str(floor(r))");
        var loaded = scr.stms.ConvertAll(s =>
        {
            var ms = new MemoryStream();
            // Each statement goes through its own stream, and Save writes the kind and code bytes
            // that StmBase.Load reads first.
            s.Save(new BinaryWriter(ms));
            ms.Position = 0;
            return StmBase.Load(new BinaryReader(ms));
        });
        // The text up to the slot-type comment; the slots' types are found again by optimizing.
        Assert.Equal(scr.stms.Select(s => s.ToString().Split('/')[0]), loaded.Select(s => s.ToString().Split('/')[0]));
        // Both Sleep forms and both Output forms load as separate classes, alongside ExprStm,
        // Random and Susp.
        Assert.Equal(7, loaded.Select(s => s.GetType()).Distinct().Count());
        var outputs = new List<string>();
        scr.otp += outputs.Add;
        var ec = new ExecutingContext(scr);
        // The loaded statements' actions, run in order on a new context, must give the script's
        // outputs. Susp has no handler here, so it does nothing.
        foreach (Action<ExecutingContext> a in loaded.SelectMany(s => s.GetCalc()))
            a(ec);
        Assert.Equal(new[] { "a2", "c", "0" }, outputs);
    }
}

/*
 * Tests program start-up in three parts. First, browsing a library folder through Lib.AskUser with
 * the Console input and output redirected. Second, turning launch options into ExecParams and
 * running a script with them. Third, driving the options dialog from a timer on an STA thread.
 * Each browser test builds a fresh temporary library. The dialog test clears the shared ArgBox.All
 * list and then opens the dialog twice in one process, reaching the open form through
 * ArgBox.HelpForm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CompArgsData;
using CompArgsData_implementation______;
using MiscData;
using SAC;
using Xunit;

public class StartTests
{
    /// <summary>
    /// A library folder as Main browses it: lib/Games (a sub-library holding the script Snake) and
    /// the script lib/Demo.
    /// </summary>
    static Lib MakeLib()
    {
        // A new GUID folder per call keeps tests from seeing each other's files.
        string lib = Path.Combine(Path.GetTempPath(), "sac-" + Guid.NewGuid().ToString("N"), "lib");
        foreach (string dir in new[] { "Demo", "Games/Snake" })
        {
            Directory.CreateDirectory(Path.Combine(lib, dir));
            // Each script is a folder holding Main.sac, so creating Games/Snake also makes Games a
            // folder without its own Main.sac.
            File.WriteAllText(Path.Combine(lib, dir, "Main.sac"), "Output \"x\"");
        }
        return new Lib(lib, null);
    }

    /// <summary>
    /// Replaces the process-wide Console streams; each line of answers is read as one reply, and
    /// shown captures every prompt printed meanwhile.
    /// </summary>
    static object Ask(Lib lib, string answers, out string shown)
    {
        var output = new StringWriter();
        Console.SetIn(new StringReader(answers));
        Console.SetOut(output);
        object Result = lib.AskUser();
        shown = output.ToString();
        return Result;
    }

    [Fact]
    public void BrowserGoesIntoLibrariesAndBack()
    {
        Lib root = MakeLib();
        // Uppercase GAMES still selects Games, and Games is numbered 0 ahead of Demo although Demo
        // sorts first by name.
        var games = (Lib)Ask(root, "GAMES\n", out string shown);
        Assert.Contains("0: Games", shown);
        Assert.Contains("1: Demo", shown);
        Assert.Equal("Snake", ((ScriptFile)Ask(games, "0\n", out shown)).name);
        Assert.Contains("-1: back", shown);
        // Both "back" and -1 return the very same parent Lib object.
        Assert.Same(root, Ask(games, "back\n", out shown));
        Assert.Same(root, Ask(games, "-1\n", out shown));
        Assert.Equal("Demo", ((ScriptFile)Ask(root, "1\n", out shown)).name);
    }

    [Fact]
    public void BrowserAsksAgainAfterAWrongAnswer()
    {
        Lib root = MakeLib();
        // Replies are consumed until one is valid: 2 is past the last entry (1), -1 and "back"
        // have no meaning at the root, xyz matches nothing, and demo matches Demo regardless of
        // case.
        Assert.Equal("Demo", ((ScriptFile)Ask(root, "2\n-1\nback\nxyz\ndemo\n", out string shown)).name);
        Assert.Contains("There is no entry 2", shown);
        Assert.Contains("There is no entry -1", shown);
        Assert.Contains("\"back\" is neither", shown);
        Assert.Contains("\"xyz\" is neither", shown);
    }

    [Fact]
    public void LaunchOptionsReachTheScript()
    {
        // A quoted option parses like a bare one, and =true or =false sets a flag explicitly.
        ExecParams ep = CompArgsData.CompArgsData.ParseArgs(new[] { "\"!debug\"", "!supr=true", "!lib_m=false" });
        Assert.True(ep.debug && ep.SupprIO && !ep.lib_mode && !ep.help_conf);
        var scr = new StmParser.Script(ScriptTests.Write("x=2\nSleep 2*3\nOutput str(x*3)"), ep);
        // With !debug set, each statement is listed as it runs, with 2*3 already folded to 6,
        // before the output 6.
        Assert.Equal(new[] { "x=2", "Sleep 6 //Const", "Output str((x*3)) //x:num", "6" }, ScriptTests.Run(scr));
    }

    [Fact]
    public void LaunchOptionErrors()
    {
        Assert.Throws<UndefinedCompArgNameException>(() => CompArgsData.CompArgsData.ParseArgs(new[] { "!bogus" }));
        // Bool values must parse as booleans, so yes is rejected.
        Assert.Throws<CannotParseBoolArgException>(() => CompArgsData.CompArgsData.ParseArgs(new[] { "!debug=yes" }));
    }

    /// <summary>
    /// Opens the dialog on this thread and acts as the user once it runs; Run closes it whatever
    /// happened.
    /// </summary>
    static ExecParams Dialog(ExecParams ep, string command, List<object> seen, Action<ArgsHelpForm> act)
    {
        // A Forms timer ticks on this thread's message loop, so the action only runs once the
        // dialog's loop is running.
        var timer = new System.Windows.Forms.Timer { Interval = 300 };
        timer.Tick += (a, b) =>
        {
            // Stopping first makes the action run exactly once.
            timer.Stop();
            try
            {
                act(ArgBox.HelpForm);
            }
            catch (Exception e)
            {
                // Failures are recorded so the later equality assertion reports them, and the
                // dialog still closes.
                seen.Add(e);
            }
            // Clicking Run closes the form, which lets the constructor below return.
            ArgBox.HelpForm.RunButton.PerformClick();
        };
        timer.Start();
        return new ArgsHelpForm(ep, "f.sac", command).Parameters;
    }

    [Fact]
    public void OptionsDialogKeepsLineAndBoxesInStep()
    {
        // Resets the static box list so boxes from earlier dialogs do not linger.
        ArgBox.All = new List<Tuple<string, ArgBox>>();
        var seen = new List<object>();
        ExecParams Result = default(ExecParams), again = default(ExecParams);
        var ui = new Thread(() =>
        {
            try
            {
                Result = Dialog(new ExecParams { help_conf = true, debug = true }, "\"f.sac\" \"!conf\" \"!debug\"", seen, f =>
                {
                    seen.Add(f.ResBox.Text);
                    // Ticking a box appends the bare option to the line; the quoted !conf was
                    // already dropped.
                    ArgBox.GetBox("!lib_m").Toggle.Checked = true;
                    seen.Add(f.ResBox.Text);
                    // A partial name leaves !supr unticked; completing it ticks the box.
                    f.ResBox.Text += " !sup";
                    seen.Add(ArgBox.GetBox("!supr").Toggle.Checked);
                    f.ResBox.Text += "r";
                    seen.Add(ArgBox.GetBox("!supr").Toggle.Checked);
                    // Deleting two options at once unticks both.
                    f.ResBox.Text = "\"f.sac\" !debug";
                    seen.Add(f.ResBox.Text);
                });
                // The dialog opens again in the same process.
                again = Dialog(new ExecParams { help_conf = true, SupprIO = true }, "\"f.sac\" \"!conf\" \"!supr\"", seen, f => seen.Add(f.ResBox.Text));
            }
            catch (Exception e)
            {
                seen.Add(e);
            }
        });
        // Windows Forms needs a single-threaded apartment.
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        ui.Join();
        Assert.Equal(new object[] { "\"f.sac\" \"!debug\"", "\"f.sac\" !debug !lib_m", false, true, "\"f.sac\" !debug", "\"f.sac\" \"!supr\"" }, seen);
        Assert.True(Result.debug && !Result.lib_mode && !Result.SupprIO && !Result.help_conf);
        Assert.True(again.SupprIO && !again.debug);
    }
}

using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ScriptExecutor;
using Xunit;

/// <summary>
/// The controller joined to real controls as ScriptExecutionForm joins them, the keys read through
/// the Windows API stand-in from the HELD_KEYS file. The two tests press no key of the other's
/// combination: a pause loop never ends.
/// </summary>
public class PauseKeyTests
{
    static readonly string Keys = Path.GetTempFileName();

    static PauseKeyController Start(string script)
    {
        Environment.SetEnvironmentVariable("HELD_KEYS", Keys);
        Hold("");
        PauseKeyController c = null;
        var shown = new ManualResetEvent(false);
        var ui = new Thread(() =>
        {
            var form = new ScriptExecutionForm();
            c = new PauseKeyController { Form = form, Output = new RichTextBox(), Running = new CheckBox(), SetKey = new Button(), KeyList = new RichTextBox() };
            form.Controls.AddRange(new Control[] { c.Output, c.Running, c.SetKey, c.KeyList });
            c.Running.Click += c.RunningToggled;
            c.NGetKeyState = ScriptExecutionForm.GetKeyState;
            c.n_pause_keys = form.pause_keys;
            c.UpdateKeyList = c.RefreshKeyList;
            c.SetKey.Click += c.SetKeyClick;
            form.ScriptRunner = ScriptTests.Load(script);
            form.ScriptRunner.otp += c.AppendOutput;
            form.ScriptRunner.susp_called += c.PauseRunning;
            form.ScriptWorker = new Thread(c.ExecuteScript) { IsBackground = true };
            form.pause_thr = new Thread(c.RunPauseLoop) { IsBackground = true };
            form.Shown += (a, b) => shown.Set();
            Application.Run(form);
        }) { IsBackground = true };
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        shown.WaitOne();
        c.Form.ScriptWorker.Start();
        c.Form.pause_thr.Start();
        return c;
    }

    /// <summary>
    /// Holds keys from now on; the file is swapped in whole, so no read finds it half written.
    /// </summary>
    static void Hold(string keys)
    {
        File.WriteAllText(Keys + ".new", keys);
        File.Replace(Keys + ".new", Keys, null);
    }

    static void Press(string keys)
    {
        Hold(keys);
        Thread.Sleep(100);
        Hold("");
    }

    /// <summary>
    /// Waits up to 5 s for Running and the output to show expected, e.g. "True a".
    /// </summary>
    static void Expect(string expected, PauseKeyController c)
    {
        Func<string> state = () => (string)c.Form.Invoke(new Func<string>(() => (c.Running.Checked + " " + c.Output.Text.Replace("\n", " ")).Trim()));
        for (int i = 0; i < 50 && state() != expected; i++)
            Thread.Sleep(100);
        Assert.Equal(expected, state());
    }

    [Fact]
    public void PauseKeyResumesAndPauses()
    {
        PauseKeyController c = Start("Output \"a\"\nSleep 1000\nOutput \"b\"");
        Thread.Sleep(300);
        Expect("False", c);
        Press("192");
        Expect("True a", c);
        Press("192");
        Expect("False a", c);
        Thread.Sleep(1500);
        Expect("False a", c);
        Press("192");
        Expect("True a b", c);
        c.Form.Invoke(new Action(c.Form.Close));
    }

    [Fact]
    public void SetKeyRecordsTheNextCombination()
    {
        PauseKeyController c = Start("Output \"a\"");
        c.Form.Invoke(new Action(() => c.SetKey.PerformClick()));
        Thread.Sleep(200);
        Hold("17");
        Thread.Sleep(100);
        Hold("17 65");
        Thread.Sleep(100);
        Hold("");
        // Recording ends once all keys are up, and Set key is enabled again.
        for (int i = 0; i < 50 && !c.SetKey.Enabled; i++)
            Thread.Sleep(100);
        Assert.Equal(new byte[] { 17, 65 }, c.n_pause_keys);
        Assert.Equal("17 : ControlKey\n65 : A\n", c.KeyList.Text);
        Press("17 65");
        Expect("True a", c);
        c.Form.Invoke(new Action(c.Form.Close));
    }
}

/*
 * Defines script statements that sleep, print text or store a random number, the directives that
 * pull in more files or declare variables, and the Windows Forms logic that pauses and resumes a
 * script thread from hotkeys. Each statement can be optimized: Optimize or FinalOptimize passes
 * the optimized input to Simplify, which returns the same object, a new statement, or a Const
 * variant once the input is static. At run time GetCalc yields actions that take an
 * ExecutingContext, with input evaluation placed before the statement's own step. Save writes the
 * base data, then the byte 6 and a per-class byte, then the payload that the matching static Load
 * reads back. PauseKeyController polls the global key state on background threads and suspends or
 * resumes ScriptWorker while keeping the Running checkbox in step.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Numerics;
using PABCSystem;
using ExprParser;
using ExprParser_implementation______;
using StmParser;
using StmParser_implementation______;
using KCDData;
using ScriptExecutor;

namespace StmParser
{
  /// <summary>
  /// Sleep whose length was fixed during optimization, so no expression runs before it.
  /// </summary>
  public sealed class OperConstSleep : OperStmBase
  {
    
    public int Milliseconds;
    
    internal void Calc(ExecutingContext ec)
    {
        // Blocks the thread running the script for the whole duration.
        PABCSystem.PABCSystem.Sleep(this.Milliseconds);
    }
    
    public OperConstSleep(int l, StmBlock bl)
    {
        this.Milliseconds = l;
        this.bl = bl;
        this.scr = bl.scr;
    }
    
    public override void Save(BinaryWriter bw)
    {
        base.Save(bw);
        // The per-class byte here is 129; OperSleep writes 1, OperRandom 2, OperOutput 3 and
        // OperConstOutput 131.
        bw.Write((byte)6);
        bw.Write((byte)129);
        bw.Write(this.Milliseconds);
    }
    
    /// <summary>
    /// Reads only the Int32 payload, so the base data and both tag bytes must already be consumed;
    /// bl and scr are left unset on the result.
    /// </summary>
    public static OperStmBase Load(BinaryReader br)
    {
        OperStmBase Result;
        var b = new OperConstSleep();
        b.Milliseconds = br.ReadInt32();
        Result = b;
        return Result;
    }
    
    public override IEnumerable<Action<ExecutingContext>> GetCalc()
    {
        IEnumerable<Action<ExecutingContext>> Result;
        Result = new Action<ExecutingContext>[] { this.Calc };
        return Result;
    }
    
    public override string ToString()
    {
        string Result;
        Result = string.Format("Sleep {0} //Const", this.Milliseconds);
        return Result;
    }
    
    /// <summary>
    /// Parameterless constructor used by Load.
    /// </summary>
    protected internal OperConstSleep()
    {
    }
  }
}

namespace StmParser
{
  /// <summary>
  /// Output statement whose text was already known during optimization.
  /// </summary>
  public sealed class OperConstOutput : OperStmBase
  {
    
    public string Text;
    
    public void InitOutputDefaults()
    {
        if (String.IsNullOrEmpty(this.Text))
        {
            this.Text = "";
        }
    }
    
    internal void Calc(ExecutingContext ec)
    {
        // With no output handler registered the statement does nothing.
        OutputHandler handler = ec.scr.otp;
        if (handler != null)
        {
            handler.Invoke(this.Text);
        }
    }
    
    public OperConstOutput(string otp, StmBlock bl)
    {
        // The defaults run first, but Text is then replaced by otp as given.
        this.InitOutputDefaults();
        this.Text = otp;
        this.bl = bl;
        this.scr = bl.scr;
    }
    
    public override void Save(BinaryWriter bw)
    {
        base.Save(bw);
        bw.Write((byte)6);
        bw.Write((byte)131);
        bw.Write(this.Text);
    }
    
    /// <summary>
    /// Reads the string written by Save, whose length prefix comes from BinaryWriter.Write(string).
    /// </summary>
    public static OperStmBase Load(BinaryReader br)
    {
        OperStmBase Result;
        var b = new OperConstOutput();
        b.Text = br.ReadString();
        Result = b;
        return Result;
    }
    
    public override IEnumerable<Action<ExecutingContext>> GetCalc()
    {
        IEnumerable<Action<ExecutingContext>> Result;
        Result = new Action<ExecutingContext>[] { this.Calc };
        return Result;
    }
    
    public override string ToString()
    {
        string Result;
        Result = string.Format("Output \"{0}\" //Const", this.Text);
        return Result;
    }
    
    protected internal OperConstOutput()
    {
      InitOutputDefaults();
    }
  }
}

namespace StmParser
{
  /// <summary>
  /// Sleep whose length comes from a numeric input that may need evaluating at run time.
  /// </summary>
  public sealed class OperSleep : OperStmBase
  {
    
    public InputNValue Duration;
    
    internal void Calc(ExecutingContext ec)
    {
        // Duration.res is set by Duration's own action, which GetCalc places before this one; a
        // negative result, for example -5, throws before any sleep.
        int l = StmBase.NumToInt(null, this.Duration.res);
        if (l < 0) throw new InvalidSleepLengthException(ec.scr, l);
        PABCSystem.PABCSystem.Sleep(l);
    }
    
    public OperSleep(StmBlock bl, string[] par)
    {
        if (par.Length < 2) throw new InsufficientStmParamCount(bl.scr, 2, par);
        this.Duration = new DInputNValue(par[1]);
    }
    
    public OperSleep(InputNValue l, StmBlock bl)
    {
        this.Duration = l;
        this.bl = bl;
        this.scr = bl.scr;
    }
    
    /// <summary>
    /// A static input becomes an OperConstSleep, and a negative length is rejected here during
    /// optimization; an input object unchanged by optimization returns this; anything else gets a
    /// new OperSleep.
    /// </summary>
    public StmBase Simplify(InputNValue nl)
    {
        StmBase Result;
        if (nl is SInputNValue)
        {
            int l = StmBase.NumToInt(null, nl.res);
            if (l < 0) throw new InvalidSleepLengthException(null, l);
            Result = new OperConstSleep(l, this.bl);
        }
        
        else if (nl == this.Duration) Result = this;
        else Result = new OperSleep(nl, this.bl);
        return Result;
    }
    
    /// <summary>
    /// Optimize and FinalOptimize differ only in which optimization pass runs on Duration; both end
    /// in Simplify.
    /// </summary>
    public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
    {
        StmBase Result;
        Result = Simplify(Duration.Optimize(nvn, svn));
        return Result;
    }
    
    public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
    {
        StmBase Result;
        Result = Simplify(Duration.FinalOptimize(nvn, svn, ovn));
        return Result;
    }
    
    public override IEnumerable<OptExprWrapper> GetAllExprs()
    {
        IEnumerable<OptExprWrapper> Result;
        Result = this.Duration.GetAllExprs();
        return Result;
    }
    
    public override void Save(BinaryWriter bw)
    {
        base.Save(bw);
        bw.Write((byte)6);
        bw.Write((byte)1);
        this.Duration.Save(bw);
    }
    
    public static OperStmBase Load(BinaryReader br)
    {
        OperStmBase Result;
        var b = new OperSleep();
        b.Duration = InputNValue.Load(br);
        Result = b;
        return Result;
    }
    
    public override IEnumerable<Action<ExecutingContext>> GetCalc()
    {
        IEnumerable<Action<ExecutingContext>> Result;
        // The duration's action must come first so Calc reads a fresh res.
        Result = new Action<ExecutingContext>[] { this.Duration.GetCalc(), this.Calc };
        return Result;
    }
    
    public override string ToString()
    {
        string Result;
        var sb = new StringBuilder();
        sb.Append("Sleep ");
        sb.Append(this.Duration.ToString());
        // Appends comments on the variable types used in the duration expression.
        StmBase.AddVarTypesComments(sb, this.Duration.GetAllExprs());
        Result = sb.ToString();
        return Result;
    }
    
    protected internal OperSleep()
    {
    }
  }
}

namespace StmParser
{
  /// <summary>
  /// Stores a random number into the variable named by vname.
  /// </summary>
  public sealed class OperRandom : OperStmBase
  {
    
    public string vname;
    
    public void InitRandomDefaults()
    {
        if (String.IsNullOrEmpty(this.vname))
        {
            this.vname = "";
        }
    }
    
    internal void Calc(ExecutingContext ec)
    {
        // The value comes from PABCSystem.Random.
        ec.SetVar(this.vname, PABCSystem.PABCSystem.Random());
    }
    
    public OperRandom(StmBlock bl, string[] par)
    {
        this.InitRandomDefaults();
        if (par.Length < 2) throw new InsufficientStmParamCount(bl.scr, 2, par);
        this.vname = par[1];
    }
    
    public override void CheckSngDef()
    {
        scr.CheckCanOverride(vname, bl.fname);
    }
    
    /// <summary>
    /// Adds vname to nvn and removes it from svn and, when given, from ovn; the statement itself
    /// never changes, so this is always returned.
    /// </summary>
    public StmBase Simplify(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
    {
        StmBase Result;
        Result = this;
        nvn.Add(vname);
        svn.Remove(vname);
        if (ovn != null)
            ovn.Remove(vname);
        return Result;
    }
    
    public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
    {
        StmBase Result;
        Result = Simplify(nvn, svn, null);
        return Result;
    }
    
    public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
    {
        StmBase Result;
        Result = Simplify(nvn, svn, ovn);
        return Result;
    }
    
    /// <summary>
    /// Reports that only vname is written by this statement.
    /// </summary>
    public override bool DoesRewriteVar(string vn)
    {
        bool Result;
        Result = vname == vn;
        return Result;
    }
    
    public override void Save(BinaryWriter bw)
    {
        base.Save(bw);
        bw.Write((byte)6);
        bw.Write((byte)2);
        bw.Write(this.vname);
    }
    
    public static OperStmBase Load(BinaryReader br)
    {
        OperStmBase Result;
        var b = new OperRandom();
        b.vname = br.ReadString();
        Result = b;
        return Result;
    }
    
    public override IEnumerable<Action<ExecutingContext>> GetCalc()
    {
        IEnumerable<Action<ExecutingContext>> Result;
        Result = new Action<ExecutingContext>[] { this.Calc };
        return Result;
    }
    
    public override string ToString()
    {
        string Result;
        // Marked Const because the statement has no expression input to optimize.
        Result = string.Format("Random {0} //Const", vname);
        return Result;
    }
    
    protected internal OperRandom()
    {
      InitRandomDefaults();
    }
  }
}

namespace StmParser
{
  /// <summary>
  /// Output statement whose text comes from a string input evaluated at run time.
  /// </summary>
  public sealed class OperOutput : OperStmBase
  {
    
    public InputSValue Value;
    
    internal void Calc(ExecutingContext ec)
    {
        OutputHandler handler = ec.scr.otp;
        if (handler != null)
        {
            // Value.res is produced by Value's own action, which GetCalc runs first.
            handler.Invoke(this.Value.res);
        }
    }
    
    public OperOutput(StmBlock bl, string[] par)
    {
        if (par.Length < 2) throw new InsufficientStmParamCount(bl.scr, 2, par);
        this.Value = new DInputSValue(par[1]);
    }
    
    public OperOutput(InputSValue otp, StmBlock bl)
    {
        this.Value = otp;
        this.bl = bl;
        this.scr = bl.scr;
    }
    
    /// <summary>
    /// Same three-way choice as OperSleep.Simplify: a static input becomes OperConstOutput with its
    /// res as text, an unchanged input keeps this, otherwise a new OperOutput.
    /// </summary>
    public StmBase Simplify(InputSValue notp)
    {
        StmBase Result;
        if (notp is SInputSValue)
        {
            Result = new OperConstOutput(notp.res, this.bl);
        }
        
        else if (notp == this.Value) Result = this;
        else Result = new OperOutput(notp, this.bl);
        return Result;
    }
    
    public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
    {
        StmBase Result;
        Result = Simplify(Value.Optimize(nvn, svn));
        return Result;
    }
    
    public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
    {
        StmBase Result;
        Result = Simplify(Value.FinalOptimize(nvn, svn, ovn));
        return Result;
    }
    
    public override IEnumerable<OptExprWrapper> GetAllExprs()
    {
        IEnumerable<OptExprWrapper> Result;
        Result = this.Value.GetAllExprs();
        return Result;
    }
    
    public override void Save(BinaryWriter bw)
    {
        base.Save(bw);
        bw.Write((byte)6);
        bw.Write((byte)3);
        this.Value.Save(bw);
    }
    
    public static OperStmBase Load(BinaryReader br)
    {
        OperStmBase Result;
        var b = new OperOutput();
        b.Value = InputSValue.Load(br);
        Result = b;
        return Result;
    }
    
    public override IEnumerable<Action<ExecutingContext>> GetCalc()
    {
        IEnumerable<Action<ExecutingContext>> Result;
        // Evaluation of Value must precede Calc so handler receives the current result.
        Result = new Action<ExecutingContext>[] { this.Value.GetCalc(), this.Calc };
        return Result;
    }
    
    public override string ToString()
    {
        string Result;
        var sb = new StringBuilder();
        sb.Append("Output ");
        sb.Append(this.Value.ToString());
        StmBase.AddVarTypesComments(sb, this.Value.GetAllExprs());
        Result = sb.ToString();
        return Result;
    }
    
    protected internal OperOutput()
    {
    }
  }
}

namespace StmParser
{
  /// <summary>
  /// Directive that reads further files whose names are given as constant expressions.
  /// </summary>
  public sealed class DrctFRef : DrctStmBase
  {
    
    public static void Create(StmBlock bl, string[] par)
    {
        foreach (string s in par.Skip(1))
        {
            OptExprBase opw = OptExprWrapper.FromExpr(Expr.FromString(s), null).GetMain();
            opw = opw.Optimize();
            
            // Each argument after the directive word must optimize to a literal; for example
            // "a"+"b" would become one literal before its string is passed to ReadFile.
            if (!(opw is IOptLiteralExpr))
                throw new ConstExprExpectedException(s, opw);
            
            bl.scr.ReadFile(null, StmBase.ObjToStr(opw.GetRes()));
        }
    }
  }
}

namespace StmParser
{
  /// <summary>
  /// Directive that declares a variable's name, type and access mode.
  /// </summary>
  public sealed class DrctSngDef : DrctStmBase
  {
    
    /// <summary>
    /// The argument is split with SmartSplit at ':' and then at '=' with a limit of 2; for
    /// "X=num:const=2+3" the name is "x", the type is num and the access part is "const=2+3", which
    /// must fold to a literal stored as the value.
    /// </summary>
    public static void Create(StmBlock bl, string[] par)
    {
        if (par.Length < 2) throw new InsufficientStmParamCount(bl.scr, 2, par);
        
        var nv = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(par[1], ":", 2);
        
        var snv = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(nv[0], "=", 2);
        string name = snv[0].ToLower();
        
        bool is_num;
        if (snv[1].ToLower() == "num")
            is_num = true;
        else if (snv[1].ToLower() == "str")
            is_num = false;
        else throw new InvalidVarTypeException(null, snv[1]);
        
        object val_o = null;
        
        VarAccessT val_t;
        // Without a ':' part the access mode is none; words are compared after ToLower, so
        // "ReadOnly" also matches.
        if (nv.Length == 1)
            val_t = VarAccessT.none;
        else if (nv[1].ToLower() == "readonly")
            val_t = VarAccessT.read_only;
        else if (nv[1].ToLower().StartsWith("const"))
        {
            val_t = VarAccessT.init_only;
            
            nv = ExprParser_implementation______.ExprParser_implementation______.SmartSplit(nv[1], "=", 2);
            // A part that only starts with "const", such as "constant=1", is split again but fails
            // this exact check and throws.
            if (nv[0].ToLower() != "const")
                throw new InvalidUseOfConstDefException(null);
            
            if (nv.Length != 2)
                throw new InvalidUseOfConstDefException(null);
            
            Expr expr = Expr.FromString(nv[1]);
            
            OptExprWrapper opt_expr;
            if (is_num)
                opt_expr = OptExprWrapper.FromExpr(expr, AsNumExpr);
            else
                opt_expr = OptExprWrapper.FromExpr(expr, AsStrExpr);
            
            // Called before Optimize with empty name sets, so the expression must reduce to a
            // literal, or ConstExprExpectedException is thrown.
            bl.scr.ReplaceAllConstsFor(opt_expr);
            OptExprBase res = opt_expr.Optimize(new HashSet<string>(), new HashSet<string>()).GetMain();
            
            if (!(res is IOptLiteralExpr))
                throw new ConstExprExpectedException(nv[1], res);
            
            val_o = res.GetRes();
        }
        else throw new InvalidVarAccessTypeException(null, nv[1]);
        
        bl.scr.AddSngDef(name, is_num, val_o, val_t, bl.fname);
    }
    
    /// <summary>
    /// Passes ThrowVarDefOtherType as the callback to AsDefinitelyNumExpr; that callback throws
    /// VarDefOtherTException with no script attached.
    /// </summary>
    public static OptExprBase AsNumExpr(OptExprBase e)
    {
      OptExprBase Result;
      Result = OptExprBase.AsDefinitelyNumExpr(e, ThrowVarDefOtherType);
      return Result;
    }
    
    public static void ThrowVarDefOtherType()
    {
      throw new VarDefOtherTException(null);
    }
    
    public static OptExprBase AsStrExpr(OptExprBase e)
    {
      OptExprBase Result;
      Result = OptExprBase.AsStrExpr(e);
      return Result;
    }
  }
}

namespace StmParser_implementation______
{
  /// <summary>
  /// Holds one expression statement so IsNotExprStatement can serve as a predicate that compares by
  /// reference.
  /// </summary>
  public class ExprStmMatcher
  {
    
    public ExprStm ExprStatement;
    
    public bool IsNotExprStatement(StmBase a)
    {
        bool Result;
        Result = a != ExprStatement;
        return Result;
    }
  }
}

namespace StmParser_implementation______
{
  /// <summary>
  /// Holds one statement so RewritesVar and CreatePair can be passed as delegates that query it or
  /// pair it with expressions.
  /// </summary>
  public class StmRewriteContext
  {
    
    public StmBase Statement;
    
    public bool RewritesVar(string a)
    {
        bool Result;
        Result = Statement.DoesRewriteVar(a);
        return Result;
    }
    
    public Tuple<StmBase, OptExprWrapper> CreatePair(OptExprWrapper a)
    {
        Tuple<StmBase, OptExprWrapper> Result;
        Result = Tuple.Create<StmBase, OptExprWrapper>(Statement, a);
        return Result;
    }
  }
}

namespace ScriptExecutor
{
  /// <summary>
  /// Drives pausing and resuming of Form.ScriptWorker from a hotkey combination and keeps the
  /// Running checkbox, output box and key list in step.
  /// </summary>
  public class PauseKeyController
  {
    
    public ScriptExecutionForm Form;
    
    public RichTextBox Output;
    
    public CheckBox Running;
    
    public Button SetKey;
    
    public RichTextBox KeyList;
    
    public KeyStateReader NGetKeyState;
    
    /// <summary>
    /// Sorted key codes recorded by SetKeyClick; that method locks this list while rewriting it.
    /// </summary>
    public List<byte> n_pause_keys;
    
    public KeyListUpdateHandler UpdateKeyList;
    
    /// <summary>
    /// Endless cycle: wait for every pause key to be held, then for all to be released, then resume
    /// the script; repeat the same press-and-release to suspend it. Leaving the checkbox state as
    /// the loop condition lets a manual toggle cut a wait short.
    /// </summary>
    public void RunPauseLoop()
    {
        while (true)
        {
          try {
          
          var watcher = new PauseKeyWatcher();
          watcher.Owner = this;
          watcher.HeldKeys = new List<byte>();
          
          // Lazy query, so every ToList polls all 256 key codes again and keeps those whose state
          // has bit 128 set.
          IEnumerable<byte> held_keys = Enumerable.Range(0, 256)
            .Select(i => (byte)i)
            .Where(key => (NGetKeyState.Invoke(key) & 128) == 128);
          
          // Spins while some pause key is not yet held; with an empty pause_keys every Any is
          // false and the waits end at once.
          while (Form.pause_keys.Any(watcher.IsKeyNotInHeldList) && !Running.Checked)
          {
            PABCSystem.PABCSystem.Sleep(1);
            watcher.HeldKeys = held_keys.ToList();
          }
          
          // Waits for release so one press toggles only once instead of repeatedly while the keys
          // stay down.
          while (Form.pause_keys.Any(watcher.IsKeyInHeldList) && !Running.Checked)
          {
            PABCSystem.PABCSystem.Sleep(1);
            watcher.HeldKeys = held_keys.ToList();
          }
          
          // Checked is set through Invoke so the change happens on the control's UI thread.
          if (!Running.Checked)
          {
            Form.ScriptWorker.Resume();
            
            Running.Invoke(new SetCheckedHandler(() => {
              Running.Checked = true;
            }));
          }
          
          // Second half of the cycle, the same press-then-release wait but while running.
          while (Form.pause_keys.Any(watcher.IsKeyNotInHeldList) && Running.Checked)
          {
            PABCSystem.PABCSystem.Sleep(1);
            watcher.HeldKeys = held_keys.ToList();
          }
          
          while (Form.pause_keys.Any(watcher.IsKeyInHeldList) && Running.Checked)
          {
            PABCSystem.PABCSystem.Sleep(1);
            watcher.HeldKeys = held_keys.ToList();
          }
          
          if (Running.Checked)
          {
            Form.ScriptWorker.Suspend();
            
            Running.Invoke(new ClearCheckedHandler(() => {
              Running.Checked = false;
            }));
          }
          } catch (Exception e) {
            // Any failure is printed, then the program waits for an input line and halts.
            PABCSystem.PABCSystem.Writeln(e);
            PABCSystem.PABCSystem.Readln();
            PABCSystem.PABCSystem.Halt();
          }
        }
    }
    
    /// <summary>
    /// Records a new pause-key combination on a fresh thread so the UI thread stays free; the
    /// SetKey.Enabled check and the lock keep a second click from recording at the same time.
    /// </summary>
    public void SetKeyClick(object a, EventArgs b)
    {
        Thread thr = new Thread(() => {
        if (SetKey.Enabled) {
        lock (n_pause_keys) {
        SetKey.Enabled = false;
        Running.Enabled = false;
        Running.AutoCheck = false;
        KeyList.Focus();
        // The pause loop is suspended so the keys being recorded do not also toggle the script.
        Form.pause_thr.Suspend();
        
        IEnumerable<byte> held_keys = Enumerable.Range(0, 256)
          .Select(i => (byte)i)
          .Where(key => (NGetKeyState.Invoke(key) & 128) == 128);
        
        // First waits until no key is held, then until some key is pressed, so the click itself is
        // not counted.
        while (held_keys.Any())
        {
          PABCSystem.PABCSystem.Sleep(1);
        }
        
        while (!held_keys.Any())
        {
          PABCSystem.PABCSystem.Sleep(1);
        }
        
        var held = held_keys.ToList();
        
        var recorded = new HashSet<byte>();
        // Every key seen held at any sample is kept until all are released; holding 17, then
        // adding 65, then releasing both records [17, 65].
        while (held.Any())
        {
          recorded.UnionWith(held);
          
          n_pause_keys.Clear();
          // Rewritten in ascending order on each 10 ms sample so the key list shows progress live.
          n_pause_keys.AddRange(recorded.OrderBy(key => key));
          
          KeyList.Invoke(UpdateKeyList);
          
          PABCSystem.PABCSystem.Sleep(10);
          
          held = held_keys.ToList();
        }
        
        Form.pause_thr.Resume();
        Running.AutoCheck = true;
        SetKey.Enabled = true;
        Running.Enabled = true;
        }
        }
        });
        thr.Start();
    }
    
    /// <summary>
    /// Ignored while Running is disabled, as during key recording, so only user toggles suspend or
    /// resume the worker.
    /// </summary>
    public void RunningToggled(object a, EventArgs b)
    {
        if (Running.Enabled)
        {
          if (Running.Checked)
          {
            Form.ScriptWorker.Resume();
          }
          else
          {
            Form.ScriptWorker.Suspend();
          }
        }
    }
    
    /// <summary>
    /// Exceptions from suspending the worker or from Execute are printed, then the program waits
    /// for a line and halts.
    /// </summary>
    public void ExecuteScript()
    {
        try {
          Form.ScriptWorker.Suspend();
          
          Form.ScriptRunner.Execute();
        } catch (Exception e) {
          PABCSystem.PABCSystem.Writeln(e);
          PABCSystem.PABCSystem.Readln();
          PABCSystem.PABCSystem.Halt();
        }
    }
    
    /// <summary>
    /// Wraps the line in an OutputLineWriter so its AppendLine can be marshalled to the output
    /// box's thread with Invoke.
    /// </summary>
    public void AppendOutput(string a)
    {
        var writer = new OutputLineWriter();
        writer.Owner = this;
        writer.Line = a;
        Output.Invoke(new AppendLineHandler(writer.AppendLine));
    }
    
    /// <summary>
    /// Rebuilds the key list text as "code : name" lines and resizes the box to fit them.
    /// </summary>
    public void RefreshKeyList()
    {
        var sb = new StringBuilder();
        var y = 1;
        foreach (byte key in n_pause_keys)
        {
          sb.AppendLine($"{key} : {KCDData.KCDData.GetKeyName(key)}");
          y += 1;
        }
        // y ends as key count plus one, so 2 keys give 3 * 13 + 5 = 44; the height is capped so
        // the list's bottom never passes the bottom of Output.
        KeyList.Height = Math.Min(y * 13 + 5, Output.Height - KeyList.Top + Output.Top);
        
        KeyList.Text = sb.ToString();
    }
    
    /// <summary>
    /// Unchecks Running on the UI thread, then suspends the calling thread until something resumes
    /// it.
    /// </summary>
    public void PauseRunning()
    {
        Running.Invoke(new UncheckHandler(() => {
          Running.Checked = false;
        }));
        Thread.CurrentThread.Suspend();
    }
  }
}

namespace ScriptExecutor
{
  /// <summary>
  /// Snapshot of held keys whose two methods serve as Any predicates over the pause keys in
  /// RunPauseLoop.
  /// </summary>
  public class PauseKeyWatcher
  {
    
    public List<byte> HeldKeys;

    public PauseKeyController Owner;
    
    public bool IsKeyInHeldList(byte a)
    {
        bool Result;
        Result = HeldKeys.Contains(a);
        return Result;
    }
    
    public bool IsKeyNotInHeldList(byte a)
    {
        bool Result;
        Result = !HeldKeys.Contains(a);
        return Result;
    }
  }
}

namespace ScriptExecutor
{
  /// <summary>
  /// Carries one line for AppendLine; the constructor turns a null Line into an empty string.
  /// </summary>
  public class OutputLineWriter
  {
    
    public string Line;

    public PauseKeyController Owner;
    
    public void InitLineDefaults()
    {
        if (String.IsNullOrEmpty(this.Line))
        {
            this.Line = "";
        }
    }
    
    public void AppendLine()
    {
        // Each call adds the line and a newline at the end of the output box's existing text.
        Owner.Output.Text = Owner.Output.Text + (this.Line + "\n");
    }
    
    public OutputLineWriter()
    {
      InitLineDefaults();
    }
  }
}

/*
 * Holds the per-option tick boxes of the arguments dialog and the event handlers that keep the
 * ticks, Parameters and the command text in step. Each ArgBox adds a check box and a read-only
 * text box with a tooltip to the form stored in the static HelpForm. It then registers itself in
 * the static All list, where GetBox finds it by exact name through NameMatcher. Tick changes flow
 * to ArgsHelpForm.ResetRes. Text edits flow through OnResBoxTextChanged, which parses the line,
 * sets the ticks and lays out every box again. The static state must be set before any box is
 * built, and it is cleared when Run is clicked.
 */
using PABCSystem;
using CompArgsData;
using ExprParser;
using LocaleData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace CompArgsData_implementation______
{
  	public class NameMatcher
	{
        public string name;

        public void EnsureName()
        {
            if (name == null || name == "")
            {
                name = "";
            }
          	return;
        }

        /// <summary>
        /// EnsureName runs before the assignment, so a null argument stays null.
        /// </summary>
        public NameMatcher(string _name)
        {
            EnsureName();
            name = _name;
        }

        public bool MatchesName(Tuple<string, ArgBox> a)
        {
            bool Result;
            Result = a.Item1 == name;
            return Result;
        }

        protected internal NameMatcher()
        {
            EnsureName();
          	return;
        }

        static NameMatcher()
        {
        }

	}

	public abstract class ArgBox
	{
        internal System.Windows.Forms.CheckBox Toggle;
        internal System.Windows.Forms.TextBox ValueBox;
        internal static CompArgsData.ArgsHelpForm HelpForm;
        internal static List<Tuple<string,ArgBox>> All =
            new List<Tuple<string,ArgBox>>();

        /// <summary>
        /// Returns the box of the first entry whose name equals name exactly. If none matches, Find
        /// yields null and reading Item2 throws NullReferenceException.
        /// </summary>
        internal static ArgBox GetBox(string name)
        {
            ArgBox Result;
            var matcher = new NameMatcher(name);
            Result = All.Find(matcher.MatchesName).Item2;
            return Result;
        }

        /// <summary>
        /// Puts the check box at y and the value box just right of it. It then moves y down by the
        /// check box height and raises max_x to the value box's right edge.
        /// </summary>
        internal virtual void UpdatePos(ref int y,ref int max_x)
        {
            Toggle.Left = 10;
            Toggle.Top = y;
            ValueBox.Left = Toggle.Right + 5;
            ValueBox.Top = Toggle.Top + 3;
            y += Toggle.Height;
            max_x = PABCSystem.PABCSystem.Max(max_x,ValueBox.Right);
          	return;
        }

        /// <summary>
        /// Stacks the boxes in registration order from y = 10 with a 10-pixel gap. max_x starts at
        /// 300, so the form is at least 310 plus its border wide. Example: four boxes 24 pixels
        /// high end at y = 146, which becomes the top of ResBox.
        /// </summary>
        internal static void UpdatePosAll()
        {
            var y = 10;
            var max_x = 300;
            foreach (var item in All)
            {
                item.Item2.UpdatePos(ref y,ref max_x);
                y += 10;
            }
            HelpForm.ResetPos(max_x + 10 + (HelpForm.Width - HelpForm.ClientSize.Width),y);
          	return;
        }

        internal virtual void UpdateValue()
        {
            HelpForm.ResetRes();
          	return;
        }

        /// <summary>
        /// HelpForm must already be set. The CheckedChanged handler is attached after the initial
        /// Checked value, so building a box does not reach ResetRes. The value box always shows ?,
        /// and the description is its tooltip, which appears at once.
        /// </summary>
        internal ArgBox(string name, string descr, bool active)
        {
            Toggle = new System.Windows.Forms.CheckBox();
            Toggle.Text = name;
            Toggle.AutoSize = true;
            Toggle.Checked = active;
            Toggle.CheckedChanged += ((a, b) =>
            {
                UpdateValue();
            }
            );
            HelpForm.Controls.Add(Toggle);
            ValueBox = new System.Windows.Forms.TextBox();
            ValueBox.Text = "?";
            ValueBox.Cursor = HelpForm.Cursor;
            ValueBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            ValueBox.ReadOnly = true;
            ValueBox.AutoSize = true;
            HelpForm.Controls.Add(ValueBox);
            System.Windows.Forms.ToolTip tip = new System.Windows.Forms.ToolTip();
            tip.AutomaticDelay = 0;
            tip.AutoPopDelay = short.MaxValue;
            tip.SetToolTip(ValueBox,descr);
            PABCSystem_implementation______.PABCSystem_implementation______.apr(All,Tuple.Create(name,this));
          	return;
        }

        protected internal ArgBox()
        {
          	return;
        }

        static ArgBox()
        {
        }

	}

	public class SimpleArgBox
        :
        ArgBox
	{
        internal SimpleArgBox(string name, string descr, bool active)
            :
            base(name, descr, active)
        {
        }

        protected internal SimpleArgBox()
        {
          	return;
        }

        static SimpleArgBox()
        {
        }

	}

	public class CommandState
	{
        public CompArgsData.ArgsHelpForm HelpForm;
        public string curr_command;

        public void EnsureCommand()
        {
            if (curr_command == null || curr_command == "")
            {
                curr_command = "";
            }
          	return;
        }

        public CommandState(string _curr_command)
        {
            EnsureCommand();
            curr_command = _curr_command;
        }

        protected internal CommandState()
        {
            EnsureCommand();
          	return;
        }

        static CommandState()
        {
        }

	}

	public class HelpFormHandlers
	{
        public CommandState State;
        public bool ResBoxChanging;

        /// <summary>
        /// Clears the static registry and form reference so a later dialog starts empty. done is
        /// set before Close so the closing handler does not call Halt.
        /// </summary>
        public void OnRunClicked(object a, EventArgs b)
        {
            ArgBox.HelpForm = null;
            ArgBox.All = new List<Tuple<string,ArgBox>>();
            State.HelpForm.done = true;
            State.HelpForm.Close();
        }

        /// <summary>
        /// ResBoxChanging blocks reentry. Resizing ResBox and setting ticks through ResetRes both
        /// rewrite the text and raise this event again, and those nested calls leave at once. The
        /// body itself runs up to twice.
        /// </summary>
        public void OnResBoxTextChanged(object a, EventArgs b)
        {
            for (var i = 1; i <= 2; i++)
            {
                if (ResBoxChanging)
                {
                    break;
                }
                ResBoxChanging = true;
                // The box is sized by measuring the apn result for the text length plus one in the
                // box font, then widened by a thirtieth; for example, 300 becomes 310.
                using (var g = State.HelpForm.ResBox.CreateGraphics())
                    State.HelpForm.ResBox.Size = g.MeasureString(PABCSystem.PABCSystem.apn('W',State.HelpForm.ResBox.Text.Length + 1),State.HelpForm.ResBox.Font).ToSize();
                State.HelpForm.ResBox.Width = State.HelpForm.ResBox.Width + State.HelpForm.ResBox.Width / 30;
                try
                {
                    // cname collects the characters from the caret back to and including the
                    // nearest !. For "a.pas" !deb with the caret at the end, it becomes !deb. With
                    // no ! before the caret, it is the whole prefix.
                    StringBuilder cname = new StringBuilder();
                    var j = State.HelpForm.ResBox.SelectionStart + 1;
                    while (j > 1)
                    {
                        j--;
                        cname.Insert(0,State.HelpForm.ResBox.Text[j - 1]);
                        if (cname[0] == '!')
                        {
                            break;
                        }
                    }
                    // The first space-separated token, the quoted file name, is skipped. A parse
                    // error throws _CompArgException, which is caught below. Parameters and the
                    // ticks then keep their values, while layout still updates.
                    State.HelpForm.Parameters = CompArgsData.CompArgsData.ParseArgs(ExprParser_implementation______.ExprParser_implementation______.SmartSplit(State.HelpForm.ResBox.Text," ",-1).Skip(1));
                    // A tick change rereads all boxes into Parameters, so ticks are set from a copy.
                    var parsed = State.HelpForm.Parameters;
                    ArgBox.GetBox("!conf").Toggle.Checked = parsed.help_conf;
                    ArgBox.GetBox("!debug").Toggle.Checked = parsed.debug;
                    ArgBox.GetBox("!lib_m").Toggle.Checked = parsed.lib_mode;
                    ArgBox.GetBox("!supr").Toggle.Checked = parsed.SupprIO;
                    // Rewriting the text moves the caret to 0. It is put back after the last
                    // occurrence of cname, or at the end if cname is gone.
                    if (State.HelpForm.ResBox.SelectionStart == 0)
                    {
                        var last_pos = State.HelpForm.ResBox.Text.LastIndexOf(cname.ToString());
                        if (last_pos == -1)
                        {
                            State.HelpForm.ResBox.SelectionStart = State.HelpForm.ResBox.Text.Length;
                        }
                        else
                            {
                                State.HelpForm.ResBox.SelectionStart = last_pos + cname.Length;
                            }
                    }
                }
                catch (_CompArgException)
                {
                }
                ArgBox.UpdatePosAll();
                ResBoxChanging = false;
            }
          	return;
        }

        /// <summary>
        /// Closing while done is still false, for example with the window's close button, ends the
        /// program through Halt.
        /// </summary>
        public void OnFormClosing(object a, System.ComponentModel.CancelEventArgs b)
        {
            if (!State.HelpForm.done)
            {
                PABCSystem.PABCSystem.Halt();
            }
          	return;
        }

        /// <summary>
        /// Setting the text raises TextChanged, so the starting command is parsed into the ticks
        /// before the caret moves to the end.
        /// </summary>
        public void OnFormLoad(object a, EventArgs b)
        {
            var pars = new string[] { " \"!conf\"" };
            State.HelpForm.ResBox.Text = PABCSystem_implementation______.PABCSystem_implementation______.Remove(State.curr_command,pars);
            State.HelpForm.ResBox.SelectionStart = State.HelpForm.ResBox.Text.Length;
          	return;
        }

        static HelpFormHandlers()
        {
        }

	}

}

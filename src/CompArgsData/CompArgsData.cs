/*
 * Provides the error types raised while parsing run arguments, and a Windows Forms dialog where
 * the user ticks run options and sees the resulting command line. The ArgsHelpForm constructor
 * builds the form and stores it in the static ArgBox.HelpForm. It then creates one tick box per
 * option and blocks in Application.Run until the form closes. Ticking a box calls ResetRes, which
 * copies the ticks into Parameters and rebuilds the text in ResBox. Editing that text goes the
 * other way through the handlers, which parse it back into Parameters and the ticks.
 */
using PABCSystem;
using MiscData;
using ExprParser;
using CompArgsData_implementation______;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace CompArgsData
{
  	/// <summary>
  	/// Every argument-parsing exception derives from this. The message is the given text after a
  	/// fixed prefix, and either constructor leaves ExtraInfo as an empty dictionary.
  	/// </summary>
  	public abstract class _CompArgException
        :
        Exception
	{
        public Dictionary<string,object> ExtraInfo;

        public void InitExtraInfo()
        {
            ExtraInfo = new Dictionary<string, object>();
          	return;
        }

        public _CompArgException(string text, params KeyValuePair<string,object>[] d)
            :
            base("Error parsing compiller arg: " + text)
        {
            InitExtraInfo();
        }

        protected internal _CompArgException()
        {
            InitExtraInfo();
          	return;
        }

	}

	public class UndefinedCompArgNameException
        :
        _CompArgException
	{
        protected internal UndefinedCompArgNameException()
        {
          	return;
        }

	}

	public class CannotParseBoolArgException
        :
        _CompArgException
	{
        protected internal CannotParseBoolArgException()
        {
          	return;
        }

	}

	public class ArgsHelpForm
        :
        System.Windows.Forms.Form
	{
        public ExecParams Parameters;
        internal string fname;
        /// <summary>
        /// Only the Run handler sets done, just before closing. Closing the form any other way
        /// leaves it false, and the closing handler then calls Halt.
        /// </summary>
        internal bool done;
        internal System.Windows.Forms.RichTextBox ResBox;
        internal System.Windows.Forms.Button ResetResButton;
        internal System.Windows.Forms.Button RunButton;
        protected internal static string[] ExtraArgs;

        /// <summary>
        /// Turns a null fname into the empty string, clears done and calls ip on Parameters.
        /// </summary>
        public void InitState()
        {
            Parameters.ip();
            if (fname == null || fname == "")
            {
                fname = "";
            }
            done = false;
          	return;
        }

        /// <summary>
        /// Order matters here. ArgBox.HelpForm must point to this form before any SimpleArgBox is
        /// built, because each box adds its controls to that form. ResBox and RunButton must exist
        /// before a tick change can reach ResetRes. The constructor returns only after the form
        /// closes, since Application.Run blocks.
        /// </summary>
        public ArgsHelpForm(ExecParams ep, string fname, string curr_command)
        {
            CompArgsData_implementation______.CommandState state = new CompArgsData_implementation______.CommandState(curr_command);
            state.HelpForm = this;
            CompArgsData_implementation______.HelpFormHandlers handlers = new CompArgsData_implementation______.HelpFormHandlers();
            handlers.State = state;
            InitState();
            // Cleared before the !conf box is built, so that box always starts unticked.
            ep.help_conf = false;
            handlers.State.HelpForm.Parameters = ep;
            handlers.State.HelpForm.fname = fname;
            CompArgsData_implementation______.ArgBox.HelpForm = handlers.State.HelpForm;
            handlers.State.HelpForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            handlers.State.HelpForm.Text = LocaleData.LocaleData.Translate("ArgsHelpFormTitle");
            handlers.State.HelpForm.Load += new System.EventHandler(handlers.OnFormLoad);
            handlers.State.HelpForm.Closing += new System.ComponentModel.CancelEventHandler(handlers.OnFormClosing);
            ResBox = new System.Windows.Forms.RichTextBox();
            handlers.State.HelpForm.Controls.Add(ResBox);
            ResBox.AutoSize = true;
            ResBox.Multiline = false;
            ResBox.Font = new System.Drawing.Font("Courier New",ResBox.Font.Size);
            handlers.ResBoxChanging = false;
            ResBox.TextChanged += new System.EventHandler(handlers.OnResBoxTextChanged);
            RunButton = new System.Windows.Forms.Button();
            handlers.State.HelpForm.Controls.Add(RunButton);
            RunButton.Text = LocaleData.LocaleData.Translate("RunWithNewArgs");
            RunButton.AutoSize = true;
            RunButton.Click += new System.EventHandler(handlers.OnRunClicked);
            // The new boxes are not kept here. Each one registers itself in ArgBox.All under its
            // name, and ResetRes and the text handler look it up there.
            new CompArgsData_implementation______.SimpleArgBox("!conf",LocaleData.LocaleData.Translate("!conf descr"),ep.help_conf);
            new CompArgsData_implementation______.SimpleArgBox("!debug",LocaleData.LocaleData.Translate("!debug descr"),ep.debug);
            new CompArgsData_implementation______.SimpleArgBox("!lib_m",LocaleData.LocaleData.Translate("!lib_m descr"),ep.lib_mode);
            new CompArgsData_implementation______.SimpleArgBox("!supr",LocaleData.LocaleData.Translate("!supr descr"),ep.SupprIO);
            System.Windows.Forms.Application.Run(handlers.State.HelpForm);
          	return;
        }

        /// <summary>
        /// w is the wanted outer width and h is the top of the text box. The form takes the larger
        /// of w and the width the Run button needs. Both sizes add the border, outer size minus
        /// client size, so the client area fits.
        /// </summary>
        internal void ResetPos(int w,int h)
        {
            ResBox.Left = 10;
            ResBox.Top = h;
            RunButton.Left = ResBox.Right + 10;
            RunButton.Top = ResBox.Top;
            this.Width = PABCSystem.PABCSystem.Max(w,RunButton.Right + 10 + (Width - ClientSize.Width));
            this.Height = h + ResBox.Height + 10 + (Height - ClientSize.Height);
          	return;
        }

        /// <summary>
        /// Reads the four ticks by name into Parameters and disables Run while !conf is ticked. It
        /// then rebuilds the line as the quoted fname followed by the ticked options in a fixed
        /// order. Example: fname a.pas with debug and supr ticked gives "a.pas" !debug !supr.
        /// </summary>
        internal void ResetRes()
        {
            Parameters.help_conf = CompArgsData_implementation______.ArgBox.GetBox("!conf").Toggle.Checked;
            Parameters.debug = CompArgsData_implementation______.ArgBox.GetBox("!debug").Toggle.Checked;
            Parameters.lib_mode = CompArgsData_implementation______.ArgBox.GetBox("!lib_m").Toggle.Checked;
            Parameters.SupprIO = CompArgsData_implementation______.ArgBox.GetBox("!supr").Toggle.Checked;
            RunButton.Enabled = !Parameters.help_conf;
            StringBuilder sb = new StringBuilder();
            PABCSystem_implementation______.PABCSystem_implementation______.apr(ref sb,"\"");
            PABCSystem_implementation______.PABCSystem_implementation______.apr(ref sb,fname);
            PABCSystem_implementation______.PABCSystem_implementation______.apr(ref sb,"\"");
            if (Parameters.help_conf)
            {
                PABCSystem_implementation______.PABCSystem_implementation______.apr(ref sb," !conf");
            }
            if (Parameters.debug)
            {
                PABCSystem_implementation______.PABCSystem_implementation______.apr(ref sb," !debug");
            }
            if (Parameters.lib_mode)
            {
                PABCSystem_implementation______.PABCSystem_implementation______.apr(ref sb," !lib_m");
            }
            if (Parameters.SupprIO)
            {
                PABCSystem_implementation______.PABCSystem_implementation______.apr(ref sb," !supr");
            }
            // Setting Text raises TextChanged, so the text handler reparses this line unless it is
            // already running.
            ResBox.Text = sb.ToString();
          	return;
        }

        protected internal ArgsHelpForm()
        {
            InitState();
          	return;
        }

        static ArgsHelpForm()
        {
        }

	}

}

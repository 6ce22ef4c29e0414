/*
 * Shows a Windows Forms window that runs a script on a worker thread and displays its output next
 * to a running checkbox, a set-key button and a list of pause keys. The constructor builds and
 * lays out the controls, gives them to a PauseKeyController along with the shared pause-key list
 * and the GetKeyState import, and connects the script's output, suspend and stop events. It then
 * starts the script thread and the pause-polling thread and blocks in Application.Run. Closing the
 * window or stopping the script halts the process.
 */
using System;
using System.Windows.Forms;
using StmParser;
using System.Drawing;
using PABCSystem;
using System.ComponentModel;
using System.Threading;
using MiscData;
using LocaleData;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ScriptExecutor
{
    public class ScriptExecutionForm : Form
    {
        internal Script ScriptRunner;
        internal Thread ScriptWorker;
        internal Thread pause_thr;
        /// <summary>
        /// This array is static and shared by all instances; each instance resets slot 0 to the
        /// tilde key and copies it into its own pause_keys list.
        /// </summary>
        internal static byte[] PauseKeyBytes;
        internal List<byte> pause_keys;
        internal Thread form_thr;

        [DllImport("User32.dll")]
        public static extern byte GetKeyState(byte nVirtKey);

        public void InitializePauseKeys()
        {
            Array.Resize(ref PauseKeyBytes, 1);
            PauseKeyBytes[0] = (byte)Keys.Oemtilde;
            pause_keys = new List<byte>(PauseKeyBytes);
        }

        /// <summary>
        /// entry_point may carry a '#' suffix, and only the part before the first '#' is used for
        /// the title.
        /// </summary>
        internal ScriptExecutionForm(string entry_point, ExecParams ep = default(ExecParams))
        {
            InitializePauseKeys();
            try
            {
                PauseKeyController controller = new PauseKeyController();
                controller.Form = this;
                // The worker thread is created here but started only after the event handlers are
                // attached further down, so no output event is missed.
                ScriptRunner = new Script(entry_point, ep);
                ScriptWorker = new Thread(controller.ExecuteScript);
                // Records the thread that goes on to run the message loop.
                form_thr = Thread.CurrentThread;
                controller.Output = new RichTextBox()
                {
                    ReadOnly = true,
                    WordWrap = false,
                    Font = new Font("Courier New", 8),
                    Multiline = true
                };
                Controls.Add(controller.Output);
                // Measures one space in the monospace font to size the output box at 80 columns by
                // 30 rows; a 6.6 by 12.4 px space gives a 528 by 372 box.
                Graphics g = CreateGraphics();
                controller.Output.Bounds = new Rectangle(
                    10, 10,
                    PABCSystem.PABCSystem.Ceil(g.MeasureString(" ", controller.Output.Font).Width * 80),
                    PABCSystem.PABCSystem.Ceil(g.MeasureString(" ", controller.Output.Font).Height * 30)
                );
                g.Dispose();

                controller.Running = new CheckBox()
                {
                    AutoSize = true,
                    Text = LocaleData.LocaleData.Translate("Running"),
                    Checked = false,
                    Top = 10,
                    Left = controller.Output.Right + 10
                };
                Controls.Add(controller.Running);

                controller.SetKey = new Button()
                {
                    AutoSize = true,
                    Text = LocaleData.LocaleData.Translate("SetKey"),
                    Top = 10,
                    Left = controller.Running.Right + 10
                };
                Controls.Add(controller.SetKey);
                // Centres the checkbox vertically against the button.
                controller.Running.Top += (controller.SetKey.Height - controller.Running.Height) / 2;

                controller.KeyList = new RichTextBox()
                {
                    Top = controller.SetKey.Bottom + 10,
                    Left = controller.Running.Left,
                    ReadOnly = true,
                    WordWrap = false,
                    Multiline = true
                };
                Controls.Add(controller.KeyList);
                controller.KeyList.Width = controller.SetKey.Right - controller.KeyList.Left;

                controller.Running.Click += controller.RunningToggled;

                controller.NGetKeyState = GetKeyState;
                // The controller receives this same list instance, not a copy.
                controller.n_pause_keys = pause_keys;

                controller.UpdateKeyList = controller.RefreshKeyList;
                controller.UpdateKeyList();
                controller.SetKey.Click += controller.SetKeyClick;

                Icon = new Icon(PABCSystem.PABCSystem.GetResourceStream("Icon.ico"));

                FormBorderStyle = FormBorderStyle.Fixed3D;
                Closing += delegate { PABCSystem.PABCSystem.Halt(); };
                Width = controller.SetKey.Right + 25;
                Height = controller.Output.Bottom + 48;

                Text = Path.GetFullPath(entry_point.Split('#')[0]);
                // "C:\x\Lib\games\snake\main.sac" becomes "SAC: Lib\games\snake\main.sac",
                // starting from the first segment equal to lib in any case; otherwise only the
                // last segment is kept.
                if (Text.ToLower().Contains("\\lib\\"))
                {
                    Text = "SAC: " + String.Join("\\", 
                        Text.Split(new char[] { '\\' }).SkipWhile(a => a.ToLower() != "lib"));
                }
                else
                {
                    Text = "SAC: " + Text.Split(new char[] { '\\' }).Last();
                }

                pause_thr = new Thread(controller.RunPauseLoop);

                ScriptRunner.otp += controller.AppendOutput;

                ScriptRunner.susp_called += controller.PauseRunning;

                ScriptRunner.stoped += PABCSystem.PABCSystem.Halt;
                ScriptWorker.Start();
                pause_thr.Start();
                // Blocks until the form closes, so the constructor does not return before then.
                Application.Run(this);
            }
            catch (Exception e)
            {
                // A setup failure is printed to the console, waits for Enter and then halts.
                PABCSystem.PABCSystem.Writeln(e);
                PABCSystem.PABCSystem.Readln();
                PABCSystem.PABCSystem.Halt();
            }
        }

        /// <summary>
        /// Sets up only the pause keys, with no controls or threads.
        /// </summary>
        protected internal ScriptExecutionForm()
        {
            InitializePauseKeys();
        }
    }
}

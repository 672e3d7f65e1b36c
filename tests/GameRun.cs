/*
 * Drives the whole game from tests. The constructor resets static state, copies the game folder
 * into a fresh temporary directory, applies setting overrides, and makes that directory current. A
 * 30 ms WinForms timer hands open windows, newest first, to the head of a queue of answers. Play
 * starts a new MainProcess and More continues its frame loop. Both feed key lines through
 * Console.In and collect Console.Out lines into Lines. Parallel test runs are switched off because
 * this static state and the console redirection are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zensalix.Tests
{
    /// <summary>
    /// Runs the program as a player does: a fresh copy of game/ as the run folder, key lines as
    /// standard input, the stand-in's frame lines from standard output. Dialogs are answered in
    /// turn from a queue, as a player clicks them.
    /// </summary>
    public class GameRun : IDisposable
    {
        public readonly string Dir;
        public MainProcess Main;
        public List<string> Lines = new List<string>();
        private readonly Queue<Func<Form, bool>> answers = new Queue<Func<Form, bool>>();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 30 };
        public List<string> Asked = new List<string>();

        public GameRun(params string[] system)
        {
            // Re-running each type initializer resets static fields, so a previous run's state
            // does not carry into this one.
            foreach (Type t in new[] { typeof(Config), typeof(DataSet), typeof(Select), typeof(Help), typeof(Message), typeof(End), typeof(Ending), typeof(Common) })
            {
                t.TypeInitializer.Invoke(null, null);
            }
            string src = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until it finds a parent that holds game/db.
            while (!Directory.Exists(Path.Combine(src, "game", "db"))) { src = Path.GetDirectoryName(src); }
            Dir = Path.Combine(Path.GetTempPath(), "zensalix-" + Guid.NewGuid().ToString("N"));
            foreach (string f in Directory.GetFiles(Path.Combine(src, "game"), "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to game/, so the copied tree has the same
                // layout.
                string to = Dir + f.Substring(Path.Combine(src, "game").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            foreach (string kv in system)
            {
                // システム設定の上書き(key=value)
                string key = kv.Split('=')[0];
                string path = Path.Combine(Dir, "db", "_systemdb.txt");
                // Drops any line that starts with the same key and appends the override, so the
                // key appears once. For example, "X=1" replaces "X=0".
                File.WriteAllLines(path, File.ReadAllLines(path).Where(l => !l.StartsWith(key + "=")).Concat(new[] { kv }));
            }
            Environment.CurrentDirectory = Dir;
            Config.DIRCURRENT = Dir + "/";
            timer.Tick += (s, e) =>
            {
                // Reversed so that the most recently opened window, such as a dialog over the main
                // form, is tried first.
                foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                {
                    // At most one answer is used per tick. An answer that declines leaves the
                    // queue unchanged, so answers are applied strictly in the order they were
                    // queued.
                    if (answers.Count > 0 && f.Visible && answers.Peek()(f)) { answers.Dequeue(); return; }
                }
            };
            timer.Start();
        }

        /// <summary>Answers the next message box with the given button.</summary>
        public GameRun Answer(DialogResult result)
        {
            answers.Enqueue(f =>
            {
                // Skips modeless windows, so only boxes shown with ShowDialog are answered.
                if (!f.Modal) return false;
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                // Records the box text from its private field, when the form has one, together
                // with every control's text, so tests can check what was asked.
                Asked.Add((text == null ? "" : text.GetValue(f) + " ") + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                // Setting DialogResult closes the modal form, and ShowDialog returns this value to
                // the game.
                f.DialogResult = result;
                return true;
            });
            return this;
        }

        /// <summary>Does something with the next open window of type T.</summary>
        public GameRun With<T>(Action<T> act) where T : Form
        {
            answers.Enqueue(f => { if (!(f is T)) return false; act((T)f); return true; });
            return this;
        }

        /// <summary>Starts the program with these key lines and runs it until they end.</summary>
        public List<string> Play(params string[] keys)
        {
            // A new MainProcess is kept in Main so that More and Get can reach its current action
            // later.
            Main = new MainProcess();
            Run(() => Main.Run(), keys);
            return Lines;
        }

        /// <summary>Goes on with the running game for more key lines, frame by frame as MainProcess does.</summary>
        public List<string> More(params string[] keys)
        {
            Run(() =>
            {
                // Runs the same frame loop as the main process until Config.IsLoop turns false or
                // ProcessMessage reports -1.
                while (Config.IsLoop && DxLibDLL.DX.ProcessMessage() != -1)
                {
                    Main.action.Run();
                    DxLibDLL.DX.ScreenFlip();
                }
            }, keys);
            return Lines;
        }

        private void Run(System.Action run, string[] keys)
        {
            TextReader inold = Console.In;
            TextWriter outold = Console.Out;
            StringWriter sw = new StringWriter();
            // The trailing newline lets the game read the last key line as a complete line.
            Console.SetIn(new StringReader(string.Join("\n", keys) + "\n"));
            Console.SetOut(sw);
            // The finally block restores the console even if the game throws, and it still keeps
            // the output captured so far.
            try { run(); }
            finally
            {
                Console.SetIn(inold);
                Console.SetOut(outold);
                // Lines grows across Play and More calls, and trimming removes the carriage
                // returns left by CRLF output.
                Lines.AddRange(sw.ToString().Split('\n').Select(l => l.TrimEnd('\r')));
            }
        }

        public bool Printed(string text) { return Lines.Any(l => l.Contains(text)); }

        /// <summary>
        /// Reads a field of the current action through reflection, looking it up on the game's
        /// Action type.
        /// </summary>
        public T Get<T>(string field) { return (T)typeof(Action).GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Main.action); }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
            // Moves the working directory out of Dir before deleting it. An IOException leaves the
            // folder in place instead of failing the test.
            Environment.CurrentDirectory = Path.GetTempPath();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}

using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Zensalix.Tests
{
    /// <summary>
    /// The debug map editor (M in play with debug=true) and the ImageCombine start (combine on the
    /// command line). Editor screen: 3D view top left, front (x,y) top right, top (x,z) bottom
    /// left, side (z,y) bottom right, each 480x270; at the start one pixel is 10 world units and
    /// the front view's corner (480,270) is world x -2400, y -1080.
    /// </summary>
    public class ToolTests
    {
        private static readonly string[] Title = Keys("_55", "Z", "_60");
        private static readonly string[] Talk = Keys("_9", "S", "_60");

        /// <summary>Key lines; "_n" stands for n empty lines.</summary>
        private static string[] Keys(params string[] lines)
        {
            return lines.SelectMany(l => l.StartsWith("_") ? Enumerable.Repeat("", int.Parse(l.Substring(1))) : new[] { l }).ToArray();
        }

        /// <summary>A left-drag from one screen point to another, then the release.</summary>
        private static string[] Drag(int x1, int y1, int x2, int y2)
        {
            string to = "MOUSE=" + x2 + "," + y2;
            return new[] { "MOUSE=" + x1 + "," + y1 + " MLEFT", to + " MLEFT", to, "" };
        }

        /// <summary>Debug run in the tutorial's play, its talk skipped.</summary>
        private static GameRun Enter()
        {
            GameRun run = new GameRun("debug=true");
            run.Answer(DialogResult.Yes);
            run.Play(Title);
            run.More(Talk);
            return run;
        }

        /// <summary>Opens the editor with M, picks the block mode, runs the lines and leaves with Q.</summary>
        private static void Edit(GameRun run, params string[] lines)
        {
            run.More(Keys(new[] { "M", "B" }.Concat(lines).Concat(new[] { "Q", "_3" }).ToArray()));
        }

        private static List<GameObject3D> List(GameRun run, string name) { return run.Get<List<GameObject3D>>(name); }

        private static GameObject3D Named(GameRun run, string name) { return List(run, "blocks").Single(o => o.name == name); }

        private static string Corner(GameObject3D o) { return string.Format("{0},{1},{2} {3}x{4}x{5}", o.pos0.x, o.pos0.y, o.pos0.z, o.Width, o.Height, o.Depth); }

        [Fact]
        public void DebugModeShowsCommandsAndFrameTimeAndMOpensTheEditorUntilQ()
        {
            using (GameRun run = Enter())
            {
                Assert.True(run.Printed("M:2Dマップ表示(Q:終了)"));
                Assert.Contains(run.Lines, l => System.Text.RegularExpressions.Regex.IsMatch(l, @"\| \d+ms/frame"));
                int n = run.Lines.Count;
                float x = run.Get<GameObject3D>("player").X;
                run.More(Keys("M", "_3", "Q", "_3", "RIGHT*20", "_2"));
                List<string> editor = run.Lines.Skip(n).TakeWhile(l => !l.Contains("←→:移動")).ToList();
                foreach (string text in new[] { "[3D]ゲーム空間", "[2D]正面", "[2D]横", "[2D]見下ろし", "B:壁", "P:自", "ground1", "walker", "-2400" })
                {
                    Assert.Contains(editor, l => l.Contains(text));
                }
                Assert.DoesNotContain(editor, l => l.Contains("デバッグコマンド集"));
                // Q gives play back: its help returns and the player walks.
                Assert.True(run.Lines.Skip(n).Any(l => l.Contains("←→:移動")));
                Assert.True(run.Get<GameObject3D>("player").X > x);
            }
        }

        [Fact]
        public void WithoutDebugNeitherTheListNorTheFrameTimeNorTheEditor()
        {
            using (GameRun run = new GameRun())
            {
                run.Answer(DialogResult.Yes);
                run.Play(Title);
                run.More(Talk);
                run.More(Keys("M", "_3"));
                Assert.True(run.Printed("←→:移動"));
                Assert.False(run.Printed("デバッグコマンド集"));
                Assert.False(run.Printed("ms/frame"));
                Assert.False(run.Printed("[3D]ゲーム空間"));
            }
        }

        [Fact]
        public void ModeKeysChooseWhatADragMakes()
        {
            using (GameRun run = Enter())
            {
                int blocks = List(run, "blocks").Count, enemies = List(run, "enemies").Count, events = List(run, "events").Count, decos = List(run, "decos").Count;
                List<string> lines = new List<string>();
                string[] modes = { "B", "T", "M", "V", "D", "C", "O", "P" };
                for (int i = 0; i < modes.Length; i++)
                {
                    // Side by side in the front view's empty sky, 20 frames apart (the drag cooldown).
                    lines.AddRange(Keys(modes[i], ""));
                    lines.AddRange(Drag(485 + 60 * i, 107, 525 + 60 * i, 77));
                    lines.AddRange(Keys("_20"));
                }
                Edit(run, lines.ToArray());
                Assert.Equal(blocks + 1, List(run, "blocks").Count);
                Assert.Equal(new[] { "Cube", "Model" }, List(run, "enemies").Skip(enemies).Select(o => o.GetType().Name));
                Assert.Equal(events + 1, List(run, "events").Count);
                Assert.Equal(new[] { "Plane", "Cube" }, List(run, "decos").Skip(decos).Select(o => o.GetType().Name));
                // O's obstacle stays in the editor's own list (it reaches play through a save); P makes nothing.
                Assert.Equal("-2400,600,-100 400x300x200", Corner(List(run, "blocks").Last()));
                Assert.Equal("-1800,600,-100 400x300x200", Corner(List(run, "enemies")[enemies]));
            }
        }

        [Fact]
        public void ArrowsPanTheViewsAndCtrlArrowMovesTheSelectionOneCell()
        {
            using (GameRun run = Enter())
            {
                int n = run.Lines.Count;
                // RIGHT pans 50 a frame: the front view's x labels go from -2400 to -2300.
                Edit(run, Keys("RIGHT", "RIGHT", "_2", "MOUSE=740,177 MLEFT", "MOUSE=740,177", "LCONTROL RIGHT", "LCONTROL UP", "_2"));
                Assert.Contains(run.Lines.Skip(n), l => l.Contains("| -2300 | -1300 |"));
                // ground1 (pos0 -400,-200) is under (740,177) once panned; Ctrl moves it one cell right and up.
                Assert.Equal("-300,-100,-100 2000x200x200", Corner(Named(run, "ground1")));
            }
        }

        [Fact]
        public void LeftDragOnEmptySpaceMakesABlockInEachTwoDView()
        {
            using (GameRun run = Enter())
            {
                List<string> lines = new List<string>();
                lines.AddRange(Drag(525, 107, 575, 77));     // front: x -1950..-1450, y 550..850
                lines.AddRange(Keys("_20"));
                lines.AddRange(Drag(45, 440, 95, 420));      // top: x -1950..-1450, z -350..-150
                lines.AddRange(Keys("_20"));
                lines.AddRange(Drag(525, 377, 575, 347));    // side: z -1950..-1450, y 550..850
                Edit(run, lines.ToArray());
                // Cells: x floors, the upward axis rounds up; the view's depth axis gets -100 and 200.
                Assert.Equal(new[] { "-2000,600,-100 500x300x200", "-2000,-100,-300 500x200x200", "-100,600,-2000 200x300x500" },
                    List(run, "blocks").Skip(3).Select(Corner));
            }
        }

        [Fact]
        public void LeftDragOnAnObjectMovesIt()
        {
            using (GameRun run = Enter())
            {
                // ground1 spans x 200..400, y 162..182 in the front view; 20 right and 10 up is 200, 100.
                Edit(run, Drag(720, 177, 740, 167));
                Assert.Equal("-200,-100,-100 2000x200x200", Corner(Named(run, "ground1")));
                Assert.Equal(3, List(run, "blocks").Count);
            }
        }

        [Fact]
        public void RightButtonCancelsADrawingAndTheSelection()
        {
            using (GameRun run = Enter())
            {
                Edit(run, "MOUSE=525,107 MLEFT", "MOUSE=575,77 MLEFT", "MOUSE=575,77 MLEFT MRIGHT", "MOUSE=575,77", "_20",
                    "MOUSE=720,177 MLEFT", "MOUSE=720,177", "MRIGHT", "", "LCONTROL RIGHT", "", "K", "");
                // No block drawn, and with no selection left Ctrl+arrow and K do nothing.
                Assert.Equal(new[] { "ground1", "ground2", "jump1" }, List(run, "blocks").Select(o => o.name));
                Assert.Equal("-400,-200,-100 2000x200x200", Corner(Named(run, "ground1")));
            }
        }

        [Fact]
        public void KDeletesTheSelection()
        {
            using (GameRun run = Enter())
            {
                // Only objects of the mode are picked: in T mode a click on ground1 picks nothing
                // (and draws nothing, too small), so K has nothing; in B mode it picks ground1.
                int enemies = List(run, "enemies").Count;
                Edit(run, "T", "MOUSE=720,177 MLEFT", "MOUSE=720,177", "K", "", "B", "_20", "MOUSE=720,177 MLEFT", "MOUSE=720,177", "K", "");
                Assert.Equal(new[] { "ground2", "jump1" }, List(run, "blocks").Select(o => o.name));
                Assert.Equal(enemies, List(run, "enemies").Count);
                run.More(Keys("RIGHT*10"));
                Assert.True(Config.IsAction);
            }
        }

        [Fact]
        public void HHidesAndShowsTheModeBar()
        {
            using (GameRun run = Enter())
            {
                int n = run.Lines.Count;
                Edit(run, "_2", "H", "_2");
                int hidden = run.Lines.FindIndex(n, l => l.Contains("[2D]正面") && !l.Contains("B:壁"));
                Assert.True(hidden > 0);
                n = run.Lines.Count;
                Edit(run, "_2", "H", "_5", "H", "_25", "H", "_2");
                // A new editor starts with the bar shown; H within 20 frames of the last is ignored.
                List<bool> bar = run.Lines.Skip(n).Where(l => l.Contains("[2D]正面")).Select(l => l.Contains("B:壁")).ToList();
                Assert.Equal(new[] { true, false, true }, bar);
            }
        }

        [Fact]
        public void SAsksThenWritesTheMapKeepingABackupAndPlayLoadsItAgain()
        {
            using (GameRun run = Enter())
            {
                string map = Path.Combine(run.Dir, "map", "tutorial1.txt");
                string old = File.ReadAllText(map);
                run.Answer(DialogResult.No).Answer(DialogResult.Yes);
                Edit(run, Keys("S", "_2").Concat(Drag(525, 107, 575, 77)).Concat(Keys("_20", "O")).Concat(Drag(725, 107, 775, 77)).Concat(Keys("S", "_2")).ToArray());
                Assert.Equal(2, run.Asked.Count(a => a.Contains("マップデータを上書きしますか？")));
                Assert.Equal(old, File.ReadAllText(map + ".bak"));
                List<string[]> rows = Common.GetFileStrings(map);
                // Non-object rows stay; every object is written back, the model enemy with its model id.
                Assert.Equal(new[] { "tutorial", "n", "c", "music", "aevent", "s" }, rows.Take(6).Select(r => r[0]));
                Assert.Contains(rows, r => string.Join(" ", r) == "block -2000 600 -100 500 300 200 r0 r0 r0 1 t t n f f 1  1");
                Assert.Contains(rows, r => string.Join(" ", r) == "obs 0 600 -100 500 300 200 r0 r0 r0 1 f f n f f 1 1  1");
                Assert.Contains(rows, r => r[0] == "Enemy" && r[4] == "3" && r[8] == "walker");
                // Play loads the written map again: back to the title and into the tutorial.
                run.Answer(DialogResult.Yes).Answer(DialogResult.Yes);
                run.More(Keys("ESCAPE", "_30", "DOWN", "_30", "Z", "_5"));
                run.More(Title);
                run.More(Talk);
                Assert.Equal("-2000,600,-100 500x300x200", Corner(List(run, "blocks").Last()));
                // The obstacle has gravity and is falling by now.
                Assert.Matches(@"^0,\d+,-100 500x300x200$", Corner(List(run, "obstacles").Single()));
                GameObject3D walker = List(run, "enemies").Single(o => o.name == "walker");
                Assert.Equal("3", walker.idgraphdata);
                Assert.Equal(0f, Named(run, "ground1").radian.y);
            }
        }

        [Fact]
        public void ZeroHandsTheMapFileToTheHost()
        {
            using (GameRun run = Enter())
            {
                // Mono here has no shell opener: Process.Start tries to run the map file itself and
                // is refused (access denied: the file exists, it is no program), which ends the run.
                Win32Exception e = Assert.Throws<Win32Exception>(() => Edit(run, "0", ""));
                Assert.Equal(5, e.NativeErrorCode);
                Assert.Contains("EditorMap.RunInput", e.StackTrace);
            }
        }

        [Fact]
        public void EEndsTheGame()
        {
            using (GameRun run = new GameRun("debug=true"))
            {
                run.Answer(DialogResult.Yes);
                run.Play(Title.Concat(Talk).Concat(Keys("M", "_2", "E", "ESCAPE", "_5")).ToArray());
                Assert.True(run.Printed("[3D]ゲーム空間"));
                Assert.False(Config.IsLoop);
                Assert.False(run.Printed("PAUSE"));
            }
        }

        [Fact]
        public void CombineLaysTheInImagesSideBySideIntoOutOutputPng()
        {
            using (GameRun run = new GameRun())
            {
                Directory.CreateDirectory(Path.Combine(run.Dir, "_in"));
                Directory.CreateDirectory(Path.Combine(run.Dir, "_out"));
                foreach (string name in new[] { "a.png", "b.png", "c.png" })
                {
                    File.Copy(Path.Combine(run.Dir, "image", "enemy_2.png"), Path.Combine(run.Dir, "_in", name));
                }
                Program.Main(new[] { "combine", "4", "6", "10", "2" });
                byte[] png = File.ReadAllBytes(Path.Combine(run.Dir, "_out", "output.png"));
                // enemy_2.png is 128x64: (128 - 4 - 6) * 3 by 64 - 10 - 2.
                Assert.Equal(354, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
                Assert.Equal(52, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
            }
        }

        [Fact]
        public void CombineWithAnEmptyInFolderTellsSoAndWritesNothing()
        {
            using (GameRun run = new GameRun())
            {
                Directory.CreateDirectory(Path.Combine(run.Dir, "_in"));
                Directory.CreateDirectory(Path.Combine(run.Dir, "_out"));
                run.Answer(DialogResult.OK);
                Program.Main(new[] { "combine", "0", "0", "0", "0" });
                Assert.Contains(run.Asked, a => a.Contains("_in フォルダーに画像がありません。"));
                Assert.False(File.Exists(Path.Combine(run.Dir, "_out", "output.png")));
            }
        }
    }
}

/*
 * Plays the tutorial and the save screens through GameRun, checking pause, the stage clear chart,
 * game over and retry, screenshots, the end credits, and the save slots for new game, autosave and
 * continue. Tutorial takes a run to the point where play has begun. OpenSlots sets the same Config
 * flags as the title's start and continue entries and then opens the slot screen through
 * Select.InitLoad. Dialog answers are set with Answer and With before the keys that raise the
 * dialogs, and their texts come back in order in run.Asked. Slot reads a save file line by line,
 * and MusicVolume reads the music volume from DxLibDLL.DX's private sound table.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Zensalix.Tests
{
    /// <summary>
    /// In play: pause, stage clear, game over, screenshot, end credits (issue 7); save slots behind
    /// the trial check: new game, autosave, continue (issue 8).
    /// </summary>
    public class ScreenSaveTests
    {
        /// <summary>Title, Z on チュートリアル (Yes), S skips the opening talk.</summary>
        private static GameRun Tutorial(params string[] system)
        {
            // Z after 48 frames picks チュートリアル, and Yes answers its question. S skips the opening
            // talk, and 60 more frames let the stage settle.
            GameRun run = new GameRun(system);
            run.Answer(DialogResult.Yes);
            run.Play("*48", "Z");
            run.More("*80", "S", "*60");
            return run;
        }

        /// <summary>What the title's はじめから / つづきから handler does once the trial check is passed.</summary>
        private static void OpenSlots(GameRun run, bool isstart)
        {
            // true gives the save prompt of a new game; false gives the load prompt of continue.
            Config.IsStart = isstart;
            Config.IsMami = false;
            Select.InitLoad();
        }

        private static void Weaken(GameRun run)
        {
            // With this status, a one-damage fall drops life to 0. Magic 5 is too little to pay
            // for it and there is no seed, so the game is over.
            Status st = run.Get<Status>("status");
            st.Life = 1;
            st.Magic = 5;
            st.Seed = 0;
        }

        private static int MusicVolume()
        {
            // Private static dictionary keyed by sound handle; its entry for the current music
            // handle holds a Volume field.
            IDictionary sounds = (IDictionary)typeof(DxLibDLL.DX).GetField("sounds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object s = sounds[DataSet.musichandle];
            return (int)s.GetType().GetField("Volume").GetValue(s);
        }

        private static string[] Slot(GameRun run, int id, string ext = "")
        {
            // Slot ids count from 0: id 1 is _savedata1.txt, which the screen shows as データ２. With
            // ext ".bak" the backup copy is read.
            return File.ReadAllLines(Path.Combine(run.Dir, "savedata", "_savedata" + id + ".txt" + ext));
        }

        private static bool PrintedFrom(GameRun run, int from, string text)
        {
            // Skipping to a saved line count means text printed before that mark, such as an
            // earlier title, cannot match.
            return run.Lines.Skip(from).Any(l => l.Contains(text));
        }

        /// <summary>
        /// totaltime is in milliseconds: 3723000 ms is 3723 s, which the slot screen shows as
        /// 01:02:03.
        /// </summary>
        private static readonly string[] SaveSlot = { "map=map101.txt", "life=5", "magic=600", "seed=3", "tstop=True", "idplayer=0", "totaltime=3723000", "playername=さやか", "mapname1=見滝原", "mapname2=第一話", "context=clear", "ext=False" };

        // ---- issue 7 ----

        [Fact]
        public void PauseTurnsMusicDownTogglesHelpAndGoesOn()
        {
            using (GameRun run = Tutorial())
            {
                // ESCAPE opens the pause menu.
                run.More("ESCAPE", "*20");
                Assert.True(run.Printed("　　　　　PAUSE\\nゲームをつづけますか？ | つづける | おわりにする | helpを非表示にする"));
                Assert.True(Config.IsPause);
                // The music drops to 150 of 255 while paused.
                Assert.Equal(150, MusicVolume());

                // Two DOWNs reach the help entry; Z toggles it, so its label changes to 表示する and
                // help is hidden.
                run.More("DOWN", "*20", "DOWN", "*20", "Z", "*20");
                Assert.True(run.Printed("つづける | おわりにする | helpを表示する"));
                Assert.False(Help.ishelp);

                // X leaves the pause; the menu closes and the music goes back to full volume.
                run.More("X", "*20");
                Assert.False(Config.IsPause);
                Assert.False(Config.IsSelect);
                Assert.Equal(255, MusicVolume());

                // おわりにする asks (trial wording); No stays paused, ESC goes on.
                run.Answer(DialogResult.No);
                // The wait lets the pause keys count again. DOWN and Z pick おわりにする, and the No
                // answer keeps the game paused in action mode.
                run.More("*60", "ESCAPE", "*20", "DOWN", "*20", "Z", "*20");
                Assert.Contains("体験版では進行状況は保存されません。", run.Asked.Last());
                Assert.True(Config.IsPause);
                Assert.Equal(Config.GAMEMODE.ACTION, Config.GMode);
                run.More("ESCAPE", "*20");
                Assert.False(Config.IsPause);
                // Cancelling the quit keeps the same map loaded.
                Assert.Equal("tutorial1.txt", DataSet.mapfilename);
            }
        }

        [Fact]
        public void StageClearShowsTheChartOfThePlayThenGoesOnAndEndsAtTheTitle()
        {
            using (GameRun run = Tutorial())
            {
                // Shoot the tutorial's enemies and their bullets, run to the door, up into the exit map.
                run.More(Enumerable.Repeat(new[] { "Z", "*9" }, 10).SelectMany(k => k).ToArray());
                // The same route as in play: up onto ground2, to the door, and UP into the exit
                // map.
                run.More("RIGHT", "", "RIGHT*150", "X RIGHT", "RIGHT*100", "*5", "UP", "*80");
                Assert.Equal("tutorial2.txt", DataSet.mapfilename);
                // On the exit map the talk is skipped with S, and walking on reaches the stage
                // clear chart.
                run.More("*30", "RIGHT*100", "*50", "S", "*60", "RIGHT*80", "*60");

                Status st = run.Get<Status>("status");
                // Each count of shots is checked against what appeared; the message shows both
                // numbers if the check fails.
                Assert.True(st.shootenemy >= 1 && st.appearenemy > st.shootenemy, st.shootenemy + "/" + st.appearenemy);
                Assert.True(st.shootbullet >= 1 && st.appearbullet > st.shootbullet, st.shootbullet + "/" + st.appearbullet);
                Assert.True(st.hit >= 1);
                Assert.True(run.Printed("　　ステージクリア！！\\nゲームをつづけますか？ | つづける | おわりにする"));
                Assert.True(run.Printed("♪se_record.wav"));
                // 1 of 2 enemies (A), the seed (S), 1 of 3 bullets (B), one hit (S).
                Assert.True(run.Printed("撃退度 | A | 悲種度 | S | 弾幕度 | B | 被弾度 | S"));
                Assert.True(Config.IsRecord);
                // Clearing the tutorial writes no save slot.
                Assert.Empty(Directory.GetFiles(Path.Combine(run.Dir, "savedata"), "_savedata*"));

                GameObject3D player = run.Get<GameObject3D>("player");
                float x = player.X;
                // Z on つづける closes the chart and play goes on, so walking right moves the player
                // again.
                run.More("Z", "*60", "RIGHT*10");
                Assert.False(Config.IsRecord);
                Assert.True(player.X > x);

                // After a map change the pause's おわりにする still goes to the title, not the demo.
                run.Answer(DialogResult.Yes);
                // Only lines printed after quitting count toward the title and demo checks.
                int from = run.Lines.Count;
                run.More("ESCAPE", "*20", "DOWN", "*20", "Z", "*40");
                Assert.Equal(Config.GAMEMODE.TITLE, Config.GMode);
                Assert.False(Config.IsDemo);
                Assert.True(PrintedFrom(run, from, "チュートリアル | はじめから | つづきから"));
                Assert.False(PrintedFrom(run, from, "Demo Play"));
            }
        }

        [Fact]
        public void GameOverRetryRestartsTheTutorialAndTheOtherEntryGoesToTheTitle()
        {
            using (GameRun run = Tutorial())
            {
                // Weaken and then a walk off the left edge end the game.
                Weaken(run);
                run.More("LEFT*120");
                Assert.True(run.Printed("　　　　　　　　GAME OVER\\nステージの最初からやりなおしますか？ | やりなおす | おわりにする"));
                Assert.True(run.Printed("♪se_gameover.wav"));

                int from = run.Lines.Count;
                // Z on やりなおす reloads the tutorial from its start, so the opening talk plays again
                // before S skips it.
                run.More("*30", "Z", "*80", "S", "*60");
                Assert.Equal("tutorial1.txt", DataSet.mapfilename);
                Assert.True(PrintedFrom(run, from, "ここは……チュートリアル 訓練場。"));
                Status st = run.Get<Status>("status");
                // Status is back at the tutorial's starting life, magic and seeds.
                Assert.Equal(new[] { 8, 1000, 2 }, new[] { st.Life, st.Magic, st.Seed });
                Assert.False(Config.IsGameover);

                Weaken(run);
                run.Answer(DialogResult.Yes);
                // The second game over takes DOWN to おわりにする, and Yes answers the return-to-title
                // question.
                run.More("LEFT*120", "*30", "DOWN", "*20", "Z", "*40");
                Assert.Contains("タイトル画面に戻りますか？", run.Asked.Last());
                Assert.Equal(Config.GAMEMODE.TITLE, Config.GMode);
                Assert.False(Config.IsDemo);
                Assert.Equal("", DataSet.mapfilename);
            }
        }

        [Fact]
        public void ScreenshotWritesAFileWithTheShutter()
        {
            using (GameRun run = Tutorial())
            {
                // SPACE saves exactly one capture_*.jpg and plays the shutter sound.
                run.More("SPACE", "*3");
                Assert.Single(Directory.GetFiles(Path.Combine(run.Dir, "capture"), "capture_*.jpg"));
                Assert.True(run.Printed("♪se_capture.wav"));
            }
        }

        [Fact]
        public void EndCreditsShowPairsThenTheTrialNoticeAndTheTitle()
        {
            // map101 holds an exit door with event E.
            using (GameRun run = new GameRun("tutorial=map101.txt"))
            {
                // Yes starts the tutorial entry, and OK closes the trial end notice that follows
                // the credits.
                run.Answer(DialogResult.Yes).Answer(DialogResult.OK);
                run.Play("*48", "Z");
                // Walks to the exit door, goes through it with UP, then waits out the credit roll.
                run.More("*80", "RIGHT", "", "RIGHT*80", "UP", "*560");
                string[] pairs = { "二次創作ゲーム作品 | 体験版2.2", "原作 | 『魔法少女まどか☆マギカ』", "監督＆プログラマー＆グラフィックデザイン | 白石", "制　作 | サンプル工房", " | END" };
                // FindIndex gives -1 for a missing pair. Every pair must be found and their first
                // lines must come in ascending order.
                int[] at = pairs.Select(p => run.Lines.FindIndex(l => l.Contains(p))).ToArray();
                Assert.True(at.All(i => i > 0) && at.SequenceEqual(at.OrderBy(i => i)), string.Join(",", at));
                Assert.Contains("体験版はここまでです。", run.Asked.Last());
                Assert.Contains("完成版は2019年3月中の発表を目指しています。", run.Asked.Last());
                Assert.True(PrintedFrom(run, at.Last(), "チュートリアル | はじめから"));
                Assert.Equal(Config.GAMEMODE.TITLE, Config.GMode);
            }
        }

        // ---- issue 8 (behind Config.IsTaiken) ----

        [Fact]
        public void NewGameAsksSlotAndNameThenWritesTheSlot()
        {
            using (GameRun run = new GameRun())
            {
                // The form callback records whether OK is enabled with an empty name and with a
                // typed one.
                bool offwhenempty = true, onwithname = false;
                run.Answer(DialogResult.Yes).With<FormUserName>(f =>
                {
                    TextBox name = f.Controls.OfType<TextBox>().Single();
                    Button ok = f.Controls.OfType<Button>().Single();
                    name.Text = "";
                    offwhenempty = ok.Enabled;
                    name.Text = "まどか";
                    onwithname = ok.Enabled;
                    // The click is posted to the form's message loop instead of being made inside
                    // the callback.
                    f.BeginInvoke((MethodInvoker)(() => ok.PerformClick()));
                }).Answer(DialogResult.OK);
                run.Play("*50");
                OpenSlots(run, true);
                // DOWN moves to the second slot, which is _savedata1.txt.
                run.More("*20", "DOWN", "*20", "Z", "*100");

                Assert.True(run.Printed("セーブするデータを選んでください。 | データ１ | 未使用です。 | データ２ | 未使用です。 | データ３ | 未使用です。"));
                Assert.False(offwhenempty);
                Assert.True(onwithname);
                Assert.Contains("データ2に記録してゲームを始めますか？", run.Asked[0]);
                Assert.Contains("まどかさん、プレイをお楽しみください。", run.Asked[1]);
                Assert.Equal("opening1.txt", DataSet.mapfilename);
                // A new game is written with the opening map, full life and magic, no seeds, no
                // forced time stop and zero play time.
                Assert.Equal(new[] { "map=opening1.txt", "life=8", "magic=1000", "seed=0", "tstop=False", "idplayer=0", "totaltime=0", "playername=まどか", "mapname1=見滝原", "mapname2=序章", "context=clear", "ext=False" }, Slot(run, 1));
                Assert.True(run.Printed("オートセーブしました[#2]"));
            }
        }

        [Fact]
        public void AutosaveOnMapChangeAndGameOverRetryReloadsTheSlot()
        {
            using (GameRun run = new GameRun())
            {
                // Enter in the name box confirms too.
                run.Answer(DialogResult.Yes).With<FormUserName>(f =>
                {
                    TextBox name = f.Controls.OfType<TextBox>().Single();
                    // Return goes through the protected OnKeyDown without changing the text, so
                    // the box's preset name is what gets saved.
                    f.BeginInvoke((MethodInvoker)(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(name, new object[] { new KeyEventArgs(Keys.Return) })));
                }).Answer(DialogResult.OK);
                run.Play("*50");
                OpenSlots(run, true);
                // With no DOWN, the first slot, _savedata0.txt, is used.
                run.More("*20", "Z", "*100");
                Assert.Contains("ほむらさん", run.Asked[1]);

                // The prologue ends in the first stage: the map change writes the slot.
                run.More("S", "*100", "S", "*60");
                Assert.Equal("map101.txt", DataSet.mapfilename);
                Assert.Contains("map=map101.txt", Slot(run, 0));
                // The backup holds the slot as it was before the map change.
                Assert.Contains("map=opening1.txt", Slot(run, 0, ".bak"));
                string[] saved = Slot(run, 0);

                Weaken(run);
                // Z on the retry entry reloads the slot, so status comes from the file and the
                // file itself stays unchanged.
                run.More("LEFT*120", "*30", "Z", "*60");
                Assert.True(run.Printed("GAME OVER"));
                Status st = run.Get<Status>("status");
                Assert.Equal(new[] { 8, 1000, 0 }, new[] { st.Life, st.Magic, st.Seed });
                Assert.Equal("map101.txt", DataSet.mapfilename);
                Assert.Equal(saved, Slot(run, 0));
            }
        }

        [Fact]
        public void ContinueListsSlotsAndLoadsTheChosenOne()
        {
            using (GameRun run = new GameRun())
            {
                // A filled slot is written to _savedata1.txt before the game starts.
                File.WriteAllLines(Path.Combine(run.Dir, "savedata", "_savedata1.txt"), SaveSlot);
                run.Play("*50");
                OpenSlots(run, false);
                int from = run.Lines.Count;
                // X cancels the load screen and goes back to the title.
                run.More("*20", "X", "*30");
                Assert.Equal(Config.SELECTMODE.Title, Select.selectmode);
                Assert.True(PrintedFrom(run, from, "ロードするデータを選んでください。 | データ１ | 未使用です。 | データ２ | さやか"));
                Assert.True(PrintedFrom(run, from, "clear | プレイ時間\\n01:02:03 | データ３ | 未使用です。"));
                Assert.True(PrintedFrom(run, from, "♪se_cancel.wav"));

                // The cursor starts on the saved slot; the empty one below is refused.
                run.Answer(DialogResult.Yes);
                OpenSlots(run, false);
                // DOWN to the empty データ３ is refused with the NG sound. UP goes back, and Z asks
                // the only dialog.
                run.More("*20", "DOWN", "*20", "Z", "*20", "UP", "*20", "Z", "*100");
                Assert.True(run.Printed("♪se_ng.wav"));
                Assert.Single(run.Asked);
                Assert.Contains("データ2をロードしてつづきから始めますか？", run.Asked[0]);

                Status st = run.Get<Status>("status");
                Assert.Equal("map101.txt", DataSet.mapfilename);
                Assert.Equal(new[] { 5, 600, 3 }, new[] { st.Life, st.Magic, st.Seed });
                // tstop=True in the slot becomes the forced time stop flag.
                Assert.True(Config.IsForceTStop);
                // Play time goes on from the saved value.
                Assert.True(run.Get<ulong>("totaltime") >= 3723000);
                Assert.Equal("さやか", DataSet.playername);
                // Loading remembers slot 1 and leaves its file exactly as written.
                Assert.Equal(1, Config.IdSaveData);
                Assert.False(Config.IsContinue);
                Assert.Equal(SaveSlot, Slot(run, 1));
            }
        }
    }
}

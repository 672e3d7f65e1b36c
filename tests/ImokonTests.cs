/*
 * Drives the game in its second mode, which the empty marker file db/_im.txt switches on, and
 * checks the title's texts, images and music, the trial notice, the status row, sword, jump,
 * sister summon, exp drops and weapon wear. Each test builds its own run with Im, adds the shared
 * title prefix to its own keys through Start, then reads printed lines, asked dialogs, DataSet and
 * Config statics, and private game fields through run.Get. EditMap rewrites the mode's start map
 * on disk before Play, so the game loads the edited rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Zensalix.Tests
{
    /// <summary>
    /// The second game mode, switched on by the marker file db/_im.txt and the im_ system file
    /// (code=im). Each run starts as a player does: title, はじめからサンプル, the trial notice.
    /// </summary>
    public class ImokonTests
    {
        // Title keys are ignored for ~45 frames; DOWN picks はじめからサンプル, Z starts it, and the
        // stage has faded in after 100 frames.
        private static readonly string[] start = { "*50", "DOWN", "*20", "Z", "*100" };

        /// <summary>
        /// Builds a fresh run and writes the marker file before any Play call, so the file is on
        /// disk when the game starts.
        /// </summary>
        private static GameRun Im()
        {
            GameRun run = new GameRun();
            File.WriteAllText(Path.Combine(run.Dir, "db", "_im.txt"), "");
            return run;
        }

        /// <summary>
        /// Puts the test's keys after the title prefix. For example, Start("Z", "*3") yields *50,
        /// DOWN, *20, Z, *100, Z, *3.
        /// </summary>
        private static string[] Start(params string[] keys) { return start.Concat(keys).ToArray(); }

        /// <summary>
        /// Applies a plain string Replace to the whole map text, so every occurrence of from is
        /// changed. The edit must come before Play to take effect.
        /// </summary>
        private static void EditMap(GameRun run, string from, string to)
        {
            string path = Path.Combine(run.Dir, "map", "im_opening1.txt");
            File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
        }

        [Fact]
        public void TitleShowsTheModesTextsImagesAndMusic()
        {
            using (GameRun run = Im())
            {
                // Thirty idle frames stay on the title screen, where keys are still ignored.
                run.Play("*30");
                Assert.Contains("window: 体験版2.2｜Zensalix im", run.Lines);
                foreach (string text in new[] { "はじめからサンプル", "Presented by Talberix 2006-2019", "♪bgm_title2.wav" })
                {
                    Assert.True(run.Printed(text), text);
                }
                // This mode swaps the title track, so the default one must not play.
                Assert.False(run.Printed("♪bgm_title.wav"));
                // Images asked for with Config.CODE load image/im_<name>; a missing file has no size.
                foreach (int gh in new[] { DataSet.GetGHTitle(), DataSet.GetGHTitleBack1(), DataSet.GetGHTitleBack2(), DataSet.GetGHTitleChara1(), DataSet.GetGHTitleChara2(), DataSet.GetGHTitleDeco(), DataSet.GetGHSelect(), DataSet.GetGHWindow(), DataSet.GetGHMWindow(), DataSet.GetGHNWindow(), DataSet.GetGHMNWindow(), DataSet.GetGHGameOver() }.Concat(DataSet.GetGHSelectIcons()))
                {
                    int w, h;
                    // A handle whose im_ image file was not found reports no width or height,
                    // which fails this check.
                    DxLibDLL.DX.GetGraphSize(gh, out w, out h);
                    Assert.True(w > 0 && h > 0);
                }
            }
        }

        [Fact]
        public void StartSampleShowsTheTrialNoticeAndEntersTheStartMap()
        {
            using (GameRun run = Im())
            {
                // The OK answer closes the trial notice. Single also proves that no other dialog
                // came up on the way in.
                run.Answer(DialogResult.OK).Play(Start());
                Assert.Equal("体験版です。ゲームの進行状況は保存されません。 OK", run.Asked.Single());
                Assert.Equal("im_opening1.txt", DataSet.mapfilename);
                foreach (string text in new[] { "見滝原 はじめから", "敵を倒せ", "Z:斬撃", "X:ジャンプ", "shift:姉召喚", "♪bgm_stage.wav" })
                {
                    Assert.True(run.Printed(text), text);
                }
                // Trial play leaves the savedata folder without any _savedata file.
                Assert.Empty(Directory.GetFiles(Path.Combine(run.Dir, "savedata"), "_savedata*"));
            }
        }

        [Fact]
        public void TutorialEntryLoadsTheMapTheModesSystemFileNames()
        {
            using (GameRun run = Im())
            {
                run.Answer(DialogResult.Yes).Play("*50", "Z", "*60");
                Assert.StartsWith("チュートリアルを始めますか？", run.Asked.Single());
                Assert.Equal("im_opening1.txt", DataSet.mapfilename);
                Assert.True(run.Printed("見滝原 はじめから"));
            }
        }

        [Fact]
        public void StatusDrawsLevelLifeRingExpBarAndWeapons()
        {
            using (GameRun run = Im())
            {
                run.Answer(DialogResult.OK).Play(Start());
                // Row read left to right: level, life over max life, exp over the next level's
                // need, the current weapon's attack 2+1, then the spare weapons after sub.
                Assert.Contains(run.Lines, l => l.Contains("Lv.1 | 100/100 | exp | 0 / 15 | 2+1 | sub | 2 | 2 | 2 | 1"));
            }
        }

        [Fact]
        public void ZSwingsTheSwordAndHitsWithTheWeaponsAttack()
        {
            using (GameRun run = Im())
            {
                run.Answer(DialogResult.OK).Play(Start("Z", "*3"));
                // The slime (life 2) in reach takes the current weapon's 2+1 and goes down.
                Assert.Contains(run.Lines, l => l.Contains("| 3 |") && l.Contains("♪se_cattack.wav") && l.Contains("♪se_enemyout.wav"));
                // The enemies list is a private game field; the slime is picked out by name.
                Assert.Equal(0, run.Get<List<GameObject3D>>("enemies").Single(e => e.name == "slime").life);
            }
        }

        [Fact]
        public void XJumps()
        {
            using (GameRun run = Im())
            {
                run.Answer(DialogResult.OK).Play(Start("X", "*3"));
                Assert.True(run.Printed("♪se_jump1.wav"));
                // Three frames after X the player's height is above the ground's 0.
                Assert.True(run.Get<Model>("player").Y > 0);
            }
        }

        [Fact]
        public void ShiftSummonsTheSisterWhoStopsTimeAndShoots()
        {
            using (GameRun run = Im())
            {
                run.Answer(DialogResult.OK).Play(Start("LSHIFT", "*30"));
                Assert.True(run.Printed("ニコ「お姉ちゃん！お願い！！"));
                Assert.True(run.Printed("ルドヴィーカ「仕方ないわねー"));
                // Time stays stopped while the sister acts, and the same run then goes on for 80
                // more frames until it ends.
                Assert.True(Config.IsTimeStop);
                run.More("*80");
                Assert.False(Config.IsTimeStop);
                // At least five gun sounds play during the summon, and the slime is shot down.
                Assert.True(run.Lines.Count(l => l.Contains("♪se_gun.wav")) >= 5);
                Assert.Equal(0, run.Get<List<GameObject3D>>("enemies").Single(e => e.name == "slime").life);
            }
        }

        [Fact]
        public void ShiftIsRefusedOnAMapWithoutItsShiftRow()
        {
            using (GameRun run = Im())
            {
                // Deletes the map's "shift\tt" row together with its newline, leaving the map
                // without that row.
                EditMap(run, "shift\tt\n", "");
                run.Answer(DialogResult.OK).Play(Start("LSHIFT", "*30"));
                Assert.True(run.Printed("♪se_ng.wav"));
                Assert.False(run.Printed("ニコ「お姉ちゃん！お願い！！"));
            }
        }

        [Fact]
        public void KilledEnemyDropsExpBallsThatLevelUp()
        {
            using (GameRun run = Im())
            {
                run.Answer(DialogResult.OK).Play(Start("Z", "*20"));
                // Exp balls are the effects drawn with the exp pattern; the slime's drops add up
                // to 20 exp.
                List<GameObject> balls = run.Get<List<GameObject>>("effects").Where(e => e.patterns == DataSet.GetPTNExp()).ToList();
                Assert.NotEmpty(balls);
                Assert.Equal(20, balls.Sum(b => b.exp));
                run.More("*40");
                // 20 exp over expnext 15: level 2, life max +5, 5 exp left.
                Assert.Contains(run.Lines, l => l.Contains("Lv.2 | 100/105 | exp | 5 / 15"));
                Assert.True(run.Printed("♪se_lvup.wav"));
                // Level UP! is printed one character per draw, so the expected line joins the
                // characters with " | ".
                Assert.True(run.Printed(string.Join(" | ", "Level UP!".Select(c => c.ToString()))));
            }
        }

        [Fact]
        public void SwordWearsTheSpareWeaponUntilItBreaks()
        {
            using (GameRun run = Im())
            {
                // Twenty dummies in one spot: one swing to the left lands twenty hits.
                EditMap(run, "dummy\t1", "dummy\t20");
                // The empty key entry is a frame with no key between turning left and swinging.
                run.Answer(DialogResult.OK).Play(Start("LEFT", "", "Z", "*40"));
                Assert.True(run.Printed("♪se_break.wav"));
                // Each dummy takes a single hit of the 2+1 weapon, so its life goes from 100 to
                // 97.
                Assert.All(run.Get<List<GameObject3D>>("enemies").Where(e => e.name == "dummy"), e => Assert.Equal(100 - 3, e.life));
                // The spare 2+1 is gone after 20 hits; the next spare (2) is current.
                Assert.Contains(run.Lines, l => l.Contains("0 / 15 | 2 | sub | 2 | 2 | 1"));
                // The current attack now comes from the next spare weapon.
                Assert.Equal(2, run.Get<Status>("status").AttackValue);
            }
        }
    }
}

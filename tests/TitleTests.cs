using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Zensalix.Tests
{
    /// <summary>
    /// The title screen as a player meets it: the 2x4 menu (column 0: チュートリアル, はじめから,
    /// つづきから, デモプレイ; column 1: キーコンフィグ, help, 公式Twitter, おわりにする), its help bar,
    /// the window's close button and the idle demo.
    /// </summary>
    public class TitleTests
    {
        private const string Cursor = "♪se_cursor.wav";
        private const string TitleHelp = "↑↓←→:選択 | Z:決定 | X:戻る";

        /// <summary>Waits out the title's first frames, then taps each key with 20 free frames after it.</summary>
        private static string[] Taps(params string[] keys)
        {
            return new[] { "*50" }.Concat(keys.SelectMany(k => new[] { k, "*20" })).ToArray();
        }

        private static int Count(IEnumerable<string> lines, string text)
        {
            return lines.Count(l => l.Contains(text));
        }

        private static void AssertTitleGoesOn(GameRun run)
        {
            Assert.Equal(Config.GAMEMODE.TITLE, Config.GMode);
            Assert.Equal(Config.SELECTMODE.Title, Select.selectmode);
            Assert.True(Config.IsLoop);
            // the last tap still moved the cursor
            Assert.Contains(Cursor, run.Lines.Last(l => l.Contains("♪")));
        }

        [Fact]
        public void ArrowsWrapAtTheGridEdgesAndAHeldKeyRepeatsAfterTheKeyTimer()
        {
            using (GameRun run = new GameRun())
            {
                // UP wraps (0,0)->(0,3), LEFT (0,3)->(1,3), held DOWN (1,3)->(1,0)->(1,1)->(1,2),
                // RIGHT (1,2)->(0,2): Z on (1,2) asks for the web page, Z on (0,2) gives the つづきから notice.
                run.Answer(DialogResult.No).Answer(DialogResult.OK);
                run.Play(Taps("UP", "LEFT", "DOWN*40", "Z", "RIGHT", "Z"));
                Assert.Equal(2, run.Asked.Count);
                Assert.Contains("公式Twitterをブラウザで開きますか？", run.Asked[0]);
                Assert.Contains("体験版では「つづきから」は選べません。", run.Asked[1]);
                // 40 held frames move three times, one move per 16-frame key timer
                Assert.Equal(6, Count(run.Lines, Cursor));
            }
        }

        [Fact]
        public void HelpEntryTogglesTheHelpBarAndItsOwnLabel()
        {
            using (GameRun run = new GameRun())
            {
                run.Play(Taps("RIGHT", "DOWN", "Z", "Z"));
                int off = run.Lines.FindIndex(l => l.Contains("　helpを表示する"));
                Assert.True(off > 0);
                Assert.DoesNotContain(TitleHelp, run.Lines[off]);
                string on = run.Lines.Skip(off).Last(l => l.Contains("♪se_decide.wav"));
                Assert.Contains("helpを非表示にする", on);
                Assert.Contains(TitleHelp, on);
                Assert.True(Help.ishelp);
                Assert.Equal(2, Count(run.Lines, "♪se_decide.wav"));
            }
        }

        [Fact]
        public void TrialEntriesShowTheirNoticeAndTheTitleStays()
        {
            using (GameRun run = new GameRun())
            {
                for (int i = 0; i < 4; i++) run.Answer(DialogResult.OK);
                // (0,1) はじめから, (0,2) つづきから, (0,3) デモプレイ, then (0,0) -> (1,0) キーコンフィグ
                run.Play(Taps("DOWN", "Z", "DOWN", "Z", "DOWN", "Z", "DOWN", "RIGHT", "Z", "UP"));
                string[] notices = { "体験版では「はじめから」は選べません。", "体験版では「つづきから」は選べません。", "体験版ではデモプレイはできません。", "体験版ではキーコンフィグはできません。" };
                Assert.Equal(4, run.Asked.Count);
                for (int i = 0; i < 4; i++) Assert.StartsWith(notices[i], run.Asked[i]);
                Assert.True(Config.IsTaiken);
                Assert.False(Config.IsDemo);
                Assert.Equal("", DataSet.mapfilename);
                AssertTitleGoesOn(run);
            }
        }

        [Fact]
        public void WebEntryAsksNoKeepsTheTitleAndYesHandsThePageToTheHost()
        {
            using (GameRun run = new GameRun())
            {
                run.Answer(DialogResult.No).Answer(DialogResult.Yes);
                // Yes hands the page to Process.Start; this machine has no browser to take it, so
                // the host's refusal comes back from there.
                System.ComponentModel.Win32Exception e = Assert.Throws<System.ComponentModel.Win32Exception>(
                    () => run.Play(Taps("RIGHT", "DOWN", "DOWN", "Z", "UP", "DOWN", "Z")));
                Assert.Contains("Select.RunTitleWeb", e.StackTrace);
                Assert.Equal(2, run.Asked.Count);
                Assert.All(run.Asked, a => Assert.Contains("公式Twitterをブラウザで開きますか？", a));
                Assert.Equal(5, Count(run.Lines, Cursor));   // after No the title still moved
            }
        }

        [Fact]
        public void ExitEntryEndsTheGame()
        {
            using (GameRun run = new GameRun())
            {
                run.Play(Taps("UP", "RIGHT", "Z", "DOWN", "DOWN"));
                Assert.Equal(Config.GAMEMODE.EXIT, Config.GMode);
                Assert.False(Config.IsLoop);
                Assert.Empty(run.Asked);
                // the keys after おわりにする reach no frame
                Assert.Contains("♪se_decide.wav", run.Lines.Last(l => l.Contains("♪")));
                Assert.Equal(2, Count(run.Lines, Cursor));
            }
        }

        [Fact]
        public void CloseButtonAsksNoGoesOnAndYesEndsTheGame()
        {
            using (GameRun run = new GameRun())
            {
                run.Answer(DialogResult.No).Answer(DialogResult.Yes);
                run.Play(Taps("CLOSE", "DOWN", "CLOSE", "DOWN"));
                Assert.Equal(2, run.Asked.Count);
                Assert.All(run.Asked, a => Assert.Contains("ゲームを終了しますか？", a));
                // only the DOWN between the two closes moved the cursor
                Assert.Equal(1, Count(run.Lines, Cursor));
                Assert.Equal(Config.GAMEMODE.TITLE, Config.GMode);
            }
        }

        private static int FrameOf(GameRun run, string text)
        {
            return int.Parse(run.Lines.First(l => l.Contains(text)).Split(':')[0]);
        }

        [Fact]
        public void IdleTitleStartsTheDemoOnTheShippedMapAndAKeyGoesBack()
        {
            using (GameRun run = new GameRun())
            {
                run.Play("*760", "X", "*30");
                // 625 idle frames, then the 20-frame fade out
                Assert.InRange(FrameOf(run, "Demo Play") - FrameOf(run, ": Now Loading"), 625, 650);
                Assert.True(run.Printed("Demo Play | ほむら | ……ここは、見滝原 序章。"));
                // the X in the demo's conversation goes back to the title, with the title's help bar
                int back = run.Lines.FindLastIndex(l => l.Contains(": Now Loading"));
                Assert.True(back > run.Lines.FindIndex(l => l.Contains("Demo Play")));
                Assert.All(run.Lines.Skip(back + 1).Where(l => l.Contains(": ")), l => Assert.Contains(TitleHelp, l));
                Assert.Equal(Config.GAMEMODE.TITLE, Config.GMode);
                Assert.False(Config.IsDemo);
                Assert.False(Config.IsMessage);
            }
        }

        [Fact]
        public void IdleCountRestartsOnAKeyAndTheDemoWaitsForItsSwitch()
        {
            // the idle count is cut short: the rules, not the count, are under test here
            using (GameRun run = new GameRun())
            {
                Config.demotimer.timermax = 60;
                run.Play("*40", "X", "*120");
                Assert.InRange(FrameOf(run, "Demo Play") - FrameOf(run, ": Now Loading"), 100, 125);
            }
            using (GameRun run = new GameRun("demo=false"))
            {
                Config.demotimer.timermax = 60;
                run.Play("*150");
                Assert.False(run.Printed("Demo Play"));
                Assert.Equal(Config.GAMEMODE.TITLE, Config.GMode);
                Assert.Equal("", DataSet.mapfilename);
            }
        }

        [Fact]
        public void TitleGridAndTheConversationHelpBarNameTheirKeys()
        {
            using (GameRun run = new GameRun())
            {
                // the title draws its grid column by column under the title help bar; Z on
                // (0,0) asks for the tutorial, whose opening conversation shows the menu help bar
                run.Answer(DialogResult.Yes);
                run.Play(Taps("Z", "*60"));
                Assert.True(run.Printed("help |  | " + TitleHelp + " | 体験版2.2 | Presented by Talberix 2006-2019 | チュートリアル | はじめから | つづきから | デモプレイ(開発中) | キーコンフィグ(開発中) | helpを非表示にする | 公式Twitterにアクセス | おわりにする"));
                Assert.Contains("チュートリアルを始めますか？", run.Asked.Single());
                Assert.True(run.Printed("help |  | ↑↓←→:選択 | Z:決定 | S:スキップ | ESC/X:ポーズ解除 | SPACE:撮影 | ほむら | ここ"));
            }
        }
    }
}

/*
 * Three xUnit tests start the game through GameRun and check its start-up. The first checks the
 * title window's caption, menu entries, help keys and music. The second writes key names to
 * savedata/_keyconfig.txt and checks they come back as Config.KEYNAMES and DX key codes. The third
 * changes a key in KeyConfigWindow and checks the file. Key settings live in static Config arrays,
 * so each test opens its own GameRun in a using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Zensalix.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheTitleMenuAndMusic()
        {
            using (GameRun run = new GameRun())
            {
                run.Play("", "", "", "");
                Assert.Contains("window: 体験版2.2｜マドカズボウ+1～もしも願いがもうひとつ叶うなら～", run.Lines);
                foreach (string entry in new[] { "チュートリアル", "はじめから", "つづきから", "デモプレイ(開発中)", "キーコンフィグ(開発中)", "helpを非表示にする", "公式Twitterにアクセス", "おわりにする", "↑↓←→:選択", "Z:決定", "X:戻る", "♪bgm_title.wav" })
                {
                    Assert.True(run.Printed(entry), entry);
                }
                // The key file exists after nothing but the title frames.
                Assert.True(File.Exists(Path.Combine(run.Dir, "savedata", "_keyconfig.txt")));
            }
        }
    
        [Fact]
        public void KeyFileIsReadBackAndTurnedIntoKeyCodes()
        {
            using (GameRun run = new GameRun())
            {
                // Cloning keeps the default array unchanged while the z and shock entries are
                // edited.
                string[] names = (string[])Config.KEYNAMES_DEF.Clone();
                names[(int)Config.key.z] = "A";
                // A non-key word must still round-trip through the file as plain text.
                names[(int)Config.key.shock] = "false";
                Common.SetFileKeyConfig(names);
                // The file holds one name=value line per key, starting with up.
                Assert.StartsWith("up=↑", File.ReadAllLines(Path.Combine(run.Dir, "savedata", "_keyconfig.txt"))[0]);
                run.Play("");
                Assert.Equal(names, Config.KEYNAMES);
                Assert.Equal(DxLibDLL.DX.KEY_INPUT_A, Config.KEYCODES[(int)Config.key.z]);
                // Keys left at their defaults keep their default codes.
                Assert.Equal(DxLibDLL.DX.KEY_INPUT_LSHIFT, Config.KEYCODES[(int)Config.key.shift]);
                Assert.Equal(DxLibDLL.DX.KEY_INPUT_ESCAPE, Config.KEYCODES[(int)Config.key.escape]);
                // The empty first line and the A on the second give the two RunCommon frames a
                // release and then a press, so the second frame counts A as a hit.
                Console.SetIn(new StringReader("\nA\n"));
                Common.RunCommon();
                DxLibDLL.DX.ScreenFlip();
                Common.RunCommon();
                Assert.True(Common.IsKeyHitZ);      // "A" now reads as Z
            }
        }

        [Fact]
        public void KeyConfigWindowChangesAKeyAndWritesTheFile()
        {
            using (GameRun run = new GameRun())
            {
                run.Play("");
                // The title's handler opens it only past the trial check (Select.cs); constructed here directly.
                KeyConfigWindow window = new KeyConfigWindow();
                ComboBox[] boxes = window.Controls.OfType<ComboBox>().ToArray();
                // There is one combo box per key meaning, in key order, so Config.key indexes
                // them.
                Assert.Equal(Config.KEYMEANS.Length, boxes.Length);
                boxes[(int)Config.key.space].SelectedItem = boxes[(int)Config.key.space].Items.Cast<KVObject>().First(i => i.Key == "P");
                window.Controls.OfType<Button>().Single().PerformClick();
                Assert.True(window.IsClick);
                Assert.Equal("P", Config.KEYNAMES[(int)Config.key.space]);
                Assert.Equal(DxLibDLL.DX.KEY_INPUT_P, Config.KEYCODES[(int)Config.key.space]);
                Assert.Contains("space=P", File.ReadAllLines(Path.Combine(run.Dir, "savedata", "_keyconfig.txt")));
                window.Dispose();
                KeyConfigWindow closed = new KeyConfigWindow();
                closed.Close();
                Assert.True(closed.IsClick);        // closing the window also lets the game go on
            }
        }
    }
}

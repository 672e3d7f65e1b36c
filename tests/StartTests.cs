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
                Assert.True(File.Exists(Path.Combine(run.Dir, "savedata", "_keyconfig.txt")));
            }
        }
    }
}

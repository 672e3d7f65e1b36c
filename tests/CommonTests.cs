/*
 * Checks the Timer count cycle, a tab-separated file round trip through Common.GetFileStrings and
 * Common.SetFileStrings, and Common.GetCalc's evaluation of expressions that use the repeat index
 * j. Each fact stands alone, and the file test removes its temporary file when it ends.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Zensalix.Tests
{
    public class CommonTests
    {
        [Fact]
        public void TimerCountsUpToOneShortOfMaxThenIdles()
        {
            // With a max of 3, the count goes 0 after Start, then 1, then 2, and the third Run
            // reaches 3 and wraps to 0.
            Timer t = new Timer(3);
            t.Run();
            Assert.True(t.IsZero);          // idle
            t.Start();
            Assert.True(t.IsZero);          // Start leaves 0 until the next Run
            t.Run(); Assert.Equal(1, t.timer);
            t.Run(); Assert.Equal(2, t.timer);
            t.Run(); Assert.True(t.IsZero); // back to 0 on reaching timermax
            t.Run(); Assert.True(t.IsZero); // and stays there
            t.StartNotZero();
            Assert.Equal(1, t.timer);
            t.Start();                      // restarts while running
            Assert.True(t.IsZero);
            // Starting at 1 with a max of 4, three Runs go through 2 and 3 and then reach 4, which
            // drops the count to 0.
            Timer hand = new Timer(4) { timer = 1 };
            hand.Run(); hand.Run(); hand.Run();
            Assert.True(hand.IsZero);       // a count set by hand runs down too
            Timer anime = new Timer(0);
            anime.Start(); anime.Run();
            Assert.True(anime.IsZero);
        }

        [Fact]
        public void MapFileReadsAndWritesBackUnchanged()
        {
            string path = Path.GetTempFileName();
            // The text includes an empty line, so the three rows expected below show that
            // GetFileStrings skips blank lines.
            string text = "n\tチュートリアル\tステージ1\nblock\t0+j*200\t-100\t0\t200\t100\t200\t0\t0\t0\t1\n\nv\t300\t0\t0\tu|0|D|map102.txt\n";
            File.WriteAllText(path, text);
            List<string[]> rows = Common.GetFileStrings(path);
            Assert.Equal(3, rows.Count);
            Assert.Equal("u|0|D|map102.txt", rows[2][4]);
            Common.SetFileStrings(path, rows);
            Assert.Equal(rows, Common.GetFileStrings(path));
            // Writing the rows back leaves out the blank line, so the file matches the input with
            // its double newline collapsed.
            Assert.Equal(text.Replace("\n\n", "\n"), File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void CalcEvaluatesTheRepeatIndex()
        {
            Assert.Equal(-150f, Common.GetCalc("-150", 2));
            // With j = 2 the expression is 100 + 2 * 200 = 500.
            Assert.Equal(500f, Common.GetCalc("100+j*200", 2));
            // With j = 3 the result is 1.5, so division is done in floating point, not integer.
            Assert.Equal(1.5f, Common.GetCalc("j/2", 3));
        }
    }
}

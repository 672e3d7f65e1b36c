/*
 * Runs the main loop at about 60 frames per second. After Common.InitProgram, each pass handles
 * window messages, runs one Action frame, waits out the rest of a 16 ms budget and flips the back
 * screen. The loop ends when Config.IsLoop turns false, message handling returns -1, or the user
 * closes the window and confirms. DxLib_End is then called after a 500 ms pause.
 */
using System;
using System.Windows.Forms;
using DxLibDLL;
using System.Diagnostics;

namespace Zensalix
{
    /// <summary>
    /// メインクラス
    /// </summary>
    public class MainProcess
    {
        public Action action;
        public Stopwatch sw;
        public int wait;
        public void Run()
        {
            wait = 0;
            Common.InitProgram();
            action = new Action();
            sw = new Stopwatch();
            sw.Start();
            while (Config.IsLoop)
            {
                if (DX.ProcessMessage() == -1)
                {
                    break;
                }
                action.Run();
                // The stopwatch restarts after each flip, so this counts message handling plus
                // action.Run. Example: 10 ms gives a wait of 6. 20 ms gives -4, which is clamped
                // to 0 below.
                wait = 16 - (int)sw.ElapsedMilliseconds;
                if (Config.IsDebug)
                {
                    if (Help.ishelp)
                    {
                        Common.WriteLine(sw.ElapsedMilliseconds);
                        DX.DrawString(0, 0, string.Format("{0}ms/frame", sw.ElapsedMilliseconds), DX.GetColor(0, 255, 0));
                    }
                }
                if (wait < 0)
                {
                    wait = 0;
                }

                // The && means the exit confirmation shows only after a close request. If the user
                // declines, the loop keeps running.
                if ((DX.GetWindowUserCloseFlag(DX.TRUE) == 1) && (Common.ShowCWExit()))
                {
                    break;
                }

                DX.WaitTimer(wait);
                DX.ScreenFlip();
                sw.Restart();
            }
            DX.WaitTimer(500);
            DX.DxLib_End();
        }
    }
}

/*
 * Entry point: it stores the working directory and the DX archive settings, then either runs a
 * one-shot image combine from command-line arguments or starts the main process.
 */
using System;
using DxLibDLL;

namespace Zensalix {
    public class Program
    {
        public static void Main(string[] args)
        {

            Config.DIRCURRENT = System.Environment.CurrentDirectory + "/";

            // These are set before both the combine branch and MainProcess, so either path uses
            // the same archive settings.
            DX.SetDXArchiveExtension(Config.PSEXT);
            DX.SetDXArchiveKeyString(Config.PS);

            // combine padx1 padx2 pady1 pady2: _in の画像を横一列に連結して _out/output.png へ
            if (args.Length == 5 && args[0] == "combine")
            {
                DataSet.InitSystemData();
                Common.InitDX();
                // Each padding argument goes through int.Parse, which throws on non-numeric text.
                ImageCombine.SetCombine(int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]));
                DX.DxLib_End();
                return;
            }

            new MainProcess().Run();

        }

        private static void Test() {

            DataSet.InitSystemData();
            Common.InitDX();

            int circle = DX.LoadGraph("TestCircle.png");

            DX.DrawCircleGauge(200, 200, 50, circle);

            DX.ScreenFlip();

            DX.WaitKey();

            DX.DxLib_End();   //DXライブラリ終了処理

        }

    }
}

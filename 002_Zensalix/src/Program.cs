using System;
using DxLibDLL;

namespace Zensalix {
    public class Program
    {
        public static void Main(string[] args)
        {

            // Store the working directory first, so later paths resolve against it.
            Config.DIRCURRENT = System.Environment.CurrentDirectory + "/";

            // The archive extension and key must be set before anything loads archived data, or
            // those loads cannot open the encrypted archives.
            DX.SetDXArchiveExtension(Config.PSEXT);
            DX.SetDXArchiveKeyString(Config.PS);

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

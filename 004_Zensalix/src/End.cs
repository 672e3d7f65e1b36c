/*
 * Plays a credit roll two lines at a time. Init chooses one of two credit lists by
 * Config.IsImokon, recreates the 40-size font, clears the action and help flags and starts a timer
 * built with 50. Run is called each frame and moves to the next pair each time the timer reports
 * zero. After the last pair it sets the game mode to title and clears DataSet.mapfilename. In
 * trial mode it also shows lastmessage and turns help back on. Init must come before Run, because
 * rolenames is null until Init fills it.
 */
using DxLibDLL;

namespace Zensalix
{
    public static class End
    {
        private static string[] rolenames;
        private static int idrole;
        private static Timer roletimer = new Timer(50);
        private static bool isend;
        private static int font;

        public static void Init()
        {
            roletimer.Start();
            idrole = 0;
            isend = false;
            // Frees the handle from an earlier Init before making a new one, so repeated credit
            // rolls don't keep adding font handles.
            DX.DeleteFontToHandle(font);
            font = DX.CreateFontToHandle("Meiryo UI", 40, Config.FONTTHICK, DX.DX_FONTTYPE_ANTIALIASING_EDGE_4X4);
            Config.IsAction = false;
            Config.IsHelp = false;
            Config.fadeintimer.Start();

            if (Config.IsImokon) {
                // Each entry pair is a heading then its value, and Draw reads idrole + 1, so each
                // list must have an even length (18 here, 20 in the other list).
                rolenames = new string[]{
                    "オリジナルゲーム作品",
                    Config.TITLE[0],
                    "監督＆画＆脚本＆システム企画",
                    "黒川（兼さぼたーじゅ）",
                    "プログラマー＆グラフィックデザイン",
                    "白石",
                    "楽曲提供",
                    "魔王魂　様",
                    "楽曲提供",
                    "Sample Sound　様",
                    "楽曲提供",
                    "Hiro Tanaka All Rights Reserved.",
                    "DX Library",
                    "Copyright (C) 2001-2019 Ken Suzuki.",
                    "制　作",
                    "サンプル工房",
                    "",
                    "END"
                };
                lastmessage = "完成版は2019年夏までの発表を目指しています。\n";
            }
            else {
                rolenames = new string[]{
                    "二次創作ゲーム作品",
                    Config.TITLE[0],
                    "原作",
                    "『魔法少女まどか☆マギカ』",
                    "監督＆プログラマー＆グラフィックデザイン",
                    "白石",
                    "画＆脚本＆システム検討",
                    "黒川（兼さぼたーじゅ）",
                    "楽曲提供",
                    "魔王魂　様",
                    "楽曲提供",
                    "Music-Note.jp　様",
                    "楽曲提供",
                    "Hiro Tanaka All Rights Reserved.",
                    "DX Library",
                    "Copyright (C) 2001-2019 Ken Suzuki.",
                    "制　作",
                    "サンプル工房",
                    "",
                    "END"
                };
                lastmessage = "完成版は2019年3月中の発表を目指しています。\n";
            }
        }

        /// <summary>
        /// Passed to the closing trial message only when Config.IsTaiken is set.
        /// </summary>
        static string lastmessage;

        public static void Run()
        {
            if (!isend)
            {
                roletimer.Run();
                if (roletimer.IsZero)
                {
                    // Example with 18 entries: idrole steps 0, 2, …, 16. The next step gives 18 >=
                    // 18, so idrole is pulled back to 16, which leaves the final "" and "END" pair
                    // on screen.
                    idrole += 2;
                    if (idrole >= rolenames.Length)
                    {
                        idrole = rolenames.Length - 2;
                        isend = true;
                        Config.GMode = Config.GAMEMODE.TITLE;
                        DataSet.mapfilename = "";
                        if (Config.IsTaiken) {
                            Common.ShowCWTutorialEndTrial(lastmessage);
                            Config.IsHelp = true;
                        }
                    }
                    else
                    {
                        // The timer is restarted only while pairs remain. After the end, isend
                        // stops all further timing.
                        roletimer.Start();
                    }
                }
            }
            // Drawing runs even after isend, so the last pair stays visible until the game mode
            // change takes effect.
            Draw();
        }

        static void Draw()
        {
            DX.ClearDrawScreen();
            DX.DrawStringFToHandle(100, 200, rolenames[idrole], DX.GetColor(255, 255, 255), font);
            if (rolenames[idrole + 1].Length > 10) DX.DrawStringFToHandle(100, 300, rolenames[idrole + 1], DX.GetColor(255, 255, 255), Config.FONT);
            else DX.DrawStringFToHandle(100, 300, rolenames[idrole + 1], DX.GetColor(255, 255, 255), font);
        }
    }
}

/*
 * Keeps a help bar of key hints in an off-screen image 60 px tall at the bottom of the window.
 * SetHelp builds the hint texts for the title, game or end screen from Config.KEYNAMES and the
 * mode flags at call time. Run redraws the image, showing hints whose keys are hit this frame in
 * Config.FONTBOLDCOLOR. Draw copies the image to the window. Init must run first to create the
 * image, and SetHelp must run before Run so helptitles exists. Run and Draw both do nothing unless
 * Config.IsHelp and ishelp are set.
 */
using System;
using DxLibDLL;

namespace Zensalix
{
    public static class Help
    {
        /// <summary>
        /// A second on/off switch next to Config.IsHelp. The main loop also reads it to decide
        /// whether to show debug frame timing.
        /// </summary>
        public static bool ishelp = true;
        static int helpx = 0;
        /// <summary>
        /// With helpx 0 and helpy HEIGHT - 60, the image Init creates spans the full width and the
        /// bottom 60 px.
        /// </summary>
        static int helpy = Config.HEIGHT - 60;
        private static int idhelp { get{return (int)thelp; } }
        static Config.HELPTYPE thelp = Config.HELPTYPE.TITLE;

        static int ghhelp;
        static bool[] iskeyhitspre;
        static string[][] helptitles;

        public static void Init()
        {
            // Created with an alpha channel (TRUE), so unpainted areas stay transparent when Draw
            // copies the image.
            ghhelp = DX.MakeScreen(Config.WIDTH - helpx, Config.HEIGHT - helpy, DX.TRUE);
            // Cleared so the first Run after Init always has no earlier key state to compare
            // against.
            iskeyhitspre = null;
        }

        /// <summary>
        /// Rebuilds the texts for the current type, so a later change to key names or to
        /// Config.IsMami shows up in the bar.
        /// </summary>
        public static void RefreshHelp()
        {
            SetHelp(thelp);
        }

        public static void SetHelp(Config.HELPTYPE th)
        {
            thelp = th;
            switch (thelp)
            {
                case Config.HELPTYPE.TITLE:
                    // Element 0 is a lead text drawn first. Hints start at index 1, and Run pairs
                    // hint i with key flag bools[i - 1], so each list here must match the order of
                    // its flag array in Run.
                    helptitles = new string[][]{
                new string[] { "",
                    string.Format("{0}{1}{2}{3}:選択", Config.KEYNAMES[(int)Config.key.up], Config.KEYNAMES[(int)Config.key.down], Config.KEYNAMES[(int)Config.key.left], Config.KEYNAMES[(int)Config.key.right])
                    ,
                    string.Format("{0}:決定", Config.KEYNAMES[(int)Config.key.z])
                    ,
                    string.Format("{0}:戻る", Config.KEYNAMES[(int)Config.key.x])
                }};
                    break;
                case Config.HELPTYPE.GAME:
                    if (Config.IsImokon) helptitles = new string[][]{
                new string[] { "",
                    "←→:移動",
                    "Z:斬撃",
                    "X:ジャンプ",
                    "shift:姉召喚",
                    "↑↓:開扉",
                    "ESC:ポーズ",
                    "SPACE:撮影"
                }};
                    else
                    {
                        helptitles = new string[][]{
                new string[] { "",
                    string.Format("{0}{1}:移動", Config.KEYNAMES[(int)Config.key.left],Config.KEYNAMES[(int)Config.key.right]),
                    string.Format("{0}:迎撃", Config.KEYNAMES[(int)Config.key.z]),
                    string.Format("{0}:連射", Config.KEYNAMES[(int)Config.key.c]),
                    string.Format("{0}:ジャンプ", Config.KEYNAMES[(int)Config.key.x]),
                    string.Format("{0}:時間停止", Config.KEYNAMES[(int)Config.key.shift]),
                    string.Format("{0}:開扉", Config.KEYNAMES[(int)Config.key.up]),
                    string.Format("{0}:高台移動", Config.KEYNAMES[(int)Config.key.down]),
                    string.Format("{0}:ポーズ", Config.KEYNAMES[(int)Config.key.escape]),
                }};
                        // Index 5 is the shift entry. With Config.IsMami it reads as danmaku
                        // reflect instead of time stop.
                        if (Config.IsMami) helptitles[0][5] = string.Format("{0}:弾幕反射", Config.KEYNAMES[(int)Config.key.shift]);
                        else helptitles[0][5] = string.Format("{0}:時間停止", Config.KEYNAMES[(int)Config.key.shift]);
                    }
                    break;
                case Config.HELPTYPE.END:
                    helptitles = new string[][]{
                new string[] { "",
                    string.Format("{0}{1}{2}{3}:選択", Config.KEYNAMES[(int)Config.key.up], Config.KEYNAMES[(int)Config.key.down], Config.KEYNAMES[(int)Config.key.left], Config.KEYNAMES[(int)Config.key.right])
                    ,
                    string.Format("{0}:決定", Config.KEYNAMES[(int)Config.key.z])
                    ,
                    string.Format("{0}:スキップ", Config.KEYNAMES[(int)Config.key.s])
                    ,
                    string.Format("{0}/{1}:ポーズ解除", Config.KEYNAMES[(int)Config.key.escape], Config.KEYNAMES[(int)Config.key.x]),
                    string.Format("{0}:撮影", Config.KEYNAMES[(int)Config.key.space]),
                }};
                    break;
            }
        }

        public static void Run(int alpha)
        {
            if (!Config.IsHelp) return;
            if (!ishelp) return;

            bool[] bools;
            switch (thelp)
            {
                case Config.HELPTYPE.TITLE:
                    // One flag per hint, in hint order. Direction keys are OR'd into one flag
                    // because they share one hint.
                    bools = new bool[] { Common.IsKeyHitUP | Common.IsKeyHitDOWN | Common.IsKeyHitLEFT | Common.IsKeyHitRIGHT, Common.IsKeyHitZ, Common.IsKeyHitX };
                    break;
                case Config.HELPTYPE.GAME:
                    if (Config.IsImokon)
                    {
                        bools = new bool[] { Common.IsKeyHitLEFT | Common.IsKeyHitRIGHT, Common.IsKeyHitZ, Common.IsKeyHitX, Common.IsKeyHitSHIFT, Common.IsKeyHitUP | Common.IsKeyHitDOWN, Common.IsKeyHitESCAPE, Common.IsKeyHitSPACE };
                    }
                    else bools = new bool[] { Common.IsKeyHitLEFT | Common.IsKeyHitRIGHT, Common.IsKeyHitZ, Common.IsKeyHitC, Common.IsKeyHitX, Common.IsKeyHitSHIFT, Common.IsKeyHitUP, Common.IsKeyHitDOWN, Common.IsKeyHitESCAPE };
                    break;
                case Config.HELPTYPE.END:
                    bools = new bool[] { Common.IsKeyHitUP | Common.IsKeyHitDOWN | Common.IsKeyHitLEFT | Common.IsKeyHitRIGHT, Common.IsKeyHitZ, Common.IsKeyHitS, Common.IsKeyHitESCAPE | Common.IsKeyHitX, Common.IsKeyHitSPACE};
                    break;
                // Any other type leaves the image as it was.
                default:
                    return;
            }

            if (bools.Equals(iskeyhitspre))
                return;
            iskeyhitspre = bools;

            string helptext = helptitles[0][0];
            int blackwide = 0;

            int width;
            int height;
            int linecount;

            // The lead text is measured so the first hint starts after its width plus a 30 px gap.
            DX.GetDrawStringSizeToHandle(out width, out height, out linecount, helptitles[0][0], helptitles[0][0].Length, Config.FONTSUBSUB);


            // Everything until the target is switched back below goes into the help image, not the
            // back screen.
            DX.SetDrawScreen(ghhelp);
            DX.ClearDrawScreen();

            // Demo mode shows only a "Demo Play" banner in the strip and no key hints.
            if (Config.IsDemo)
            {
                DX.DrawBox(0, 20, Config.WIDTH, 60, Config.FONTSUBBACKCOLOR, DX.TRUE);
                DX.DrawStringToHandle(Config.WIDTH / 2 - 60, 32, "Demo Play", Config.FONTSUBCOLOR, Config.FONTSUBSUB, Config.FONTSUBBACKCOLOR);
            }
            else
            {
                // The alpha applies only to the two backing boxes, so the "help" tab and hint text
                // stay fully opaque over a faded background.
                Common.SetAlpha(alpha);
                DX.DrawBox(0, 0, 90, 20, Config.FONTSUBBACKCOLOR, DX.TRUE);
                DX.DrawBox(0, 20, Config.WIDTH, 60, Config.FONTSUBBACKCOLOR, DX.TRUE);
                Common.ResetAlpha();
                DX.DrawStringToHandle(30, 5, "help", Config.FONTSUBCOLOR, Config.FONTSUBSUB, Config.FONTSUBBACKCOLOR);
                DX.DrawStringToHandle(blackwide, 32, helptitles[0][0], Config.FONTSUBCOLOR, Config.FONTSUBSUB, Config.FONTSUBBACKCOLOR);
                blackwide += width + 30;
                for (int i = 1; i < helptitles[0].Length; i++)
                {
                    // A skipped hint also skips the width step, so the hints after it close the
                    // gap.
                    if(!Config.IsForceTStop)
                        if (thelp == Config.HELPTYPE.GAME && i == 5 && !Config.IsImokon) continue;//時間停止が解禁されていない場合時間停止の項目をスキップ(いもこんの5は開扉)
                    uint helpcolor;
                    if (bools[i - 1])
                        helpcolor = Config.FONTBOLDCOLOR;
                    else
                        helpcolor = Config.FONTSUBCOLOR;
                    // Each hint's x position is the running total of earlier widths plus 30 px
                    // gaps.
                    DX.DrawStringToHandle(blackwide, 32, helptitles[0][i], helpcolor, Config.FONTSUBSUB, Config.FONTSUBBACKCOLOR);
                    DX.GetDrawStringSizeToHandle(out width, out height, out linecount, helptitles[0][i], helptitles[0][i].Length, Config.FONTSUBSUB);
                    blackwide += width + 30;
                }
            }

            // Restores the back screen as the target, so later drawing in the frame does not land
            // in the help image.
            DX.SetDrawScreen(DX.DX_SCREEN_BACK);
        }

        public static void Draw()
        {
            if (!ishelp) return;
            if (!Config.IsHelp) return;
            // Copies the image drawn in the last Run, so the bar stays visible even on frames when
            // Run returns early.
            DX.DrawGraph(helpx, helpy, ghhelp, DX.TRUE);
        }
    }
}

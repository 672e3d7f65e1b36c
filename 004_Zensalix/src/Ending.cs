/*
 * Plays the animated ending credits. Each pair of lines is split into characters that fly in from
 * random offsets while spinning and fading in, hold, then fly out and fade before the next pair.
 * InitEnding loads the ending sound, the block graphic and the text, and resets the index and
 * timers. RunEnding is called each frame: when endingtimer1 is 0 it rebuilds per-character
 * positions, velocities and angles, then draws, then moves one step through three phases. The
 * phases are counted by endingtimer1, endingtimer2 and endingtimer3 against their max values. The
 * last pair stays until any key is hit, which sets the game mode to title.
 */
using System;
using DxLibDLL;

namespace Zensalix
{
    public static class Ending
    {
        private static string[] endingrolenames;//エンディング画面のクレジット文字列
        /// <summary>
        /// Stays -1 until InitEnding loads the block graphic drawn under each character.
        /// </summary>
        static int ghendingblock = -1;
        /// <summary>
        /// The upper line sits 40 px above the vertical centre and the lower line at the centre.
        /// Index j of each pair picks its row.
        /// </summary>
        private static int[] endingnameys = { Config.HEIGHT / 2 - 40, Config.HEIGHT / 2 };//エンディング画面のクレジット文字列のY座標（要素数2）
        private static int idendingname;//エンディング画面のクレジット文字列の表示しているidx

        private static int endingnamex;
        private static DX.VECTOR[][] endingrolenamepositions;//エンディング画面のクレジット文字列の座標
        private static DX.VECTOR[][] endingrolenamevelocities;//エンディング画面のクレジット文字列の速度
        private static float[][] endingrolenameradians;//エンディング画面のクレジット文字列の回転
        /// <summary>
        /// With 50: fly-in takes 50 frames, the hold takes 151 (endingtimer2 counts 0 to 150
        /// inclusive), and fly-out takes 50.
        /// </summary>
        static int basetimer = 50;
        private static int endingtimer1;
        private static int endingtimer2;
        private static int endingtimer3;
        private static int endingtimer1max = basetimer;
        private static int endingtimer2max = basetimer * 3;
        private static int endingtimer3max = basetimer;
        private static int endingalpha;

        public static void InitEnding()
        {
            Common.DrawLoad();
            DataSet.musichandle = DataSet.GetSound(4);
            // Read in pairs through idendingname and idendingname + 1, so the list needs an even
            // length. Its 22 entries give 11 pairs, and the last pair starts at index 20.
            endingrolenames = new string[] {
                "二次創作ゲーム作品",
                "「" + Config.TITLE[0] + "」",
                "原　作",
                "「魔法少女まどか☆マギカ」",
                "監督＆プログラマー＆グラフィックデザイン",
                "白石",
                "画　＆　デバッグ",
                "黒川",
                "楽曲提供",
                "魔王魂　様",
                "楽曲提供",
                "Hiro Tanaka All Rights Reserved.",
                "DX Library",
                "Copyright (C) 2001-2018 Ken Suzuki.",
                "制　作",
                "サンプル工房",
                "",
                "END",
                "体験版をプレイいただき、ありがとうございました。",
                "製品版は２０１８年１２月末に発売予定です。",
                "",
                "Zキーを押すとタイトル画面に戻ります。"
            };
            // Takes the first handle of graph set 113 as the block drawn behind every character.
            ghendingblock = DataSet.GetGraph(113)[0];
            idendingname = 0;
            endingtimer1 = 0; endingtimer2 = 0; endingtimer3 = 0;
        }

        public static void RunEnding()
        {
            // 描画対象を裏画面にする
            DX.SetDrawScreen(-2);
            // 裏画面を削除
            DX.ClearDrawScreen();
            // endingtimer1 is 0 only on the first frame of a pair, so the layout and random motion
            // are built once per pair and then reused by all three phases.
            if (endingtimer1 == 0)
            {
                endingrolenamepositions = new DX.VECTOR[2][];
                endingrolenamevelocities = new DX.VECTOR[2][];
                endingrolenameradians = new float[2][];
                for (int j = 0; j < 2; j++)
                {
                    int x = 0;
                    int y = 0;
                    // Centres the whole line: its width in Config.FONT gives the left edge
                    // endingnamex for the first character.
                    Common.GetStringSize(endingrolenames[idendingname + j], Config.FONT, ref x, ref y);
                    endingnamex = (Config.WIDTH - x) / 2;

                    // Arrays are sized by character count. An empty line gets zero-length arrays,
                    // and the continue below skips it, because indexing [0] on an empty line would
                    // throw.
                    DX.RECT[] recttemp = new DX.RECT[endingrolenames[idendingname + j].Length];
                    endingrolenamepositions[j] = new DX.VECTOR[endingrolenames[idendingname + j].Length];
                    endingrolenamevelocities[j] = new DX.VECTOR[endingrolenames[idendingname + j].Length];
                    endingrolenameradians[j] = new float[endingrolenames[idendingname + j].Length];

                    if (endingrolenames[idendingname + j].Length == 0) continue;

                    Common.GetStringSize(endingrolenames[idendingname + j][0].ToString(), Config.FONT, ref x, ref y);
                    recttemp[0] = Common.GetRect(endingnamex, endingnameys[j], x, y);
                    endingrolenamepositions[j][0].x = recttemp[0].left;
                    endingrolenamepositions[j][0].y = recttemp[0].top;
                    // The first character's offset is drawn from GetRand(200) - 100, so it can
                    // start up to about 100 px away on each axis. Later characters use the
                    // narrower ±25 range.
                    endingrolenamevelocities[j][0].x = DX.GetRand(200) - 100;
                    endingrolenamevelocities[j][0].y = DX.GetRand(200) - 100;

                    // Start equals target minus offset, and velocity equals offset /
                    // endingtimer1max. Example: target x 300, offset 80 gives start 220 and
                    // velocity 1.6, so 50 additions land the character at 300.
                    endingrolenamepositions[j][0] = DX.VSub(endingrolenamepositions[j][0], endingrolenamevelocities[j][0]);
                    endingrolenamevelocities[j][0] = DX.VScale(endingrolenamevelocities[j][0], 1.0f / endingtimer1max);
                    // Random starting angle of 0 to 180 degrees, converted to radians.
                    endingrolenameradians[j][0] = (float)(Math.PI / 180.0 * (DX.GetRand(180)));

                    for (int i = 1; i < recttemp.Length; i++)
                    {
                        Common.GetStringSize(endingrolenames[idendingname + j][i].ToString(), Config.FONT, ref x, ref y);
                        // Each later character starts at the right edge of the previous
                        // character's rectangle, so characters keep their measured spacing.
                        recttemp[i] = Common.GetRect(recttemp[i - 1].right, endingnameys[j], x, y);
                        endingrolenamepositions[j][i].x = recttemp[i].left;
                        endingrolenamepositions[j][i].y = recttemp[i].top;
                        endingrolenamevelocities[j][i].x = DX.GetRand(50) - 25;
                        endingrolenamevelocities[j][i].y = DX.GetRand(50) - 25;

                        endingrolenamepositions[j][i] = DX.VSub(endingrolenamepositions[j][i], endingrolenamevelocities[j][i]);
                        endingrolenamevelocities[j][i] = DX.VScale(endingrolenamevelocities[j][i], 1.0f / endingtimer1max);
                        endingrolenameradians[j][i] = (float)(Math.PI / 180.0 * (DX.GetRand(180)));
                    }
                }
            }

            // Draws before this frame's motion is applied, so the first frame of a pair shows the
            // characters at their start positions.
            DrawEnding();

            if (endingtimer1 < endingtimer1max)
            {
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < endingrolenamepositions[i].Length; j++)
                    {
                        endingrolenamepositions[i][j] = DX.VAdd(endingrolenamepositions[i][j], endingrolenamevelocities[i][j]);
                        // Adds 0.2 / 2 / π ≈ 0.0318 rad per frame, about 1.59 rad over the 50
                        // fly-in frames.
                        endingrolenameradians[i][j] += 0.2f / 2 / DX.DX_PI_F;
                    }
                }

                // Fade-in: endingtimer1 0 gives alpha 0, 25 gives 127 and 49 gives 249. The hold
                // phase then sets 255.
                endingalpha = (int)(endingtimer1 * (255.0f / endingtimer1max));

                endingtimer1++;
            }
            else if (endingtimer2 <= endingtimer2max)
            {
                endingtimer2++;
                endingalpha = 255;
            }
            else if (endingtimer3 <= endingtimer3max)
            {
                // The final pair stays on screen until any key is hit. Its timers are reset only by
                // the next InitEnding.
                if (idendingname >= endingrolenames.Length - 2)
                {
                    if (Common.IsKeyHitAny)
                    {
                        Config.GMode = Config.GAMEMODE.TITLE;
                    }
                }
                else
                {
                    for (int i = 0; i < 2; i++)
                    {
                        for (int j = 0; j < endingrolenamepositions[i].Length; j++)
                        {
                            // Moving back out, character j subtracts the velocity of character
                            // Length - 1 - j. Each character therefore leaves along another
                            // character's entry path in reverse order, not its own.
                            endingrolenamepositions[i][j] = DX.VSub(endingrolenamepositions[i][j], endingrolenamevelocities[i][endingrolenamepositions[i].Length - j - 1]);
                            endingrolenameradians[i][j] -= 0.2f / 2 / DX.DX_PI_F;
                        }
                    }

                    // Fade-out: endingtimer3 0 gives 255 and 49 gives 6.
                    endingalpha = 255 - (int)(endingtimer3 * (255.0f / endingtimer3max));

                    endingtimer3++;

                    // After 50 fly-out frames the index moves to the next pair. Resetting
                    // endingtimer1 to 0 makes the next frame rebuild the layout for that pair.
                    if (endingtimer3 >= endingtimer3max)
                    {
                        idendingname += 2;
                        if (idendingname >= endingrolenames.Length)
                        {
                            idendingname = endingrolenames.Length - 2;
                        }
                        else
                        {
                            endingtimer1 = 0;
                            endingtimer2 = 0;
                            endingtimer3 = 0;
                        }
                    }
                }
            }
        }

        private static void DrawEnding()
        {
            // A single alpha covers both the blocks and the text, so the whole pair fades
            // together.
            Common.SetAlpha(endingalpha);
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < endingrolenamepositions[i].Length; j++)
                {
                    // Each block is drawn 10 px right of and below its character's position,
                    // rotated about its (25, 25) point at scale 1 by the character's angle.
                    DX.DrawRotaGraph2F(endingrolenamepositions[i][j].x + 10, endingrolenamepositions[i][j].y + 10, 25, 25, 1, (double)endingrolenameradians[i][j], ghendingblock, DX.TRUE);
                }
            }

            // Text is drawn in a second loop after all blocks, so no block covers a character.
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < endingrolenamepositions[i].Length; j++)
                {
                    DX.DrawStringFToHandle(endingrolenamepositions[i][j].x, endingrolenamepositions[i][j].y,
                        endingrolenames[idendingname + i][j].ToString(), Config.FONTCOLOR, Config.FONTSUB);
                }
            }

            Common.ResetAlpha();
            return;
        }
    }
}

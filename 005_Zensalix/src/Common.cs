using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DxLibDLL;

namespace Zensalix
{
    /// <summary>
    /// 共通処理(初期化・キー入力・ファイル・数値・描画補助・モード切替・確認ウィンドウ)
    /// </summary>
    public static class Common
    {
        #region 初期化

        /// <summary>
        /// プログラム全体の初期化。The order is forced: the system file gives Config.CODE and the
        /// values InitConfig reads, InitConfig needs the library for fonts and builds the final
        /// title, and Action's fields load images through the data sets.
        /// </summary>
        public static void InitProgram()
        {
            DataSet.InitSystemData();
            InitDX();
            Config.InitConfig();
            DX.SetWindowText(Config.TITLE[0]);
            DataSet.InitDataSet();
        }

        /// <summary>
        /// ライブラリの初期化(ウィンドウモード・画面サイズ・裏画面描画)
        /// </summary>
        public static void InitDX()
        {
            DX.ChangeWindowMode(DX.TRUE);
            DX.SetGraphMode(Config.WIDTH, Config.HEIGHT, 32);
            // 閉じるボタンでは終了せず、MainProcessがGetWindowUserCloseFlagで確認する
            DX.SetWindowUserCloseEnableFlag(DX.FALSE);
            if (DX.DxLib_Init() == -1)
            {
                throw new InvalidOperationException("DxLib_Init failed");
            }
            DX.SetDrawScreen(DX.DX_SCREEN_BACK);
        }

        /// <summary>
        /// 1フレームに1回の共通処理。Samples the keys once for the frame, keeping the previous
        /// frame's state for IsPreKeyHit*. A key locked by ClearKey reads as released until it
        /// is let go.
        /// </summary>
        public static void RunCommon()
        {
            for (int i = 0; i < iskeyhits.Length; i++)
            {
                bool ishit = Config.KEYCODES[i] != 0 && DX.CheckHitKey(Config.KEYCODES[i]) == 1;
                if (!ishit)
                {
                    iskeylocks[i] = false;
                }
                iskeyhitspres[i] = iskeyhits[i];
                iskeyhits[i] = ishit && !iskeylocks[i];
            }
        }

        public static void SetClearGC()
        {
            GC.Collect();
        }

        /// <summary>
        /// デバッグ出力
        /// </summary>
        public static void WriteLine(object value)
        {
            Console.WriteLine(value);
        }

        #endregion

        #region キー入力

        private static bool[] iskeyhits = new bool[(int)Config.key.length];      // 今のフレーム
        private static bool[] iskeyhitspres = new bool[(int)Config.key.length];   // 前のフレーム
        private static bool[] iskeylocks = new bool[(int)Config.key.length];      // 離すまで無視

        public static bool IsKeyHitUP { get { return iskeyhits[(int)Config.key.up]; } }
        public static bool IsKeyHitDOWN { get { return iskeyhits[(int)Config.key.down]; } }
        public static bool IsKeyHitLEFT { get { return iskeyhits[(int)Config.key.left]; } }
        public static bool IsKeyHitRIGHT { get { return iskeyhits[(int)Config.key.right]; } }
        public static bool IsKeyHitZ { get { return iskeyhits[(int)Config.key.z]; } }
        public static bool IsKeyHitX { get { return iskeyhits[(int)Config.key.x]; } }
        public static bool IsKeyHitC { get { return iskeyhits[(int)Config.key.c]; } }
        public static bool IsKeyHitS { get { return iskeyhits[(int)Config.key.s]; } }
        public static bool IsKeyHitSHIFT { get { return iskeyhits[(int)Config.key.shift]; } }
        public static bool IsKeyHitESCAPE { get { return iskeyhits[(int)Config.key.escape]; } }
        public static bool IsKeyHitSPACE { get { return iskeyhits[(int)Config.key.space]; } }
        /// <summary>
        /// ゲームで使うキーのどれかが押されている
        /// </summary>
        public static bool IsKeyHitAny { get { return Array.IndexOf(iskeyhits, true) >= 0; } }

        public static bool IsPreKeyHitUP { get { return iskeyhitspres[(int)Config.key.up]; } }
        public static bool IsPreKeyHitDOWN { get { return iskeyhitspres[(int)Config.key.down]; } }
        public static bool IsPreKeyHitLEFT { get { return iskeyhitspres[(int)Config.key.left]; } }
        public static bool IsPreKeyHitRIGHT { get { return iskeyhitspres[(int)Config.key.right]; } }
        public static bool IsPreKeyHitZ { get { return iskeyhitspres[(int)Config.key.z]; } }

        /// <summary>
        /// 入力を捨てる(待ち時間・画面切替)。Every key reads as released, now and for the previous
        /// frame, and a key still held stays ignored until it is let go, so a held key neither acts
        /// on the next screen nor counts as a fresh press.
        /// </summary>
        public static void ClearKey()
        {
            for (int i = 0; i < iskeyhits.Length; i++)
            {
                iskeyhits[i] = false;
                iskeyhitspres[i] = false;
                iskeylocks[i] = true;
            }
        }

        /// <summary>
        /// 表示名からDXライブラリのキー名へ(A-Z, 0-9 はそのまま)
        /// </summary>
        private static readonly Dictionary<string, string> keysymbols = new Dictionary<string, string>
        {
            { "↑", "UP" }, { "→", "RIGHT" }, { "↓", "DOWN" }, { "←", "LEFT" },
            { "shift", "LSHIFT" }, { "ESC", "ESCAPE" }, { "SPACE", "SPACE" }
        };

        /// <summary>
        /// Config.KEYNAMES から Config.KEYCODES を作る。The code is read from DX.KEY_INPUT_&lt;name&gt;; an
        /// unknown name and the shock entry ("true"/"false", not a key) get 0, which no key has.
        /// </summary>
        public static void SetKeyConfig()
        {
            for (int i = 0; i < Config.KEYCODES.Length; i++)
            {
                string name = Config.KEYNAMES[i];
                if (keysymbols.ContainsKey(name))
                {
                    name = keysymbols[name];
                }
                FieldInfo field = typeof(DX).GetField("KEY_INPUT_" + name.ToUpperInvariant());
                Config.KEYCODES[i] = (i == (int)Config.key.shock || field == null) ? 0 : (int)field.GetValue(null);
            }
        }

        /// <summary>
        /// キー設定ファイルの保存。One "name=value" line per entry in Config.key order, e.g. "up=↑",
        /// as Config.InitConfig reads it back.
        /// </summary>
        public static void SetFileKeyConfig(string[] keynames)
        {
            Directory.CreateDirectory(Config.DIRSAVE);
            string[] lines = new string[keynames.Length];
            for (int i = 0; i < keynames.Length; i++)
            {
                lines[i] = ((Config.key)i).ToString() + "=" + keynames[i];
            }
            File.WriteAllLines(Config.DIRSAVE + Config.FILEKEYCONFIG, lines, new UTF8Encoding(false));
        }

        #endregion

        #region ファイル

        /// <summary>
        /// テキストファイルの読込。UTF-8, one string[] of fields per line, fields separated by a
        /// tab (fields themselves hold '|', '/' and '='); blank lines are skipped.
        /// </summary>
        public static List<string[]> GetFileStrings(string path)
        {
            List<string[]> list = new List<string[]>();
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                list.Add(line.Split('\t'));
            }
            return list;
        }

        /// <summary>
        /// システム・メッセージファイルの読込(形式はGetFileStringsと同じ)
        /// </summary>
        public static List<string[]> GetFileStringsSP(string path)
        {
            return GetFileStrings(path);
        }

        /// <summary>
        /// テキストファイルの保存。Writes what GetFileStrings reads: tab-joined lines, UTF-8 without BOM.
        /// </summary>
        public static void SetFileStrings(string path, List<string[]> rows)
        {
            File.WriteAllLines(path, rows.Select(row => string.Join("\t", row)), new UTF8Encoding(false));
        }

        /// <summary>
        /// マップの行がオブジェクト(Config.OTS)の行かどうか
        /// </summary>
        public static bool IsIncludeOT(string tag)
        {
            return Config.OTS.Contains(tag);
        }

        #endregion

        #region 数値

        public static readonly DX.VECTOR VEmpty = new DX.VECTOR();

        public static float GetAbs(float value)
        {
            return Math.Abs(value);
        }

        public static float GetCos(float radian)
        {
            return (float)Math.Cos(radian);
        }

        /// <summary>
        /// a/b の逆正接。Math.Atan2 gives the same for b &gt; 0 and stays defined when b is 0.
        /// </summary>
        public static float GetAtan(float a, float b)
        {
            return (float)Math.Atan2(a, b);
        }

        public static float GetAtan2(float y, float x)
        {
            return (float)Math.Atan2(y, x);
        }

        /// <summary>
        /// a/b の逆正弦。The ratio is clamped to -1..1 so rounding never gives NaN.
        /// </summary>
        public static float GetAsin(float a, float b)
        {
            return (float)Math.Asin(Math.Max(-1f, Math.Min(1f, a / b)));
        }

        /// <summary>
        /// 度からラジアンへ
        /// </summary>
        public static float GetRadian(float degree)
        {
            return degree * DX.PI_F / 180f;
        }

        /// <summary>
        /// min 以上 max 以下の乱数
        /// </summary>
        public static int GetRandom(int min, int max)
        {
            return min + DX.GetRand(max - min);
        }

        /// <summary>
        /// プレイ時間(ミリ秒、1フレーム16)を時・分・秒に分ける
        /// </summary>
        public static void GetTime(ulong time, ref int hours, ref int minutes, ref int seconds)
        {
            hours = (int)Math.Min(time / 3600000, int.MaxValue);
            minutes = (int)(time / 60000 % 60);
            seconds = (int)(time / 1000 % 60);
        }

        /// <summary>
        /// マップの数値欄の値。A field is a number or an expression of the copy index j of a repeated
        /// row, e.g. "100+200*j".
        /// </summary>
        public static float GetCalc(string str, float j)
        {
            float value;
            if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            string expr = str.Replace("j", j.ToString(CultureInfo.InvariantCulture));
            return Convert.ToSingle(new DataTable().Compute(expr, ""), CultureInfo.InvariantCulture);
        }

        #endregion

        #region 描画補助

        private static int alpha = 255;

        /// <summary>
        /// 次に描くもののアルファ値(0-255)。The stand-in library has no blend mode, so only the
        /// value is kept.
        /// </summary>
        public static void SetAlpha(int value)
        {
            alpha = value;
        }

        public static void ResetAlpha()
        {
            alpha = 255;
        }

        public static int GetAlpha()
        {
            return alpha;
        }

        /// <summary>
        /// ロード画面。Skipped once when Config.IsNotLoadScreen is set (cancel back to the title).
        /// </summary>
        public static void DrawLoad()
        {
            if (Config.IsNotLoadScreen)
            {
                Config.IsNotLoadScreen = false;
                return;
            }
            DX.ClearDrawScreen();
            DX.DrawStringToHandle(Config.WIDTH - 200, Config.HEIGHT - 50, "Now Loading...", Config.FONTSUBCOLOR, Config.FONT, Config.FONTSUBBACKCOLOR);
            DX.ScreenFlip();
        }

        private static int[] rainxs;
        private static int[] rainys;

        /// <summary>
        /// 雨の描画。When ismove is true the streaks fall one step this frame (both callers draw
        /// once a frame); false draws them where they are.
        /// </summary>
        public static void DrawRain(bool ismove)
        {
            if (rainxs == null)
            {
                rainxs = new int[60];
                rainys = new int[60];
                for (int i = 0; i < rainxs.Length; i++)
                {
                    rainxs[i] = DX.GetRand(Config.WIDTH + 100);
                    rainys[i] = DX.GetRand(Config.HEIGHT);
                }
            }
            uint color = DX.GetColor(180, 180, 200);
            for (int i = 0; i < rainxs.Length; i++)
            {
                if (ismove)
                {
                    rainxs[i] -= 4;
                    rainys[i] += 24;
                    if (rainys[i] > Config.HEIGHT)
                    {
                        rainxs[i] = DX.GetRand(Config.WIDTH + 100);
                        rainys[i] = -24;
                    }
                }
                DX.DrawLine(rainxs[i], rainys[i], rainxs[i] - 4, rainys[i] + 24, color);
            }
        }

        public static DX.RECT GetRect(int x, int y, int width, int height)
        {
            DX.RECT rect = new DX.RECT();
            rect.left = x;
            rect.top = y;
            rect.right = x + width;
            rect.bottom = y + height;
            return rect;
        }

        /// <summary>
        /// x, y に置いた画像の矩形
        /// </summary>
        public static DX.RECT GetGraphRect(int x, int y, int gh)
        {
            int w, h;
            DX.GetGraphSize(gh, out w, out h);
            return GetRect(x, y, w, h);
        }

        /// <summary>
        /// [0] x, y に置いた画像の矩形、[1] その中央に置いた文字列の矩形
        /// </summary>
        public static DX.RECT[] GetStringRect(int x, int y, string text, int font, int gh)
        {
            DX.RECT[] rects = new DX.RECT[2];
            rects[0] = GetGraphRect(x, y, gh);
            int w = 0, h = 0;
            GetStringSize(text, font, ref w, ref h);
            rects[1] = GetRect(x + (rects[0].right - x - w) / 2, y + (rects[0].bottom - y - h) / 2, w, h);
            return rects;
        }

        public static void GetStringSize(string text, int font, ref int width, ref int height)
        {
            int linecount;
            DX.GetDrawStringSizeToHandle(out width, out height, out linecount, text, text.Length, font);
        }

        /// <summary>
        /// 下端をぼかした立ち絵の複製(呼び出し側が削除する)。The image is copied into a new w x h
        /// screen, its lowest fade pixels in strips of step pixels with falling alpha.
        /// </summary>
        public static int GetGraphAlpha(int w, int h, int fade, int step, int gh)
        {
            int alphapre = alpha;
            int screen = DX.MakeScreen(w, h, DX.TRUE);
            DX.SetDrawScreen(screen);
            int top = Math.Max(0, h - fade);
            DX.DrawRectGraph(0, 0, 0, 0, w, top, gh, DX.TRUE);
            for (int y = top; y < h; y += step)
            {
                SetAlpha(255 * (h - y) / fade);
                DX.DrawRectGraph(0, y, 0, y, w, step, gh, DX.TRUE);
            }
            SetAlpha(alphapre);
            DX.SetDrawScreen(DX.DX_SCREEN_BACK);
            return screen;
        }

        #endregion

        #region モード

        /// <summary>
        /// 決定音(効果音リストに積み、フレームの最後に鳴る)
        /// </summary>
        public static void SetDecide()
        {
            DataSet.SetSEDecide();
        }

        /// <summary>
        /// フェードアウト開始。Started at 1 so the wait begins in this frame (a timer at 0 counts as
        /// idle).
        /// </summary>
        public static void SetFadeOut()
        {
            Config.fadeouttimer.StartNotZero();
        }

        /// <summary>
        /// タイトルへ戻る。Action.Run sees the mode change and runs Select.InitTitle; the map name is
        /// cleared or the title would go straight back into play, and the demo count restarts, as a
        /// stage leaves it at 0 (due) and the pause, record and game-over screens would start the demo.
        /// </summary>
        public static void SetModeTitle()
        {
            Config.GMode = Config.GAMEMODE.TITLE;
            DataSet.mapfilename = "";
            Config.demotimer.StartNotZero();
            Config.IsDemo = false;
            Config.IsMessage = false;
            Config.IsPause = false;
            Config.IsRecord = false;
            Config.IsGameover = false;
        }

        /// <summary>
        /// 体験版チュートリアル終了時にタイトルへ
        /// </summary>
        public static void SetTitle()
        {
            SetModeTitle();
        }

        /// <summary>
        /// デモプレイ開始(システム設定の demo が true のときのみ)。The opening map is played with
        /// IsDemo set: messages advance by themselves, nothing is saved, and any key returns to the
        /// title.
        /// </summary>
        public static void SetModeDemo()
        {
            if (!Config.IsDemoSet)
            {
                return;
            }
            Config.IsDemo = true;
            Config.IsMami = false;
            Config.IsTurorial = false;
            DataSet.mapfilename = Config.FILESTART;
            SetFadeOut();
        }

        /// <summary>
        /// マウスカーソルの表示切替
        /// </summary>
        public static void SetCursor(bool isshow)
        {
            DX.SetMouseDispFlag(isshow ? DX.TRUE : DX.FALSE);
            Config.IsShowCursor = isshow;
        }

        /// <summary>
        /// 被ダメージ時の振動要求。Config.IsShock is the request Action.Run turns into a vibration at
        /// the end of the frame; it is raised only when vibration is on in the key settings.
        /// </summary>
        public static void SetShock()
        {
            if (Config.KEYNAMES[(int)Config.key.shock] == "true")
            {
                Config.IsShock = true;
            }
        }

        #endregion

        #region 確認ウィンドウ

        /// <summary>
        /// 確認ウィンドウ。isyesno: true for Yes/No, false for an OK notice. True when Yes or OK.
        /// </summary>
        public static bool ShowConfirmWindow(string title, string text, bool isyesno)
        {
            return ShowWindow(title, text, isyesno ? MessageBoxButtons.YesNo : MessageBoxButtons.OK);
        }

        public static bool ShowCWExit()
        {
            return ShowYesNo("ゲームを終了しますか？");
        }

        public static bool ShowCWTutorial()
        {
            return ShowYesNo("チュートリアルを始めますか？");
        }

        public static bool ShowCWStart()
        {
            return ShowYesNo("はじめからゲームを始めますか？");
        }

        public static bool ShowCWStartMami()
        {
            return ShowYesNo("マミでゲームを始めますか？");
        }

        public static bool ShowCWWeb()
        {
            return ShowYesNo("公式Twitterをブラウザで開きますか？");
        }

        public static bool ShowCWToStart()
        {
            return ShowYesNo("タイトル画面に戻りますか？\nステージ開始時のオートセーブからつづきを遊べます。");
        }

        public static bool ShowCWToStartTrial()
        {
            return ShowYesNo("タイトル画面に戻りますか？\n体験版では進行状況は保存されません。");
        }

        public static bool ShowCWSelectSaveData(int slot)
        {
            return ShowYesNo(string.Format("データ{0}に記録してゲームを始めますか？\nすでにあるデータは上書きされます。", slot + 1));
        }

        public static bool ShowCWSelectLoadData(int slot)
        {
            return ShowYesNo(string.Format("データ{0}をロードしてつづきから始めますか？", slot + 1));
        }

        public static void ShowCWStartTrialIm()
        {
            ShowOK("体験版です。ゲームの進行状況は保存されません。");
        }

        public static void ShowCWLimitStart()
        {
            ShowOK("体験版では「はじめから」は選べません。\nチュートリアルをお楽しみください。");
        }

        public static void ShowCWLimitContinue()
        {
            ShowOK("体験版では「つづきから」は選べません。");
        }

        public static void ShowCWLimitKey()
        {
            ShowOK("体験版ではキーコンフィグはできません。");
        }

        public static void ShowCWLimitDemo()
        {
            ShowOK("体験版ではデモプレイはできません。");
        }

        public static void ShowCWLimitFuture()
        {
            ShowOK("この機能は今後のバージョンで追加される予定です。");
        }

        /// <summary>
        /// 体験版の終わり。text is an extra line from the caller (may be "").
        /// </summary>
        public static void ShowCWTutorialEndTrial(string text)
        {
            ShowOK("体験版はここまでです。プレイしていただきありがとうございました！\n" + text);
        }

        private static bool ShowYesNo(string text)
        {
            return ShowWindow(Config.TITLE[0], text, MessageBoxButtons.YesNo);
        }

        private static void ShowOK(string text)
        {
            ShowWindow(Config.TITLE[0], text, MessageBoxButtons.OK);
        }

        /// <summary>
        /// すべての確認ウィンドウはここを通る(MessageBox.Show はここだけ)。The cursor is shown while
        /// the box is open and put back as it was.
        /// </summary>
        private static bool ShowWindow(string caption, string text, MessageBoxButtons buttons)
        {
            bool iscursor = Config.IsShowCursor;
            SetCursor(true);
            DialogResult result = MessageBox.Show(text, caption, buttons);
            SetCursor(iscursor);
            return result == DialogResult.Yes || result == DialogResult.OK;
        }

        #endregion
    }
}

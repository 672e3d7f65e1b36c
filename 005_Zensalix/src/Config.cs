/*
 * Global settings and shared state for the game, all held as static members of one class so every
 * part of the program reads and writes the same values. Most fields start with plain defaults;
 * InitConfig then builds fonts, colours, the default material and a base quad through the DX
 * library, reads system values and the saved key file, and fills the list of object type names.
 * InitConfig must run after the DX library is set up and the system values can be read, because it
 * calls both. Folder paths are worked out on each read from DIRCURRENT.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DxLibDLL;

namespace Zensalix
{
    /// <summary>
    /// Nothing here is per-instance; changing a field changes it for every caller at once.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// No value is set here or in InitConfig, so it stays null until some other code assigns
        /// it.
        /// </summary>
        public static string LANGUAGE;
        public const string LANGNAME_JA = "ja-JP";
        public const string LANGNAME_EN = "en-US";
        public const string LANGNAME_CN = "zh-CN";
        public const string LANGNAME_TW = "zh-TW";

        public enum LANGAGEMODE
        {
            ja,
            en,
            cn,
            tw
        }
        public static LANGAGEMODE LANGMODE = LANGAGEMODE.ja;
        public enum GAMEMODE
        {
            TITLE,
            START,
            ACTION,
            END,
            EXIT,
            none
        }

        /// <summary>
        /// An int, kept beside the GAMEMODE field GMode, which holds the mode as an enum.
        /// </summary>
        public static int MODE = 0;
        public enum HELPTYPE
        {
            TITLE,
            GAME,
            END
        }

        public static int MODEPRE = 0;
        public const string COPYRRIGHT = "Presented by Example Studio 2006-2019";
        public const string URL = "https://social.example/examplestudio";
        public static GAMEMODE GMode = GAMEMODE.TITLE;
        public static GAMEMODE GModePre = GAMEMODE.none;

        public static bool IsLoop = true;
        public static bool IsDebug = false;
        public static bool IsInitedGame = false;
        public static bool IsDemo = false;
        public static bool IsDemoSet = false;
        public static bool IsCameraActor = false;

        public static bool IsSound = true;
        public static bool IsSoundE = true;
        public static bool IsShock = false;
        public static bool IsShowCursor = true;
        public static bool IsImokon = false;
        public static bool IsImokonNot = true;
        public static bool IsCAttack = true;
        public static bool IsNotLoadScreen = false;

        public static bool IsStart = false;
        public static bool IsMami = false;
        public static bool IsStatus = true;

        public enum SELECTMODE
        {
            Title,
            Pause,
            Record,
            Gameover,
            LoadSave,
            none = -1
        }
        public static bool IsSelect = false;
        public static bool IsSelectPre = false;
        public static bool IsAction = false;
        public static bool IsPause = false;
        public static bool IsRecord = false;
        public static bool IsGameover = false;
        public static bool IsContinue = false;
        public static bool IsTimeStop = false;
        public static bool IsDark = true;
        public static bool IsDecoAlpha = false;
        public static bool IsRibon = false;

        public static bool IsMessageAndAction = false;
        public static bool IsMessage = false;
        public static bool IsMessagePre = false;
        public static bool IsMessageSkipForce = false;
        /// <summary>
        /// True if the forced flag is set, if Common reports the skip key as hit, or if IsMami is
        /// on, so any one of these skips messages.
        /// </summary>
        public static bool IsMessageSkip { get { return IsMessageSkipForce || Common.IsKeyHitS || IsMami; } }

        /// <summary>
        /// Setting false only clears the stored flag; while IsMami is true the getter still returns
        /// true.
        /// </summary>
        public static bool IsForceTStop { get { return isforcetimestop || IsMami; } set { isforcetimestop = value; } }
        private static bool isforcetimestop = false;

        public static bool IsRain = false;
        public static bool IsNoELife = false;
        public static bool IsNoLockOn = false;
        public static bool IsHelp = true;

        public static bool IsInitAction = false;

        public static bool IsTurorial = false;

        public static bool IsTaiken = true;
        public static string RELEASEVERSION = "Ver.0.41";
        public static string TAIKENSUBTITLE = "体験版2.2";

        public static int IdSaveData = 0;
        public static int IdPlayer = 0;

        public static bool IsScreenShot = false;
        public static int ScreenShotCount = 0;
        public static int ScreenShotCountMax = 300;

        public static bool IsForceChangeMap = false;

        public static string HEROINENAME = "ほむら";
        public static string MagicName = "時間停止";
        public static string MagicName2 = "弾幕反射";
        public static string PS = "PLACEHOLDER_PASSWORD";
        public static string PSEXT = "csbd";
        public static string CODE = "";

        /// <summary>
        /// The members map in order to the entries of the three key arrays below, and length (12)
        /// is the count used to size KEYCODES.
        /// </summary>
        public enum key
        {
            up,
            right,
            down,
            left,
            z,
            x,
            c,
            s,
            shift,
            escape,
            space,
            shock,
            length
        };
        /// <summary>
        /// The last entry is not a key but the vibration setting, read back as the text "true" to
        /// set IsShock.
        /// </summary>
        public static string[] KEYNAMES_DEF = {"↑", "→", "↓", "←", "Z","X","C","S", "shift","ESC", "SPACE","true"};
        /// <summary>
        /// A copy, so changes to KEYNAMES leave the defaults intact for rewriting the key file.
        /// </summary>
        public static string[] KEYNAMES = (string[])KEYNAMES_DEF.Clone();
        public static string[] KEYMEANS = { "開扉", "右移動", "高台移動", "左移動", "迎撃／会話進行","ジャンプ／キャンセル", "連射", "会話スキップ", "時間停止","ポーズ","撮影","振動" };

        /// <summary>
        /// Filled elsewhere, by Common.SetKeyConfig, which InitConfig calls after KEYNAMES is
        /// final.
        /// </summary>
        public static int[] KEYCODES = new int[(int)key.length];
        /// <summary>
        /// DrawGraph の透過フラグ
        /// </summary>
        public const int TRANS = DX.TRUE;


        public enum CUBETYPE
        {
            block,
            deco,
            model
        }

        public static string SUBTITLE = "";
        public static string[] TITLE = { "マドカズボウ+1～もしも願いがもうひとつ叶うなら～"};
        public static int WIDTH = 960;
        public static int HEIGHT = 540;
        public const int TIMER = 16;
        public const int WAITTIMER = 50;
        public const int WAITCONFIRMTIMER = 20;
        /// <summary>
        /// 20 × 9 = 180.
        /// </summary>
        public const int WAITAUTOMESSAGETIMER = WAITCONFIRMTIMER * 9;


        /// <summary>
        /// FADE is a const, so the value is ready here even though it is declared a few lines
        /// below.
        /// </summary>
        public static Timer fadeintimer = new Timer(FADE);
        public static Timer fadeouttimer = new Timer(FADE);
        public const int FADE = 20;
        public static Timer demotimer = new Timer(625);
        public static Timer keytimer = new Timer(TIMER);

        public const int TIMESTOPHISTORYNUM = 5;

        public const int CAMERAHISTORYNUM = 20;
        public static int CameraHistoryNum = 20;

        public const float CAMERAVIEWLENGTH = 3000f;
        public const float CAMERAFOGLENGTH = 7500.0f;
        public static float CAMERAWIDTH = -500.0f;
        public static float CAMERAHEIGHT = 200.0f;
        public static float CAMERALENGTH = -800.0f;

        public static uint COLBLACK = 0;
        public static int COLBLACKVALUE = 30;

        public static string FILETUTORIAL = "tutorial1.txt";
        public static string FILESTART = "opening1.txt";
        public const string FILESAVE = "_savedata";
        public const string FILEKEYCONFIG = "_keyconfig.txt";
        public const string FILESYSTEMDB = "_systemdb.txt";
        public const string FILEIMAGEDB = "_imagedb.txt";
        public const string FILEIMAGECUBEDB = "_imagecubedb.txt";
        public const string FILEMODELDB = "_modeldb.txt";
        public const string FILESOUNDDB = "_sounddb.txt";
        public const string FILEPATTERNDB = "_patterndb.txt";
        public const string FILEENEMYDB = "_enemydb.txt";
        public const string FILETIPSDB = "_tipsdb.txt";
        public const string FILEISMAMI = "_mamigo.txt";
        public const string FILEISIMO = "_im.txt";

        public const string FONTNAME = "Meiryo UI";
        public static int FONT = 0;
        public static int FONTSUB = 0;
        public static int FONTSUBSUB = 0;
        public static int FONTSUBSUB2 = 0;
        public static int FONTGAMEOVER = 0;
        public const int FONTSIZE = 20;
        public static uint FONTCOLOR = 0;
        public static uint FONTSUBCOLOR = 0;
        public static uint FONTSUBBACKCOLOR = 0;
        public static uint FONTBOLDCOLOR = 0;
        public static uint FONTEDGECOLOR = 0;
        public static uint FONTDISABLEDCOLOR = 0;
        public static int FONTTHICK = 12;

        public static uint WINDOWCOLOR = 0;
        public const int WINDOWALPHA = 150;
        public static uint CUBECOLOR = 0;

        public static string DIRCURRENT;
        private const string DirImage = @"./image/";
        private const string DirSound = @"./sound/";
        private const string DirMap = @"./map/";
        private const string DirMessage = @"./message/";
        private const string DirPattern = @"./pattern/";
        private const string DirDb = @"./db/";
        private const string DirCap = @"./capture/";
        private const string DirModel = @"./model/";
        private const string DirSave = @"./savedata/";

        /// <summary>
        /// Joined on every read, so a later change to DIRCURRENT moves every folder; if DIRCURRENT
        /// is null the concatenation treats it as empty and gives "./image/" alone.
        /// </summary>
        public static string DIRIMAGE { get { return DIRCURRENT + DirImage; } }
        public static string DIRSOUND { get { return DIRCURRENT + DirSound; } }
        public static string DIRMAP { get { return DIRCURRENT + DirMap; } }
        public static string DIRMESSAGE { get { return DIRCURRENT + DirMessage; } }
        public static string DIRPATTERN { get { return DIRCURRENT + DirPattern; } }
        public static string DIRDB { get { return DIRCURRENT + DirDb; } }
        public static string DIRCAP { get { return DIRCURRENT + DirCap; } }
        public static string DIRMODEL { get { return DIRCURRENT + DirModel; } }
        public static string DIRSAVE { get { return DIRCURRENT + DirSave; } }

        /// <summary>
        /// For example, id 3 gives DIRSAVE + "_savedata3.txt".
        /// </summary>
        public static string GetSaveFilePath(int id)
        {
            return DIRSAVE + FILESAVE + id.ToString() + ".txt";
        }

        public const float PI = 3.1415926f;

        public static uint BLACK = 0;
        public static uint RED = 0;
        public static uint PINK = 0;
        public static uint PURPLE = 0;
        public static uint GREEN = 0;
        public static uint BLUE = 0;
        public static uint YELLOW = 0;
        public static uint ORANGE = 0;
        public static uint WRED = 0;
        public static uint GRAY = 0;
        public static uint GRAYLIGHT = 0;
        public static uint WHITE = 0;

        /// <summary>
        /// Six texture coordinates, two triangles that together cover the unit square, sharing the
        /// diagonal from (1,1) to (0,0); only x and y are used, as u and v.
        /// </summary>
        public static DX.VECTOR[] UV = { DX.VGet(0, 1, 0), DX.VGet(1, 1, 0), DX.VGet(0, 0, 0),//1
                                DX.VGet(1, 1, 0), DX.VGet(0, 0, 0), DX.VGet(1, 0, 0)//2
        };
        public static DX.VERTEX3D[] VERTEXBASE;
        private static DX.MATERIALPARAM material;

        /// <summary>
        /// Colours are taken from the DX library, so calling this before it is ready gives
        /// meaningless handles and values; the font and colour branches read IsImokon as it stands
        /// on entry, and IsImokon is only updated from the "code" value further down.
        /// </summary>
        public static void InitConfig()
        {
            COLBLACK = DX.GetColor(COLBLACKVALUE, COLBLACKVALUE, COLBLACKVALUE);
            if (IsImokon)
            {
                FONT = DX.CreateFontToHandle(FONTNAME, FONTSIZE, FONTTHICK, 19);
            }
            else
            {
                // The changed thickness carries into every font created after this branch, not
                // just the main one.
                FONTTHICK = 6;
                FONT = DX.CreateFontToHandle(FONTNAME, FONTSIZE, FONTTHICK, 34);
            }
            FONTSUB = DX.CreateFontToHandle(FONTNAME, FONTSIZE, FONTTHICK, 2);
            // The size given is TIMER, which is 16.
            FONTSUBSUB = DX.CreateFontToHandle(FONTNAME, TIMER, FONTTHICK, 0);
            FONTSUBSUB2 = DX.CreateFontToHandle(FONTNAME, 14, FONTTHICK, 19);
            FONTGAMEOVER = DX.CreateFontToHandle(FONTNAME, 22, FONTTHICK, 19);
            FONTSUBCOLOR = DX.GetColor(255, 255, 255);
            FONTSUBBACKCOLOR = DX.GetColor(0, 0, 0);

            if (IsImokon)
            {
                FONTCOLOR = DX.GetColor(255, 255, 255);
                FONTEDGECOLOR = DX.GetColor(0, 0, 0);
                RED = DX.GetColor(255, 0, 0);
            }
            else
            {
                FONTCOLOR = DX.GetColor(0, 0, 0);
                FONTEDGECOLOR = DX.GetColor(255, 255, 255);
                RED = DX.GetColor(192, 0, 0);
            }
            FONTBOLDCOLOR = RED;
            FONTDISABLEDCOLOR = DX.GetColor(100, 100, 100);
            WINDOWCOLOR = DX.GetColor(0, 0, 0);
            CUBECOLOR = DX.GetColor(100, 100, 100);
            WHITE = DX.GetColor(255, 255, 255);
            BLACK = DX.GetColor(0, 0, 0);
            PINK = DX.GetColor(255, 200, 220);
            GREEN = DX.GetColor(50, 255, 50);
            BLUE = DX.GetColor(0, 0, 255);
            PURPLE = DX.GetColor(255, 0, 255);
            YELLOW = DX.GetColor(255, 255, 0);
            ORANGE = DX.GetColor(233, 163, 38);
            WRED = DX.GetColor(200, 30, 70);
            GRAY = DX.GetColor(20, 20, 20);
            GRAYLIGHT = DX.GetColor(100, 100, 100);

            // Passed to the library as the current material for later 3D drawing; only the diffuse
            // value is mid grey and emissive is full white.
            material.Specular = DX.GetColorF(0.0f, 0.0f, 0.0f, 1.0f);
            material.Emissive = DX.GetColorF(1.0f, 1.0f, 1.0f, 1.0f);
            material.Ambient = DX.GetColorF(0.0f, 0.0f, 0.0f, 1.0f);
            material.Diffuse = DX.GetColorF(0.5f, 0.5f, 0.5f, 1.0f);
            material.Power = 20.0f;
            DX.SetMaterialParam(material);

            // With wrap mode, texture coordinates outside 0–1 repeat the texture rather than
            // clamping.
            DX.SetTextureAddressModeUV(DX.DX_TEXADDRESS_WRAP, DX.DX_TEXADDRESS_WRAP);

            // One vertex per UV entry; positions are left at their defaults, and only texture
            // coordinates, normal and colours are filled.
            VERTEXBASE = new DX.VERTEX3D[UV.Length];
            for (int i = 0; i < VERTEXBASE.Length; i++)
            {
                DX.VERTEX3D Vertex = new DX.VERTEX3D();
                Vertex.u = UV[i].x;
                Vertex.v = UV[i].y;

                //	法線の設定
                Vertex.norm = DX.VGet(0.0f, 0.0f, -1.0f);

                // ディフューズカラー・スペキュラカラーの設定
                Vertex.dif = DX.GetColorU8(0, 0, 0, 255);
                Vertex.spc = DX.GetColorU8(0, 0, 0, 255);
                VERTEXBASE[i] = Vertex;
            }
            // When the code is "im", IsImokon turns on and the code becomes "im_", a prefix for
            // the tutorial and opening file names; with any other code that text is used as the
            // prefix unchanged, so an empty code adds nothing.
            CODE = DataSet.GetSystemValue("code");
            IsImokon = CODE == "im";
            if (IsImokon)
            {
                TITLE[0] = DataSet.GetSystemValue("title");
                CODE += "_";
            }
            // In trial mode the trial subtitle goes before the title; otherwise the version string
            // goes after it.
            if (IsTaiken)
            {
                TITLE[0] = TAIKENSUBTITLE + "｜" + TITLE[0];
            }
            else
            {
                TITLE[0] = TITLE[0] + " " + RELEASEVERSION;
            }
            IsDebug = (DataSet.GetSystemValue("debug") == "true");
            if (IsDebug)
            {
                TITLE[0] = "デバッグモード｜" + TITLE[0];
            }

            // A tutorial name given in the system values replaces the default whole, with no
            // prefix; otherwise the prefix is added, e.g. "im_tutorial1.txt".
            string tutorial = DataSet.GetSystemValue("tutorial");
            if (tutorial != "")
            {
                FILETUTORIAL = tutorial;
            }
            else
            {
                FILETUTORIAL = CODE + FILETUTORIAL;
            }
            // The prefix is applied first and a "start" value then overwrites the name entirely,
            // so a given start file is also used without the prefix.
            FILESTART = CODE + FILESTART;
            string start = DataSet.GetSystemValue("start");
            if (start != "")
            {
                FILESTART = start;
            }

            HEROINENAME = DataSet.GetSystemValue("hname");
            // Each flag is on only when the value is exactly "true"; any other text, including an
            // empty one, turns it off.
            IsCAttack = DataSet.GetSystemValue("cattack") == "true";
            IsSound = DataSet.GetSystemValue("sound") == "true";
            IsSoundE = DataSet.GetSystemValue("sounde") == "true";
            IsDemoSet = DataSet.GetSystemValue("demo") == "true";
            if (File.Exists(DIRSAVE + FILEKEYCONFIG))
            {
                // One row per key, in KEYNAMES order; the text after the first '=' in each row's
                // first field becomes the name, so the file needs at least as many rows as keys
                // and each must contain '='.
                List<string[]> configs = Common.GetFileStrings(DIRSAVE + FILEKEYCONFIG);
                for (int i = 0; i < KEYNAMES.Length; i++)
                {
                    KEYNAMES[i] = configs[i][0].Split(new char[] { '=' })[1];
                }
                // The last row carries the vibration setting, as in the defaults.
                IsShock = KEYNAMES[KEYNAMES.Length-1] == "true";
            }
            else
            {
                // With no key file, the defaults are written out so the next start finds one, and
                // the shock setting is taken from them as it would be read back.
                Common.SetFileKeyConfig(KEYNAMES_DEF);
                IsShock = KEYNAMES_DEF[KEYNAMES_DEF.Length-1] == "true";
            }
            // Runs after both branches, so KEYCODES is always built from the names just settled.
            Common.SetKeyConfig();

            // A new list is made on each call, so calling InitConfig again does not add
            // duplicates.
            OTS = new List<string>();
            OTS.Add(OTplayer);
            OTS.Add(OTEnemy);
            // "Enemy" and "enemy" differ only in case and are stored as two entries.
            OTS.Add(OTenemy);
            OTS.Add(OTevt);
            OTS.Add(OTblock);
            OTS.Add(OTblockj);
            OTS.Add(OTdeco);
            OTS.Add(OTdbco);
            OTS.Add(OTobs);
        }
        //オブジェクトの名称

        public const string OTplayer = "player";
        public const string OTEnemy = "Enemy";
        public const string OTenemy = "enemy";
        public const string OTevt = "v";
        public const string OTblock = "block";
        public const string OTblockj = "blockj";
        public const string OTdeco = "deco";
        public const string OTdbco = "dbco";
        public const string OTobs = "obs";

        /// <summary>
        /// Holds the nine names above in the order added in InitConfig; null until InitConfig runs.
        /// </summary>
        public static List<string> OTS;
    }
}

/*
 * Runs the game's menu screens (title, pause, stage clear, game over and the save/load slot list)
 * as one static state machine that the main loop drives each frame through Run for input and Draw
 * for rendering. An Init* method selects a mode by setting selectmode, filling the shared grids
 * selectstrs, isselects and selectidtitles, and building the layout rectangles. It does this after
 * InitCommon has reset the cursor on a 1x1 grid. Run waits on the shared key timer, then hands the
 * key to the mode's Run* handler, which either moves the wrapping grid cursor or acts on the
 * chosen cell. Draw paints the mode's background, the labels and an animated cursor icon. Init
 * must run once first, after DataSet has created the graphic handles.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using DxLibDLL;

namespace Zensalix
{
    public static class Select
    {
        /// <summary>
        /// Action bound to a title-menu cell. RunTitle dispatches on it, and values with no case
        /// there, such as release and none, do nothing when chosen.
        /// </summary>
        public enum IDTITLE
        {
            tutorial,
            start,
            conti,
            help,
            twitter,
            exit,
            mami,
            english,
            demo,
            key,
            release,
            none
        }

        /// <summary>
        /// True only until the first Run call, which pauses 500 ms once and then clears it.
        /// </summary>
        private static bool isstartprogram = true;

        /// <summary>
        /// Current menu mode. Run and Draw switch on it, and each Init* method except InitCommon
        /// sets it.
        /// </summary>
        public static Config.SELECTMODE selectmode;

        /// <summary>
        /// Graphic handles are -1 until Init copies them from DataSet. ghpause is the exception:
        /// SetGauss creates it here, and it is deleted before each replacement.
        /// </summary>
        static int ghtitlechara1 = -1;
        static int ghtitlechara2 = -1;
        static int ghtitle = -1;
        static int ghtitleback1 = -1;
        static int ghtitleback2 = -1;
        static int ghtitledeco = -1;
        static int ghpause = -1;
        static int ghgameover = -1;
        static int ghselect = -1;
        static int ghwindow = -1;

        //data
        private static Data[] datas;

        //title
        static bool isdeco;

        //select
        static bool isselectwindow;
        /// <summary>
        /// Backing fields for the cursor's first grid index (column) and second index (row). Write
        /// through idselectx and idselecty so that wrapping and blank-skipping apply.
        /// </summary>
        static int idselect_x = 0;
        static int idselect_y = 0;

        /// <summary>
        /// Flat cursor index, equal to selectstrs.GetLength(1) * column + row. This is the same
        /// order in which InitTitle and Draw fill and read selectrects. Example on the 2x4 title
        /// grid: idselect 5 gives column 5 / 4 = 1 and row 5 % 4 = 1.
        /// </summary>
        static int idselect
        {
            get { return selectstrs.GetLength(1) * idselectx + idselecty; }
            set
            {
                // The column is assigned first, so the column setter checks for blank labels
                // against the old row. For a negative value on the 1x3 pause grid, -1 / 3
                // truncates to column 0 and -1 % 3 gives row -1, which the row setter wraps to 2.
                idselectx = value / selectstrs.GetLength(1);
                idselecty = value % selectstrs.GetLength(1);
            }
        }

        /// <summary>
        /// Column part of the cursor, validated on every write.
        /// </summary>
        static int idselectx
        {
            get { return idselect_x; }
            set
            {
                // With a single column the value is pinned to 0. Otherwise an out-of-range value
                // wraps to the other end, and cells whose label is the empty string are skipped.
                // The direction of the skip is taken from comparing the new value with the current
                // one.
                if (selectstrs.GetLength(0) <= 1)
                {
                    value = 0;
                }
                else
                {
                    var isplus = value > idselect_x;
                    while (true)
                    {
                        if (value >= selectstrs.GetLength(0))
                        {
                            value = 0;
                        }
                        if (value < 0)
                        {
                            value = selectstrs.GetLength(0) - 1;
                        }

                        if (selectstrs[value, idselecty] != "") break;
                        if (isplus)
                            value++;
                        else
                            value--;
                    }
                }

                idselect_x = value;
            }
        }

        /// <summary>
        /// Row part of the cursor, handled the same way as idselectx but along the second grid
        /// index, checking for blank labels in the current column.
        /// </summary>
        static int idselecty
        {
            get { return idselect_y; }
            set
            {
                // With a single row the value is pinned to 0. Otherwise the row wraps, so 4
                // becomes 0 on a four-row grid, and blank labels are stepped past in the direction
                // of travel.
                if (selectstrs.GetLength(1) <= 1)
                {
                    value = 0;
                }
                else
                {
                    var isplus = value > idselect_y;
                    while (true)
                    {
                        if (value >= selectstrs.GetLength(1))
                        {
                            value = 0;
                        }
                        if (value < 0)
                        {
                            value = selectstrs.GetLength(1) - 1;
                        }

                        if (selectstrs[idselectx, value] != "") break;
                        if (isplus)
                            value++;
                        else
                            value--;
                    }
                }

                idselect_y = value;
            }
        }

        /// <summary>
        /// Length of the grid's first index, which is the number of columns on the title screen.
        /// </summary>
        static int titlemenurows
        {
            get { return selectstrs.GetLength(0); }
        }

        /// <summary>
        /// Total cell count. Run wraps idselect into 0..selectnum-1 with it, and InitTitle sizes
        /// selectrects from it.
        /// </summary>
        static int selectnum
        {
            get { return selectstrs.Length; }
        }

        /// <summary>
        /// True only while the save/load slot list is the active mode.
        /// </summary>
        public static bool isnotdemo
        {
            get { return selectmode == Config.SELECTMODE.LoadSave; }
        }

        /// <summary>
        /// Per-mode grids indexed [column, row] holding the labels, whether each cell can be
        /// chosen, and the action each cell triggers. An empty label hides the cell and makes the
        /// cursor skip it. selectidtitles is read only by RunTitle.
        /// </summary>
        static string[,] selectstrs;
        static bool[,] isselects;
        static IDTITLE[,] selectidtitles;
        static string selectwindowstr;

        /// <summary>
        /// One entry per cell in flat idselect order. Each entry is the pair returned by
        /// Common.GetStringRect; Draw places the button graphic at element 0 and the label at
        /// element 1.
        /// </summary>
        static DX.RECT[][] selectrects;
        /// <summary>
        /// In popup modes, the GetStringRect pair for the message window (graphic at element 0,
        /// text at element 1). In the load screen, four panels: a header plus one panel per save
        /// slot.
        /// </summary>
        static DX.RECT[] selectwindowrect;

        /// <summary>
        /// GetStringRect pair. Element 0 positions the logo graphic and the subtitle; element 1
        /// positions the credit line.
        /// </summary>
        static DX.RECT[] logorect;

        //loadsave
        static FormUserName formusername;

        /// <summary>
        /// Cursor icon animation state. Draw advances idghselecticon once every
        /// idghselecticontimermax calls and wraps it over ghselecticons.
        /// </summary>
        static int idghselecticontimer = 0;
        static int idghselecticontimermax = 30;
        static int idghselecticon;
        static int[] ghselecticons;

        /// <summary>
        /// Vertical scroll offset of the decoration strip. Each DrawTitleDeco call moves it by
        /// titledecoveclocityy, and it resets when it drops below -180.
        /// </summary>
        static float titledecoy;
        static float titledecoveclocityy = -0.5f;

        /// <summary>
        /// Title menu layout, set by InitTitle: the y of the first row and the spacing between
        /// rows.
        /// </summary>
        static int titletopy;
        static int titleselecth;

        /// <summary>
        /// Datasetでゲームで使うgrHandleを作った後一度だけ実行される
        /// </summary>
        public static void Init()
        {
            // Only takes over handles that DataSet already created.
            ghtitle = DataSet.GetGHTitle();
            ghtitleback1 = DataSet.GetGHTitleBack1();
            ghtitleback2 = DataSet.GetGHTitleBack2();
            ghtitlechara1 = DataSet.GetGHTitleChara1();
            ghtitlechara2 = DataSet.GetGHTitleChara2();
            ghtitledeco = DataSet.GetGHTitleDeco();
            ghselect = DataSet.GetGHSelect();

            ghselecticons = DataSet.GetGHSelectIcons();
            ghwindow = DataSet.GetGHWindow();
            ghgameover = DataSet.GetGHGameOver();

            // Drops any blurred backdrop. On the first call ghpause is still -1.
            DX.DeleteGraph(ghpause);
        }

        public static void InitCommon()
        {
            // Shared reset that every Init* mode method runs first.
            Config.IsSelect = true;

            // Shrinking the grid to 1x1 before assigning idselect = 0 makes both cursor setters
            // take their single-cell branch. The cursor therefore lands on 0,0 whatever the
            // previous mode's grid was, and stays valid when the caller installs a new grid.
            selectstrs = new string[1, 1];
            selectidtitles = new[,] {{IDTITLE.none}};
            idselect = 0;

            // Moves the key timer off zero, so Run reads no input until Config.keytimer.Run has
            // advanced it. This keeps the key that opened the mode from also choosing an item.
            Config.keytimer.timer = 1;
            isdeco = false;

            // Cleared here and set by SetData, so it tells whether any slot data has arrived since
            // the last mode change.
            isinitloaddata = false;
            Common.ClearKey();
        }

        public static void InitTitle()
        {
            // Hides the cursor and shows the load indicator while resources are released.
            Common.SetCursor(false);
            DX.SetWindowText(Config.TITLE[0]);
            Common.DrawLoad();

            DataSet.SetDeleteIsNextOFFs();

            //これはinitなので最後
            DataSet.SetDeleteResource();

            // The common reset comes after resource cleanup; the title-specific flags below then
            // override it.
            InitCommon();

            Config.IsHelp = true;
            Config.IsAction = false;
            Config.IsStatus = true;
            isdeco = false;
            Config.IsRain = true;
            DataSet.mapfilename = "";
            DataSet.mapfilenamepre = "";

            selectmode = Config.SELECTMODE.Title;

            Help.SetHelp(Config.HELPTYPE.TITLE);
            Message.InitMessage();


            isselectwindow = false;

            // The Mami flag follows whether a marker file exists in the save directory.
            Config.IsMami = System.IO.File.Exists(Config.DIRSAVE + "_mamigo.txt");

            if (Config.IsImokon)
            {
                // 2x4 grid: column 0 holds the first four items and column 1 the rest. A false in
                // isselects greys an item out, but the cursor can still land on it.
                selectstrs = new[,] { { "チュートリアル", "はじめからサンプル", "つづきから", "デモプレイ(開発中)" },
                    { "キーコンフィグ(開発中)", "helpを非表示にする", "公式Twitterにアクセス", "おわりにする" } };
                isselects = new[,] { { true, true, false, false },
                    { false, true, true, true } };

                selectidtitles = new[,] { { IDTITLE.tutorial, IDTITLE.start, IDTITLE.conti, IDTITLE.demo },
                        { IDTITLE.key, IDTITLE.help, IDTITLE.twitter, IDTITLE.exit} };
            }
            else
            {
                //選択肢設定
                if (Config.IsTaiken)
                {
                    // Trial build: only the tutorial and the lower-column utilities are enabled.
                    selectstrs = new[,] { { "チュートリアル", "はじめから", "つづきから", "デモプレイ(開発中)" },
                        { "キーコンフィグ(開発中)", "helpを非表示にする", "公式Twitterにアクセス", "おわりにする" } };
                    isselects = new[,] { { true, false, false, false },
                        { false, true, true, true } };
                }
                else
                {
                    // Full build: continue starts disabled and is enabled below only when a save
                    // file exists.
                    selectstrs = new[,] { { "チュートリアル", "はじめから", "つづきから", "デモプレイ(開発中)" },
                        { "キーコンフィグ(開発中)", "helpを非表示にする", "公式Twitterにアクセス", "おわりにする" } };
                    isselects = new[,] { { true, true, false, true },
                        { true, true, true, true } };
                }

                selectidtitles = new[,] { { IDTITLE.tutorial, IDTITLE.start, IDTITLE.conti, IDTITLE.demo },
                        { IDTITLE.key, IDTITLE.help, IDTITLE.twitter, IDTITLE.exit} };
            }

            //体験版
            if (Config.IsTaiken)
            {
                // Rows are spaced 80 pixels apart instead of 70 only for the Imokon trial.
                if (Config.IsImokon)
                {
                    titletopy = 10;
                    titleselecth = 80;
                }
                else
                {
                    titletopy = 10;
                    titleselecth = 70;
                }
            }
            else
            {
                //セーブデータがあるかどうかで初期選択が"はじめから"か"つづきから"か決定
                titletopy = 10;
                titleselecth = 70;
                // If any of the three save slots exists, continue is enabled and the cursor moves
                // to it. idselect 2 is column 0, row 2.
                if (System.IO.File.Exists(Config.GetSaveFilePath(0)) ||
                    System.IO.File.Exists(Config.GetSaveFilePath(1)) ||
                    System.IO.File.Exists(Config.GetSaveFilePath(2)))
                {
                    isselects[0, 2] = true;
                    idselect = 2;
                }

            }

            //インターバルを適用した変数と格納
            selectrects = new DX.RECT[selectnum][];
            int index = 0;
            // Column 0 starts at x 30. Each later column starts at the right edge of the graphic
            // rect of the previous column's first item. Row j sits at titletopy + titleselecth *
            // j, so row 2 is at 10 + 70 * 2 = 150. index follows the flat idselect order.
            for (int i = 0; i < selectstrs.GetLength(0); i++)
            {
                for (int j = 0; j < selectstrs.GetLength(1); j++, index++)
                {
                    if (i == 0)
                        selectrects[index] = Common.GetStringRect(30, titletopy + titleselecth * j, selectstrs[i, j], Config.FONT,
                            ghselect);
                    else
                        selectrects[index] = Common.GetStringRect(selectrects[selectstrs.GetLength(1) * (i - 1)][0].right,
                            titletopy + titleselecth * j, selectstrs[i, j], Config.FONT, ghselect);
                }
            }

            // The credit-line rect is pulled down to 75 or 65 pixels above the bottom of the
            // screen.
            if (Config.IsImokon)
            {
                logorect = Common.GetStringRect(35, 300, "Presented by Talberix 2006-2019", Config.FONTSUBSUB, ghtitle);
                logorect[1].top = Config.HEIGHT - 75;
            }
            else
            {
                logorect = Common.GetStringRect(35, 310, "Presented by Talberix 2006-2019", Config.FONTSUBSUB, ghtitle);
                logorect[1].top = Config.HEIGHT - 65;
            }

            //set music
            if (Config.IsImokon)
            {
                // Imokon uses fixed track 100. Otherwise the track number comes from a system
                // value, and int.Parse throws if that value is not an integer.
                DataSet.SetMusic(100);
            }
            else
            {
                DataSet.SetMusic(int.Parse(DataSet.GetSystemValue("musictitle")));
            }

            Message.InitMessage();

            Config.IsInitedGame = true;

            //非同期読み込みで確定する まだ待機状態
            DX.WaitTimer(10);
        }

        /// <summary>
        /// Opens the pause popup over a blurred snapshot of the game, with continue, quit and
        /// help-toggle items.
        /// </summary>
        public static void InitPause()
        {
            InitCommon();
            isdeco = true;

            // Captures whatever is on the draw screen at this moment as the blurred backdrop.
            SetGauss();

            selectmode = Config.SELECTMODE.Pause;
            Config.IsPause = true;

            Help.SetHelp(Config.HELPTYPE.END);

            isselectwindow = true;
            selectwindowstr = "　　　　　PAUSE\nゲームをつづけますか？";

            // The help item's label shows the opposite of the current help state. RunPause flips
            // the state when the item is chosen.
            if (Help.ishelp)
            {
                selectstrs = new[,] {{"つづける", "おわりにする", "helpを非表示にする"}};
            }
            else
            {
                selectstrs = new[,] {{"つづける", "おわりにする", "helpを表示する"}};
            }

            isselects = new[,] {{true, true, true}};

            // The message window's pair is positioned at (180, 50) from the window graphic's size.
            selectwindowrect = Common.GetStringRect(180, 50, selectwindowstr, Config.FONT, ghwindow);

            int w, h;
            DX.GetGraphSize(ghwindow, out w, out h);
            int ssw, ssh;
            DX.GetGraphSize(ghselect, out ssw, out ssh);

            selectrects = new DX.RECT[selectstrs.Length][];
            // The first option is centered under the window: window left + half the window width -
            // half the button width. For a 400-wide window and a 200-wide button that is 180 + 200
            // - 100 = 280. Later options stack below the previous button's graphic rect.
            selectrects[0] = Common.GetStringRect(selectwindowrect[0].left + w / 2 - ssw / 2, selectwindowrect[0].bottom, selectstrs[0, 0],
                Config.FONT, ghselect);
            selectrects[1] = Common.GetStringRect(selectrects[0][0].left, selectrects[0][0].bottom, selectstrs[0, 1],
                Config.FONT, ghselect);
            selectrects[2] = Common.GetStringRect(selectrects[1][0].left, selectrects[1][0].bottom, selectstrs[0, 2],
                Config.FONT, ghselect);
        }

        /// <summary>
        /// Opens the stage-clear popup with continue and quit items over a blurred snapshot.
        /// </summary>
        public static void InitRecord()
        {
            InitCommon();
            SetGauss();

            selectmode = Config.SELECTMODE.Record;
            Help.SetHelp(Config.HELPTYPE.END);

            isselectwindow = true;
            selectwindowstr = "　　ステージクリア！！\nゲームをつづけますか？";
            selectstrs = new[,] {{"つづける", "おわりにする"}};
            isselects = new[,] {{true, true}};
            selectwindowrect = Common.GetStringRect(50, 50, selectwindowstr, Config.FONT, ghwindow);

            int w, h;
            DX.GetGraphSize(ghwindow, out w, out h);
            int ssw, ssh;
            DX.GetGraphSize(ghselect, out ssw, out ssh);

            selectrects = new DX.RECT[selectstrs.Length][];
            // Uses the same centered stacking as InitPause, with the window at (50, 50).
            selectrects[0] = Common.GetStringRect(selectwindowrect[0].left + w / 2 - ssw / 2, selectwindowrect[0].bottom, selectstrs[0, 0],
                Config.FONT, ghselect);
            selectrects[1] = Common.GetStringRect(selectrects[0][0].left, selectrects[0][0].bottom, selectstrs[0, 1],
                Config.FONT, ghselect);

            // The deco strip is drawn in this mode too, and IsRecord marks the stage-clear state
            // until RunRecord's continue clears it.
            isdeco = true;
            Config.IsRecord = true;
        }

        /// <summary>
        /// Opens the game-over popup with retry and quit items over the blurred snapshot plus the
        /// game-over overlay.
        /// </summary>
        public static void InitGameOver()
        {
            InitCommon();
            SetGauss();

            selectmode = Config.SELECTMODE.Gameover;
            Help.SetHelp(Config.HELPTYPE.END);

            isselectwindow = true;
            selectwindowstr = "　　　　　　　　GAME OVER\nステージの最初からやりなおしますか？";
            selectstrs = new[,] {{"やりなおす", "おわりにする"}};
            isselects = new[,] {{true, true}};

            selectwindowrect = Common.GetStringRect(280, 100, selectwindowstr, Config.FONT, ghwindow);

            int w, h;
            DX.GetGraphSize(ghwindow, out w, out h);
            int ssw, ssh;
            DX.GetGraphSize(ghselect, out ssw, out ssh);

            selectrects = new DX.RECT[selectstrs.Length][];
            selectrects[0] = Common.GetStringRect(selectwindowrect[0].left + w / 2 - ssw / 2, selectwindowrect[0].bottom, selectstrs[0, 0],
                Config.FONT, ghselect);
            selectrects[1] = Common.GetStringRect(selectrects[0][0].left, selectrects[0][0].bottom, selectstrs[0, 1],
                Config.FONT, ghselect);

            // The music handle is set to -1 before the game-over sound starts. Imokon has its own
            // variant of that sound.
            DataSet.musichandle = -1;
            if (Config.IsImokon)
            {
                DataSet.SetSEGameOverIM();
            }
            else
            {
                DataSet.SetSEGameOver();
            }
        }

        public static bool isinitloaddata = false;

        /// <summary>
        /// Builds the three-slot list used both to pick a save slot for a new game (IsStart) and to
        /// pick a save to load.
        /// </summary>
        public static void InitLoad()
        {
            InitCommon();
            SetGauss();

            selectmode = Config.SELECTMODE.LoadSave;
            Help.SetHelp(Config.HELPTYPE.TITLE);

            isselectwindow = false;
            // One column of three slots, with isselects filled per slot below. selectrects stays
            // null because DrawLoadData lays everything out from selectwindowrect.
            isselects = new bool[1, 3];
            selectwindowstr = null;
            selectstrs = new[,] {{"データ１", "データ２", "データ３"}};
            selectrects = null;

            //position
            selectwindowrect = new DX.RECT[4];
            // Header panel: 50 high starting at y 10, inset 50 pixels from each side of the
            // screen.
            selectwindowrect[0].top = 10;
            selectwindowrect[0].left = 50;
            selectwindowrect[0].right = Config.WIDTH - selectwindowrect[0].left;
            selectwindowrect[0].bottom = selectwindowrect[0].top + 50;

            // Each slot panel is 140 high and starts 5 below the one above. Header 10-60 gives
            // slots at 65-205, 210-350 and 355-495.
            for (int i = 1; i <= 3; i++)
            {
                selectwindowrect[i].top = selectwindowrect[i - 1].bottom + 5;
                selectwindowrect[i].left = selectwindowrect[0].left;
                selectwindowrect[i].right = selectwindowrect[0].right;
                selectwindowrect[i].bottom = selectwindowrect[i].top + 140;
            }
            datas = new Data[3];

            //whether not have data
            long currentmaxtimestamp = 0;
            // The cursor defaults to slot 0 and moves to the newest save found below.
            idselect = 0;
            for (int i = 0; i < isselects.Length; i++)
            {
                bool haddata;
                var filepath = Config.GetSaveFilePath(i);
                haddata = System.IO.File.Exists(filepath);
                // When saving, every slot is choosable. When loading, only slots whose save file
                // exists are choosable.
                if (Config.IsStart)
                {
                    isselects[0, i] = true;
                }
                else
                {
                    isselects[0, i] = haddata;
                }
                // The timestamp is only compared when the file exists and the slot is choosable.
                // Because currentmaxtimestamp starts at 0, the first existing file beats it, and a
                // later write time replaces it. If slots 0 and 2 exist and slot 2 was written
                // later, idselect ends at 2.
                var timestamp = System.IO.File.GetLastWriteTime(filepath).Ticks;

                if (isselects[0, i] && haddata)
                {
                    if (timestamp > currentmaxtimestamp)
                    {
                        currentmaxtimestamp = timestamp;
                        idselect = i;
                    }
                }
            }

            //selectwindowstr
            if (Config.IsStart)
            {
                selectwindowstr = "セーブするデータを選んでください。";
            }
            else
            {
                selectwindowstr = "ロードするデータを選んでください。";
            }
        }

        /// <summary>
        /// Stores a slot's loaded data under its id, which must be 0..2. Panel id + 1 is used
        /// because panel 0 is the header. The status block is placed 350 right and 20 below that
        /// panel's corner, but only when a player name is present.
        /// </summary>
        public static void SetData(Data data)
        {
            datas[data.id] = data;
            isinitloaddata = true;

            if (data.playername == null)
            {
            }
            else
                data.status.SetPoisitionLoad(selectwindowrect[data.id + 1].left + 350, selectwindowrect[data.id + 1].top + 20);
        }

        /// <summary>
        /// Replaces the backdrop. The old handle is deleted first, then a screen-size graph with
        /// alpha is made, the current draw screen is copied into it, and DxLib's Gaussian filter is
        /// applied with parameters 16 and 1000.
        /// </summary>
        static void SetGauss()
        {
            DX.DeleteGraph(ghpause);
            ghpause = DX.MakeScreen(Config.WIDTH, Config.HEIGHT, DX.TRUE);
            DX.GetDrawScreenGraph(0, 0, Config.WIDTH, Config.HEIGHT, ghpause);
            DX.GraphFilter(ghpause, DX.DX_GRAPH_FILTER_GAUSS, 16, 1000);
        }

        /// <summary>
        /// Per-frame input step for whichever menu mode is active.
        /// </summary>
        public static void Run()
        {
            if (isstartprogram)
            {
                DX.WaitTimer(500); //メモリ安定化 -> taskkillしなくなった
                isstartprogram = false;
            }

            // Input is handled only when the key timer is at zero and some key is hit. The hit
            // restarts the key timer, which closes this gate until the timer is back at zero.
            if (Config.keytimer.IsZero)
            {
                if (Common.IsKeyHitAny)
                {
                    Config.keytimer.Start();
                }
                else
                {
                    // With no key hit the handlers are skipped, but the wrap and the timer update
                    // below still run.
                    goto END;
                }

                switch (selectmode)
                {
                    case Config.SELECTMODE.Title:
                        RunTitle();
                        break;
                    case Config.SELECTMODE.Pause:
                        RunPause();
                        break;
                    case Config.SELECTMODE.Record:
                        RunRecord();
                        break;
                    case Config.SELECTMODE.Gameover:
                        RunGameOver();
                        break;
                    case Config.SELECTMODE.LoadSave:
                        RunLoad();
                        break;
                }
            }

            // Wraps the flat cursor index into 0..selectnum-1, so -1 becomes the last cell and
            // selectnum becomes 0.
            END:
            if (idselect < 0)
            {
                idselect = selectnum - 1;
            }
            else if (idselect >= selectnum)
            {
                idselect = 0;
            }

            // Advances the key timer on every call, whether or not input was read.
            Config.keytimer.Run();
        }

        /// <summary>
        /// selectの関数だがmapfilenameなどで代用するためselect以外からも呼び出されることが多い
        /// </summary>
        #region

        static void RunTitleTutorial()
        {
            // Enters the tutorial map only when the confirmation dialog returns true. It clears
            // IsMami and sets the tutorial flag before fading out.
            if (Common.ShowCWTutorial())
            {
                DataSet.mapfilename = Config.FILETUTORIAL;
                Common.SetFadeOut();
                Config.IsMami = false;
                Config.IsTurorial = true;

                Common.SetDecide();
            }
        }

        static void RunTitleStart()
        {
            //Imokon
            if (Config.IsImokon)
            {
                // The Imokon build goes straight into the start map as a tutorial run, without the
                // save-slot screen.
                Common.ShowCWStartTrialIm();

                Config.IsStart = true;
                Config.IsMami = false;
                DataSet.mapfilename = Config.FILESTART;
                Common.SetFadeOut();
                Config.IsTurorial = true;
                Config.GMode = Config.GAMEMODE.ACTION;
                Config.IsSelect = false;

                Common.SetDecide();
            }
            else
            {
                if (Config.IsTaiken)
                {
                    Common.ShowCWLimitStart();
                }
                else
                {
                    // Debug builds skip the dialog and name entry and start a new game in save
                    // slot 0.
                    if (Config.IsDebug)
                    {
                        Config.IsStart = true;
                        Config.IsMami = false;
                        Config.IdSaveData = 0;
                        DataSet.mapfilename = Config.FILESTART;
                        Common.SetFadeOut();
                        Config.IsTurorial = false;
                        Config.GMode = Config.GAMEMODE.ACTION;
                        Config.IsSelect = false;
                    }
                    else
                    {
                        // Otherwise, confirming leads to the slot list in save mode (IsStart
                        // true), where the player picks a slot and then enters a name.
                        Common.SetCursor(true);
                        if (Common.ShowCWStart())
                        {
                            Common.SetDecide();
                            Config.IsStart = true;
                            Config.IsMami = false;
                            InitLoad();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Trial builds show a limit dialog. Otherwise continue acts only when InitTitle enabled it
        /// on finding a save file, and plays the NG sound if not.
        /// </summary>
        static void RunTitleContinue()
        {
            if (Config.IsTaiken)
            {
                Common.ShowCWLimitContinue();
            }
            else
            {
                if (isselects[0, 2])
                {
                    Common.SetDecide();
                    Config.IsMami = false;
                    Config.IsStart = false;
                    InitLoad();
                }
                else
                {
                    DataSet.SetSENG();
                }
            }
        }

        /// <summary>
        /// Opens the slot list in save mode with the Mami flag set.
        /// </summary>
        static void RunTitleMami()
        {
            if (Common.ShowCWStartMami())
            {
                Common.SetDecide();
                Config.IsStart = true;
                Config.IsMami = true;
                InitLoad();
            }
        }

        static void RunTitleLanguage()
        {
            Common.ShowCWLimitFuture();
        }

        static void RunTitleKey()
        {
            #region
            if (Config.IsImokon)
            {
                Common.ShowCWLimitFuture();
            }
            else
            if (Config.IsTaiken)
            {
                Common.ShowCWLimitKey();
            }
            else
            {
                // Opens the key configuration form and blocks, polling every 16 ms until the form
                // reports a click. The always-run flag keeps DxLib running while the form has
                // focus; it is cleared again after the form is closed and disposed.
                DataSet.PlaySEDecide();
                DX.SetAlwaysRunFlag(1);
                var formkeyconfig = new KeyConfigWindow();
                Common.SetCursor(true);
                while (!formkeyconfig.IsClick)
                {
                    DX.WaitTimer(16);
                }
                formkeyconfig.Close();
                formkeyconfig.Dispose();
                Common.SetCursor(false);
                DX.SetAlwaysRunFlag(0);

                //キーコンフィグからこれだけ持ってくる
                Help.RefreshHelp();
            }
            #endregion
        }

        static void RunTitleDemo()
        {
            #region
            if (Config.IsImokon)
            {
                Common.ShowCWLimitFuture();
            }
            else
            if (Config.IsTaiken)
            {
                Common.ShowCWLimitDemo();
            }
            else
            {
                // Switches to demo mode through Common only in the full build; the other builds
                // show a limit dialog.
                Common.SetModeDemo();
                Common.SetDecide();
            }
            #endregion
        }

        /// <summary>
        /// Flips the help flag and rewrites the chosen cell's label to name the opposite action.
        /// </summary>
        static void RunTitleHelp()
        {
            if (Help.ishelp)
            {
                selectstrs[idselectx, idselecty] = "　helpを表示する";

                Help.ishelp = false;
            }
            else
            {
                selectstrs[idselectx, idselecty] = "helpを非表示にする";

                Help.ishelp = true;
            }

            Common.SetDecide();
        }

        /// <summary>
        /// Opens the account page through Process.Start only after the dialog confirms.
        /// </summary>
        static void RunTitleWeb()
        {
            if (Common.ShowCWWeb())
            {
                Process.Start(
                    "https://twitter.com/example_account");
            }
        }

        /// <summary>
        /// Sets the game mode to EXIT and leaves select by clearing IsSelect.
        /// </summary>
        static void RunTitleExit()
        {
            Config.GMode = Config.GAMEMODE.EXIT;
            Config.IsSelect = false;
            Common.SetDecide();
        }

        static void RunTitleReleaseNote()
        {
        }
        #endregion

        /// <summary>
        /// Z runs the action bound to the cell under the cursor. Up and down move within a column
        /// and left and right move across columns, each with a cursor sound. Only one key is
        /// handled per call, and Z is checked first.
        /// </summary>
        static void RunTitle()
        {
            if (Common.IsKeyHitZ)
            {
                //Imokon, mami
                var israin = Config.IsMami || Config.IsImokon;
                switch (selectidtitles[idselectx, idselecty])
                {
                    case IDTITLE.tutorial:
                        RunTitleTutorial();
                        break;
                    case IDTITLE.start:
                        RunTitleStart();
                        break;
                    case IDTITLE.conti:
                        RunTitleContinue();
                        break;
                    case IDTITLE.exit:
                        RunTitleExit();
                        break;
                    case IDTITLE.help:
                        RunTitleHelp();
                        break;

                    case IDTITLE.mami:
                        RunTitleMami();
                        break;
                    case IDTITLE.english:
                        RunTitleLanguage();
                        break;
                    case IDTITLE.demo:
                        RunTitleDemo();
                        break;
                    case IDTITLE.key:
                        RunTitleKey();
                        break;
                    case IDTITLE.twitter:
                        RunTitleWeb();
                        break;
                }
            }
            else if (Common.IsKeyHitUP)
            {
                // The row setter wraps and skips blank labels, so pressing up on the first row
                // lands on the last.
                idselecty--;
                DataSet.SetSECursor();
            }
            else if (Common.IsKeyHitDOWN)
            {
                idselecty++;
                DataSet.SetSECursor();
            }
            else if (Common.IsKeyHitLEFT)
            {
                idselectx--;
                DataSet.SetSECursor();
            }
            else if (Common.IsKeyHitRIGHT)
            {
                idselectx++;
                DataSet.SetSECursor();
            }
        }

        /// <summary>
        /// Asks whether to quit to the title, using the trial dialog in trial builds. On yes, the
        /// blurred backdrop is deleted and title mode is set through Common.SetModeTitle.
        /// </summary>
        static void RunConfirmToStart()
        {
            var isok = false;
            //体験版
            if (Config.IsTaiken)
            {
                isok = Common.ShowCWToStartTrial();
            }
            else
            {
                isok = Common.ShowCWToStart();
            }

            if (isok)
            {
                DX.DeleteGraph(ghpause);
                Common.SetModeTitle();
            }
        }

        static void RunPause()
        {
            // The loop below runs at most twice. X or Escape forces idselect to 0 and sets
            // isinadvance, so the second pass takes the decide branch and resumes play as if
            // continue had been chosen. Any decision returns before cursor movement.
            var isinadvance = false;

            //RunConfirmToStartの値を渡して全部Runに統一したかったけど合流点がないから単純に分岐させた
            while (true)
            {
                if (Common.IsKeyHitZ || isinadvance)
                {
                    Common.SetDecide();
                    switch (idselect)
                    {
                        // 0 resumes play, 1 asks about quitting to the title, and 2 toggles help.
                        case 0:
                            Config.IsSelect = false;
                            Config.IsPause = false;
                            break;
                        case 1:
                            RunConfirmToStart();
                            break;
                        case 2:
                            //helpchange
                            if (Help.ishelp)
                            {
                                selectstrs[idselectx, idselecty] = "helpを表示する";

                                Help.ishelp = false;
                            }
                            else
                            {
                                selectstrs[idselectx, idselecty] = "helpを非表示にする";

                                Help.ishelp = true;
                            }

                            // The new label can differ in length, so its rect is rebuilt at the
                            // spot InitPause used, under item 1's graphic rect.
                            selectrects[idselect] = Common.GetStringRect(selectrects[1][0].left, selectrects[1][0].bottom,
                                selectstrs[idselectx, idselecty],
                                Config.FONT, ghselect);
                            break;

                    }

                    return;
                }

                if (Common.IsKeyHitX ||
                    Common.IsKeyHitESCAPE)
                {
                    idselect = 0;
                    isinadvance = true;
                    continue;
                }

                break;
            }

            // Up and down move through the single column, and the setters wrap 0 to 2 and back.
            if (Common.IsKeyHitUP)
            {
                idselect--;
                DataSet.SetSECursor();
            }
            else if (Common.IsKeyHitDOWN)
            {
                idselect++;
                DataSet.SetSECursor();
            }
        }

        static void RunRecord()
        {
            // Follows the same X/Escape-to-continue loop as RunPause, with two items. Continuing
            // also clears IsRecord.
            var isinadvance = false;

            //RunConfirmToStartの値を渡して全部Runに統一したかったけど合流点がないから単純に分岐させた
            while (true)
            {
                if (Common.IsKeyHitZ || isinadvance)
                {
                    Common.SetDecide();
                    switch (idselect)
                    {
                        case 0:
                            Config.IsSelect = false;
                            Config.IsRecord = false;
                            break;
                        case 1:
                            RunConfirmToStart();
                            break;
                    }

                    return;
                }

                if (Common.IsKeyHitX ||
                    Common.IsKeyHitESCAPE)
                {
                    idselect = 0;
                    isinadvance = true;
                    continue;
                }

                break;
            }

            if (Common.IsKeyHitUP)
            {
                idselect--;
                DataSet.SetSECursor();
            }
            else if (Common.IsKeyHitDOWN)
            {
                idselect++;
                DataSet.SetSECursor();
            }
        }

        static void RunGameOver()
        {
            // Follows the same loop. Item 0 (retry) only clears IsSelect; item 1 offers quitting
            // to the title.
            var isinadvance = false;

            //RunConfirmToStartの値を渡して全部Runに統一したかったけど合流点がないから単純に分岐させた
            while (true)
            {
                if (Common.IsKeyHitZ || isinadvance)
                {
                    Common.SetDecide();
                    switch (idselect)
                    {
                        case 0:
                            Config.IsSelect = false;
                            break;
                        case 1:
                            RunConfirmToStart();
                            break;
                    }

                    return;
                }

                if (Common.IsKeyHitX ||
                    Common.IsKeyHitESCAPE)
                {
                    idselect = 0;
                    isinadvance = true;
                    continue;
                }

                break;
            }

            if (Common.IsKeyHitUP)
            {
                idselect--;
                DataSet.SetSECursor();
            }
            else if (Common.IsKeyHitDOWN)
            {
                idselect++;
                DataSet.SetSECursor();
            }
        }


        static void RunLoad()
        {
            // X backs out to the title. IsNotLoadScreen is set before InitTitle, and a 200 ms wait
            // follows the cancel sound.
            if (Common.IsKeyHitX)
            {
                Config.IsNotLoadScreen = true;
                InitTitle();
                DataSet.SetSECancel();
                DX.WaitTimer(200);
            }
            else if (Common.IsKeyHitZ)
            {
                // Only slots marked choosable by InitLoad act; the others play the NG sound.
                if (isselects[idselectx, idselecty])
                {
                    // Save mode: a confirmation, then name entry, then a new game in this slot.
                    if (Config.IsStart)
                    {
                        Common.SetCursor(true);
                        if (Common.ShowCWSelectSaveData(idselect))
                        {
                            //名前入力画面に遷移
                            formusername = new FormUserName();
                            // The loop polls every 16 ms until the name form is disposed. After
                            // that the new game starts in the chosen slot at the start map.
                            formusername.Visible = true;

                            //終了すれば抜ける
                            while (!formusername.IsDisposed)
                            {
                                DX.WaitTimer(16);
                            }

                            Config.IdSaveData = idselect;
                            DataSet.mapfilename = Config.FILESTART;
                            Common.SetFadeOut();
                            Config.IsTurorial = false;
                            Config.GMode = Config.GAMEMODE.ACTION;
                            Config.IsSelect = false;
                            Common.SetDecide();
                        }
                    }
                    else
                    {
                        // Load mode continues from the map stored in the slot's Data, which
                        // SetData must have supplied for idselect.
                        Common.SetCursor(true);
                        if (Common.ShowCWSelectLoadData(idselect))
                        {
                            Config.IdSaveData = idselect;
                            Config.IsContinue = true;
                            DataSet.mapfilename = datas[idselect].mapfilename;
                            Common.SetFadeOut();
                            Config.IsTurorial = false;
                            Config.GMode = Config.GAMEMODE.ACTION;
                            Config.IsSelect = false;
                            Common.SetDecide();
                        }
                    }
                }
                else
                {
                    DataSet.SetSENG();
                }
                // The cursor is hidden again on every Z path, including a declined dialog or an
                // unchoosable slot.
                Common.SetCursor(false);
            }
            else if (Common.IsKeyHitUP)
            {
                idselect--;
                DataSet.SetSECursor();
            }
            else if (Common.IsKeyHitDOWN)
            {
                idselect++;
                DataSet.SetSECursor();
            }
        }

        /// <summary>
        /// Paints the blurred backdrop, the four window panels and the header text. Then, for each
        /// slot, it draws the label and either an unused notice or the name, status, context text
        /// and play time. Last comes the cursor icon beside panel idselect + 1.
        /// </summary>
        static void DrawLoadData()
        {
            //背景
            DX.DrawGraph(0, 0, ghpause, Config.TRANS);

            //窓
            for (int i = 0; i < selectwindowrect.Length; i++)
            {
                // DrawModiGraph takes the four corners clockwise from top-left, stretching the
                // window graphic to fill each panel.
                DX.DrawModiGraph(selectwindowrect[i].left, selectwindowrect[i].top, selectwindowrect[i].right,
                    selectwindowrect[i].top,
                    selectwindowrect[i].right, selectwindowrect[i].bottom, selectwindowrect[i].left,
                    selectwindowrect[i].bottom,
                    ghwindow, Config.TRANS);
            }

            //String
            DX.DrawStringToHandle(selectwindowrect[0].left + 60, selectwindowrect[0].top + 15, selectwindowstr,
                Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);
            // Text offsets are taken from the slot's panel (i + 1). Every datas entry is read
            // here, so SetData must have filled all three slots before this draws.
            for (int i = 0; i < datas.Length; i++)
            {
                DX.DrawStringToHandle(selectwindowrect[i + 1].left + 60, selectwindowrect[i + 1].top + 20,
                    selectstrs[0, i], Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);

                if (datas[i].isnodata)
                {
                    DX.DrawStringToHandle(selectwindowrect[i + 1].left + 60, selectwindowrect[i + 1].top + 50, "未使用です。",
                        Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);
                }
                else
                {
                    DX.DrawStringToHandle(selectwindowrect[i + 1].left + 60, selectwindowrect[i + 1].top + 50,
                        datas[i].playername,
                        Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);

                    //ステータスを書いてその横に続きを書く
                    datas[i].status.Draw();
                    // The context text starts 50 pixels right of the status block's displayw so
                    // that it follows the drawn status.
                    DX.DrawStringToHandle(selectwindowrect[i + 1].left + datas[i].status.displayw + 50,
                        selectwindowrect[i + 1].top + 80, datas[i].context,
                        Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);

                    // Play time is drawn on two lines; for example, 1 h 5 min 9 s shows as
                    // 01:05:09.
                    DX.DrawStringToHandle(selectwindowrect[i + 1].right - 150, selectwindowrect[i + 1].top + 50,
                        string.Format("プレイ時間\n{0:D2}:{1:D2}:{2:00}",
                            datas[i].hours, datas[i].minutes, datas[i].seconds),
                        Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);
                }
            }

            //identifier
            DX.DrawGraph(selectwindowrect[idselect + 1].left - 10, selectwindowrect[idselect + 1].top,
                ghselecticons[idghselecticon], Config.TRANS);
        }

        /// <summary>
        /// Draws the title screen from back to front; the order of calls decides what covers what.
        /// </summary>
        static void DrawTitle()
        {
            // Order: background, second character, left slice of the first character, rain,
            // subtitle, logo, credit line, deco strip, and finally the right slice of the first
            // character.
            DX.DrawGraph(0, 0, ghtitleback1, Config.TRANS);
            DX.DrawGraph(100, 0, ghtitlechara2, Config.TRANS);
            // Left 180-pixel slice of the first character. It ends at 570 + 180 = 750, where the
            // right slice drawn last picks up.
            DX.DrawRectGraph(570, 0, 0, 0, 180, 540, ghtitlechara1, Config.TRANS);
            if (Config.IsImokon)
            {
            }
            else
            {
                if (Config.IsRain)
                {
                    Common.DrawRain(true);
                }
            }

            // The subtitle text and its position depend on the trial and Imokon flags.
            if (Config.IsTaiken)
            {
                if (Config.IsImokon)
                {
                    DX.DrawString(logorect[0].left - 20, logorect[0].top + 45, Config.TAIKENSUBTITLE, Config.FONTSUBCOLOR);
                }
                else
                {
                    DX.DrawString(logorect[0].left + 10, logorect[0].top - 10, Config.TAIKENSUBTITLE, Config.FONTSUBCOLOR);
                }
            }
            else
            {
                DX.DrawString(logorect[0].left + 10, logorect[0].top - 10, Config.SUBTITLE, Config.FONTSUBCOLOR);
            }
            DX.DrawGraph(logorect[0].left, logorect[0].top, ghtitle, Config.TRANS);
            DX.DrawStringToHandle(logorect[1].left, logorect[1].top, "Presented by Talberix 2006-2019", Config.FONTSUBCOLOR,
            Config.FONTSUBSUB, Config.FONTEDGECOLOR);

            DrawTitleDeco();
            // The right 87-pixel slice, drawn after the deco strip so that this part of the
            // character sits above the strip.
            DX.DrawRectGraph(750, 0, 180, 0, 87, 540, ghtitlechara1, Config.TRANS);

        }

        /// <summary>
        /// Draws the strip background and the scrolling decoration, then advances the scroll by one
        /// step.
        /// </summary>
        static void DrawTitleDeco()
        {
            DX.DrawGraph(750, 0, ghtitleback2, Config.TRANS);
            DX.DrawGraphF(780, 540 + titledecoy, ghtitledeco, Config.TRANS); //端をはみ出させる

            // Three copies spaced 180 apart from titledecoy, plus the copy at 540 + titledecoy
            // above, fill the strip while it scrolls up.
            for (int i = 0; i < 3; i++)
            {
                DX.DrawGraphF(780, titledecoy + i * 180, ghtitledeco, Config.TRANS);
            }

            // At 0.5 pixels per call the offset drops below -180 after 361 calls (-180.5) and
            // snaps back to 0. Since the copies are 180 apart, the pattern lands within about half
            // a pixel of where it was.
            titledecoy += titledecoveclocityy; //端に行くと早くなる
            if (titledecoy < -180)
            {
                titledecoy = 0; //今更Config.HEIGHT+titledecoyに戻すのも面倒くさい
            }
        }

        /// <summary>
        /// Per-frame drawing for the active mode.
        /// </summary>
        public static void Draw()
        {
            // The popup modes share the blurred snapshot as background, and game over adds its
            // overlay on top. The load screen draws itself completely and jumps to END, skipping
            // the grid drawing that needs selectrects.
            switch (selectmode)
            {
                case Config.SELECTMODE.Title:
                    DrawTitle();
                    break;
                case Config.SELECTMODE.Pause:
                    DX.DrawGraph(0, 0, ghpause, Config.TRANS);
                    break;
                case Config.SELECTMODE.Record:
                    DX.DrawGraph(0, 0, ghpause, Config.TRANS);
                    break;
                case Config.SELECTMODE.Gameover:
                    DX.DrawGraph(0, 0, ghpause, Config.TRANS);
                    DX.DrawGraph(0, 0, ghgameover, Config.TRANS);
                    break;
                case Config.SELECTMODE.LoadSave:
                    DrawLoadData();
                    goto END;
            }

            // The popup window graphic goes at element 0 of its pair and its message at element 1.
            if (isselectwindow)
            {
                DX.DrawGraph(selectwindowrect[0].left, selectwindowrect[0].top, ghwindow, Config.TRANS);
                DX.DrawStringToHandle(selectwindowrect[1].left, selectwindowrect[1].top, selectwindowstr,
                    Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);
            }

            int index = 0;
            for (int i = 0; i < selectstrs.GetLength(0); i++)
            {
                for (int j = 0; j < selectstrs.GetLength(1); j++, index++)
                {
                    // A blank label draws nothing, but index still advances so that it keeps
                    // matching idselect.
                    if (selectstrs[i, j] == "")
                    {
                        continue;
                    }

                    uint c;
                    // Enabled items are bold under the cursor and normal otherwise. Disabled items
                    // always use the disabled color, even under the cursor.
                    if (isselects[i, j])
                    {
                        if (index == idselect)
                            c = Config.FONTBOLDCOLOR;
                        else
                            c = Config.FONTCOLOR;
                    }
                    else
                    {
                        c = Config.FONTDISABLEDCOLOR;
                    }

                    var r = selectrects[index];
                    DX.DrawGraph(r[0].left, r[0].top, ghselect, Config.TRANS);
                    DX.DrawStringToHandle(r[1].left, r[1].top, selectstrs[i, j], c, Config.FONT, Config.FONTEDGECOLOR);
                }
            }
            // The cursor icon sits 10 pixels left of the selected button's graphic.
            DX.DrawGraph(selectrects[idselect][0].left - 10, selectrects[idselect][0].top, ghselecticons[idghselecticon],
                Config.TRANS);


            // Every mode, the load screen included, ends here: the deco strip is drawn when isdeco
            // is set, and the icon animation advances.
            END:
            if (isdeco)
            {
                DrawTitleDeco();
            }

            // Because Draw runs once per frame, the icon changes every 30 calls and cycles through
            // every entry of ghselecticons.
            idghselecticontimer++;
            if (idghselecticontimer >= idghselecticontimermax)
            {
                idghselecticontimer = 0;
                idghselecticon++;

                if (idghselecticon >= ghselecticons.Length)
                {
                    idghselecticon = 0;
                }
            }
        }
    }
}

/*
 * Runs a scripted dialogue: SetMessageFile loads rows from a message file, each RunMessage call
 * steps the dialogue, and DrawMessage paints the result. Each row holds a speaker name and a line
 * in its first two fields. Command fields from the fifth field on are applied by SetEvent when the
 * row is loaded, covering portraits, background, window position, music, rain and game mode;
 * unknown commands are queued for GetPatternList. RefreshMessage pulls the next row once the line
 * is fully shown and the Z key or the demo timer asks for it. SetMoji then reveals one character
 * per call and splits the line into coloured runs at backslash codes. All state is static, and the
 * run and pattern lists only exist after InitMessage, which SetMessageFile calls before anything
 * else.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DxLibDLL;

namespace Zensalix
{
    public static class Message
    {
        /// <summary>
        /// Rows are removed as soon as they are loaded, so this turns true while the last line is
        /// still on screen.
        /// </summary>
        public static bool ismessagefinished { get { return messagedatalist.Count == 0; } }
        /// <summary>
        /// True once the reveal cursor has reached the end of the full line; DrawMessage shows the
        /// ▼ marker only then.
        /// </summary>
        public static bool iswaitnext { get { return idmessagetextend >= messagetextfull.Length; } }
        /// <summary>
        /// Only element 0 of these rect arrays is read or written; it places each portrait for
        /// DrawMessage.
        /// </summary>
        private static DX.RECT[] messageleftchararect = new DX.RECT[2];
        private static DX.RECT[] messagerightchararect = new DX.RECT[2];
        private static DX.RECT messagewindowrect, messagetextrect;
        private static DX.RECT[] messagenamerect;
        /// <summary>
        /// Screen point of the ▼ marker, recomputed by SetMessageY whenever the window moves.
        /// </summary>
        private static DX.VECTOR vnextdelta;
        /// <summary>
        /// The 40 pixel offset serves as the y of the top window position and as how far faded
        /// portraits, the window graphic and the Imokon name plate sit above the window rect.
        /// </summary>
        private const int charaydefalt = 40;
    /// <summary>
    /// Height in pixels that a faded portrait is cut down to.
    /// </summary>
    private static int charaheight = 300;
    /// <summary>
    /// A faded portrait outside Imokon is lifted 40 pixels above the window rect's top, so a top of
    /// 280 gives 240; any other portrait gets 0. charary does the same for the right side.
    /// </summary>
    private static int charaly { get { if (Config.IsImokon) { return 0; } else { if (ischarablendleft) { return messagewindowrect.top - charaydefalt; } else { return 0; } } } }
    private static int charary { get { if (Config.IsImokon) { return 0; } else { if (ischarablendright) { return messagewindowrect.top - charaydefalt; } else { return 0; } } } }
        /// <summary>
        /// Text inset from the window edges, 75 left and right and 35 top and bottom, plus the 30
        /// pixel step that a line break moves down.
        /// </summary>
        private static int messagetextpaddingx = 75, messagetextpaddingy = 35, messagetextlinelength = 30;
        /// <summary>
        /// Script rows still to be shown. Row 0 is the one being loaded, and SetEvent reads it, so
        /// it must stay at index 0 until SetEvent has run.
        /// </summary>
        private static List<string[]> messagedatalist = new List<string[]>();
    /// <summary>
    /// Input cooldown: 0 means a key press is read. Otherwise the value counts up each call and
    /// drops to 0 on reaching the max, so after a press sets it to 1, five calls pass and input is
    /// read on the sixth.
    /// </summary>
    private static int messagetimer=1, messagetimermax = 6;
        /// <summary>
        /// Pause built up by \w and \n codes; while messagewaittimer is below the max, no character
        /// is revealed.
        /// </summary>
        private static int messagewaittimer = 0, messagewaittimermax = 0;
        /// <summary>
        /// Drives the ▼ blink; RunMessage restarts it whenever it reads zero.
        /// </summary>
        private static Timer sankakutimer = new Timer(125);
        /// <summary>
        /// Demo-mode delay before a fully shown line advances by itself.
        /// </summary>
        private static Timer autotimer = new Timer(180);
        private static string messagefilename;
        private static bool ismessagename;
        private static string messagename;
        /// <summary>
        /// Reveal cursor: idmessagetextstart is where the current run begins in messagetextfull,
        /// and idmessagetextend is the next character to show.
        /// </summary>
        private static int idmessagetextstart = 0, idmessagetextend = 0;
        private static string messagetext;
        private static string messagetextfull;
        /// <summary>
        /// One run of text drawn in a single colour at a single position; a new run starts at each
        /// backslash code.
        /// </summary>
        private struct Moji
        {
            public DX.RECT rect;
            public uint color;
            public string text;
        }
        /// <summary>
        /// Runs of the line being revealed, drawn in order by DrawMessage; SetMoji always extends
        /// the last entry.
        /// </summary>
        private static List<Moji> messagemojilist;
        /// <summary>
        /// メッセージウィンドウ
        /// </summary>
        private static int ghwindowmessage = -1;
        /// <summary>
        /// メッセージウィンドウ(名前付き)
        /// </summary>
        private static int ghwindowmessagename = -1;
        /// <summary>
        /// 名前ウィンドウ
        /// </summary>
        private static int ghwindowname = -1;
        /// <summary>
        /// メッセージ背景画像
        /// </summary>
        private static int ghmessageback = -1;
        /// <summary>
        /// メッセージ左キャラ画像
        /// </summary>
        private static int[] ghmessagecharaleft = new int[2];
        /// <summary>
        /// メッセージ右キャラ画像
        /// </summary>
        private static int[] ghmessagechararight = new int[2];
        private static int messagecharaleftwidth, messagecharaleftheight, messagechararightwidth, messagechararightheight;
        /// <summary>
        /// Per-side portrait flags: black draws the portrait darkened, reverse mirrors it, and
        /// blend marks a faded copy that this class made and must delete.
        /// </summary>
        private static bool isblackcharaleft, isblackchararight, isreversecharaleft, isreversechararight, ischarablendleft, ischarablendright;
        /// <summary>
        /// Field index of the speaker name in a row; the line text sits at the next index.
        /// </summary>
        private static int idfirstread = 0;
        /// <summary>
        /// パターンリスト
        /// </summary>
        private static List<string> patternlist;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public static void InitMessage()
        {
            isblackcharaleft = false; isblackchararight = false; isreversecharaleft = false; isreversechararight = false;
            // The window handles are fetched first because SetMessageY measures ghwindowmessage.
            ghwindowmessage = DataSet.GetGHMWindow();
            ghwindowmessagename = DataSet.GetGHMNWindow();
            ghwindowname = DataSet.GetGHNWindow();
            // Imokon starts with the window low at y 280, otherwise high at y 40.
            if (Config.IsImokon) { SetMessageY(0); } else{SetMessageY(1);}
            ghmessageback = -1;
            // A faded portrait is a graph of its own, so it is deleted before the handle is dropped.
            if (ischarablendleft) { DX.DeleteGraph(ghmessagecharaleft[0]); }
            if (ischarablendright) { DX.DeleteGraph(ghmessagechararight[0]); }
            ischarablendleft = false; ischarablendright = false;
            ghmessagecharaleft[0] = -1; ghmessagecharaleft[1] = -1;
            ghmessagechararight[0] = -1; ghmessagechararight[1] = -1;
            // This guard holds only from the second call on, since messagemojilist is created
            // further down; it then empties the queued rows one at a time.
            if (messagemojilist != null)
            {
                while (0 < messagedatalist.Count)
                {
                    messagedatalist[0] = null;
                    messagedatalist.RemoveAt(0);
                }
            }
            messagemojilist = new List<Moji>();
            if (patternlist != null)
            {
                while (0 < patternlist.Count)
                {
                    patternlist[0] = null;
                    patternlist.RemoveAt(0);
                }
            }
            patternlist = new List<string>();
            // The cooldown of 1 set here is overwritten with messagetimermax by InitMessageSub
            // below.
            autotimer.timer = 0; sankakutimer.timer = 0; messagetimer = 1;
            messagename = "";
            messagetext = "";
            messagetextfull = "";
            idfirstread = 0;
            // This leaves the line empty, which makes the next RefreshMessage load the first row
            // at once.
            InitMessageSub();
            Common.SetClearGC();
        }
        /// <summary>
        /// 文字関連を初期化する
        /// </summary>
        public static void InitMessageSub()
        {
            messagetextfull = "";
            // Starting at the max makes the next RefreshMessage roll the cooldown to 0, so input
            // is read from the call after that.
            messagetimer = messagetimermax;
            messagedatalist.Clear();
        }
        /// <summary>
        /// 終了処理
        /// </summary>
        public static void EndMessage()
        {
            // Hides the window, undarkens both portraits, moves the window back down and drops the
            // current line and any rows left; faded portrait graphs stay until the next
            // InitMessage.
            Config.IsMessage = false;
            isblackcharaleft = false;isblackchararight = false;
            SetMessageY(0);
            InitMessageSub();
        }
        /// <summary>
        /// イベントで設定した各種イベントをゲット(取得したら消える)
        /// </summary>
        /// <returns></returns>
        public static string[] GetPatternList()
        {
            // Copies and then clears the list, so each queued command is handed out once; an empty
            // array comes back when none are queued.
            string[] rs = new string[patternlist.Count];
            patternlist.CopyTo(rs);
            patternlist.Clear();
            return rs;
        }
        /// <summary>
        /// Applies the command fields of row 0 from index 4 on. Each field splits into a leading
        /// word without digits or bars, the first digit run as val (0 when absent, because TryParse
        /// yields 0 on failure) and a bar option. For example, "lb1" gives pattern lb with val 1,
        /// and "l12" gives l with 12.
        /// </summary>
        private static void SetEvent()
        {
            for (int i = 4; i < messagedatalist[0].Length; i++)
            {
                string pattern = Regex.Match(messagedatalist[0][i], @"^[^\d|\|]+").Value;
                int val; int.TryParse(Regex.Match(messagedatalist[0][i], @"\d+").Value, out val);
                string textoption = Regex.Match(messagedatalist[0][i], @"\|[^\s]+").Value;textoption = textoption.Replace("|", "");
                bool ischange = false;
                switch (pattern)
                {
                    case "lrb":
                        // Toggles instead of setting, so two lrb commands cancel out.
                        isblackcharaleft = !isblackcharaleft; isblackchararight = !isblackchararight;
                        break;
                    case "lb":
                        // Any val other than 1 clears the darkening.
                        isblackcharaleft = (val == 1);
                        break;
                    case "rb":
                        isblackchararight = (val == 1);
                        break;
                    case "lr":
                        isreversecharaleft = !isreversecharaleft;
                        break;
                    case "rr":
                        isreversechararight = !isreversechararight;
                        break;
                    // Uppercase L runs the l code but forces the full-size, bottom-aligned
                    // placement.
                    case "L":
                        ischange = true;
                        goto case "l";
                    case "l":
                        #region
                        // Only a faded copy came from GetGraphAlpha, so only that is deleted; a
                        // graph handed out by DataSet is left alone.
                        if (ischarablendleft)
                        {
                            DX.DeleteGraph(ghmessagecharaleft[0]);
                        }
                        ghmessagecharaleft[0] = DataSet.GetGraph(val)[0];
                        messageleftchararect[0] = Common.GetGraphRect(0, 0, ghmessagecharaleft[0]);
                        DX.GetGraphSize(ghmessagecharaleft[0], out messagecharaleftwidth, out messagecharaleftheight);
                        // Full-size placement: the rect's bottom moves to the screen's last row,
                        // and its top becomes HEIGHT minus the rect's bottom.
                        if (Config.IsImokon | ischange)
                        {
                            ischarablendleft = false;
                            messageleftchararect[0].top  = Config.HEIGHT - messageleftchararect[0].bottom;
                            messageleftchararect[0].bottom = Config.HEIGHT - 1;
                        }
                        else
                        {
                            // The flag is set before charaly is read, because charaly only lifts a
                            // faded portrait.
                            ischarablendleft = true;
                            // The handle now points to a 300 pixel tall faded copy that this class
                            // owns.
                            ghmessagecharaleft[0] = Common.GetGraphAlpha(messagecharaleftwidth, charaheight, 50, 10, ghmessagecharaleft[0]);
                            messagecharaleftheight = charaheight;
                            messageleftchararect[0].top = charaly;
                            messageleftchararect[0].bottom = charaly + charaheight;
                        }
                        // Loading graph 0 also clears mirroring.
                        if (val == 0) { isreversecharaleft = false; }
                        #endregion
                        break;
                    case "R":
                        ischange = true;
                        goto case "r";
                    case "r":
                        #region
                        if (ischarablendright)
                        {
                            DX.DeleteGraph(ghmessagechararight[0]);
                        }
                        ghmessagechararight[0] = DataSet.GetGraph(val)[0];
                        messagerightchararect[0] = Common.GetGraphRect(0, 0, ghmessagechararight[0]);
                        // Moves the rect flush to the right edge: with a WIDTH of 800 and a 300
                        // pixel rect starting at 0, left becomes 500 and right 800.
                        messagerightchararect[0].left = Config.WIDTH - messagerightchararect[0].right;
                        messagerightchararect[0].right += messagerightchararect[0].left;
                        DX.GetGraphSize(ghmessagechararight[0], out messagechararightwidth, out messagechararightheight);
                        if (Config.IsImokon | ischange)
                        {
                            ischarablendright = false;
                            messagerightchararect[0].top = Config.HEIGHT - messagerightchararect[0].bottom;
                            messagerightchararect[0].bottom = Config.HEIGHT - 1;
                        }
                        else{
                            ischarablendright = true;
                            ghmessagechararight[0] = Common.GetGraphAlpha(messagechararightwidth, charaheight, 50, 10, ghmessagechararight[0]);
                            messagechararightheight = charaheight;
                            messagerightchararect[0].top = charary;
                            messagerightchararect[0].bottom = charary + charaheight;
                        }
                        if (val == 0) { isreversechararight = false; }
                        #endregion
                        break;
                    case "b":
                        // DrawMessage draws the background first, behind everything else.
                        ghmessageback = DataSet.GetGraph(val)[0];
                        break;
                    case "mode":
                        Config.GMode = (Config.GAMEMODE)val;
                        // A mode change drops the rest of the script and returns at once, so later
                        // fields in this row are not run. The current row stays for the caller to
                        // remove.
                        messagedatalist.RemoveRange(1, messagedatalist.Count - 1);
                        return;
                    case "music":
                        DataSet.musichandle = DataSet.GetSound(val);
                        break;
                    // u, mid and d move the window to y 40, 180 and 280 and re-place the portraits
                    // to match.
                    case "u":
                        SetMessageY(1);
                        break;
                    case "mid":
                        SetMessageY(2);
                        break;
                    case "d":
                        SetMessageY(0);
                        break;
                    case "rain":
                        Config.IsRain = (val == 1);
                        break;
                    // Unknown commands are queued whole, digits and options included.
                    default:
                        patternlist.Add(messagedatalist[0][i]);
                        break;
                }
            }
        }
        /// <summary>
        /// Positions the window for idtype 0 (y 280), 1 (y 40) or 2 (y 180), with any other value
        /// falling back to 280. It then derives the text area, the ▼ point and the portrait tops
        /// from the window, so they always follow it.
        /// </summary>
        private static void SetMessageY(int idtype)
        {
            switch (idtype)
            {
                case 0:
                    messagewindowrect = Common.GetGraphRect(180, 280, ghwindowmessage);
                    break;
                case 1:
                    messagewindowrect = Common.GetGraphRect(180, charaydefalt, ghwindowmessage);
                    break;
                case 2:
                    messagewindowrect = Common.GetGraphRect(180, 180, ghwindowmessage);
                    break;
                default:
                    messagewindowrect = Common.GetGraphRect(180, 280, ghwindowmessage);
                    break;
            }
            messagetextrect = messagewindowrect;
            messagetextrect.left += messagetextpaddingx;
            messagetextrect.right -= messagetextpaddingx;
            messagetextrect.top += messagetextpaddingy;
            messagetextrect.bottom -= messagetextpaddingy;
            // The marker's x is the text area's centre and its y sits 30 above the area's bottom;
            // a text area spanning 255 to 705 gives an x of 480.
            vnextdelta = DX.VGet((messagetextrect.right - messagetextrect.left) / 2 + messagetextrect.left, messagetextrect.bottom - 30, 0);
            // Portrait tops are redone because charaly and charary read the window's new top; the
            // portrait heights are kept.
            messageleftchararect[0].top = charaly;
            messageleftchararect[0].bottom = charaly + messagecharaleftheight;
            messagerightchararect[0].top = charary;
            messagerightchararect[0].bottom = charary + messagechararightheight;
        }
        /// <summary>
        /// Resets all state, swaps in the rows of the named file under Config.DIRMESSAGE and turns
        /// the message window on. The first line appears on the next RefreshMessage because
        /// InitMessage left the line empty.
        /// </summary>
        public static void SetMessageFile(string filename)
        {
            InitMessage();
            messagefilename = filename;
            if (messagedatalist != null)
            {
                while (0 < messagedatalist.Count)
                {
                    messagedatalist[0] = null;
                    messagedatalist.RemoveAt(0);
                }
                messagedatalist = null;
                Common.SetClearGC();
            }
            messagedatalist = Common.GetFileStringsSP(Config.DIRMESSAGE + messagefilename);
            foreach (string[] s in messagedatalist)
            {
                // Replaces the placeholder mapfullname in every line with the current map and
                // floor names joined by a space.
                s[1] = s[1].Replace("mapfullname", DataSet.mapname + " " + DataSet.floorname);
            }
            Help.SetHelp(Config.HELPTYPE.END);
            Config.IsMessage = true;
        }
        /// <summary>
        /// Steps the dialogue by one call: it handles skip, the input cooldown and demo
        /// auto-advance, then either waits out a pause or reveals the next character, loading the
        /// next row when asked.
        /// </summary>
        private static void RefreshMessage()
        {
            // Set when this call should advance to the next row.
            bool isnextsound = false;
            if (Config.IsMessageSkip)
            {
                // Skip runs every remaining row's commands in order without showing any text; a
                // mode command trims the queue down to the current row, which ends the loop.
                while (messagedatalist.Count > 0)
                {
                    SetEvent();
                    messagedatalist.RemoveAt(0);
                }
                DataSet.SetSECursor();
            }
            else
            {
                if (messagetimer == 0)
                {
                    // In demo mode, autotimer is started while text is still revealing; once the
                    // line is full and the timer reads zero, the row advances with sound 31 as if
                    // Z had been pressed.
                    if (Config.IsDemo)
                    {
                        if (idmessagetextend < messagetextfull.Length)
                        {
                            autotimer.Start();
                        }else{
                            if (autotimer.IsZero)
                            {
                                isnextsound = true;
                                DataSet.selist.Add(DataSet.GetSound(31));
                                messagetimer = 1;
                            }
                        }
                        autotimer.Run();
                    }
                    if (Common.IsKeyHitZ)
                    {
                        // Z during a reveal shows the rest of the line at once; the waits are
                        // cleared before each SetMoji, so pauses are skipped.
                        if (idmessagetextend < messagetextfull.Length)
                        {
                            if (idmessagetextend < 0)
                            {
                                idmessagetextend = 0;
                            }
                            while (idmessagetextend < messagetextfull.Length)
                            {
                                messagewaittimer = messagewaittimermax = 0;
                                SetMoji();
                            }
                            // The cursor steps back one so the SetMoji at the end of this call
                            // takes the final character again and lands on the end.
                            idmessagetextend = messagetextfull.Length - 1;
                        }
                        else
                        {
                            isnextsound = true;
                        }
                        DataSet.SetSECursor();
                        messagetimer = 1;
                    }
                }
                else
                {
                    messagetimer++;
                    if (!(messagetimer < messagetimermax))
                    {
                        messagetimer = 0;
                    }
                }
                // A pending pause counts up one call at a time unless an advance was requested.
                if (messagewaittimer < messagewaittimermax && !isnextsound)
                {
                    messagewaittimer++;
                }
                else
                {
                    messagewaittimer = messagewaittimermax = 0;
                    if (!(idmessagetextend < messagetextfull.Length))
                    {
                        // Same step back as after Z, so the SetMoji below re-takes the final
                        // character; an empty line stays at 0.
                        if (idmessagetextend > 0)
                        {
                            idmessagetextend = messagetextfull.Length - 1;
                        }
                        // & binds tighter than |, so a row loads when rows remain and an advance
                        // was asked for, or whenever the line is empty, which is how the first row
                        // loads.
                        if (!ismessagefinished&isnextsound|messagetextfull == "")
                        {
                            isnextsound = false;
                            //名前
                            messagename = messagedatalist[0][idfirstread];
                            ismessagename = !messagename.Equals("");
                            messagetextfull = messagedatalist[0][idfirstread + 1];
                            idmessagetextstart = 0; idmessagetextend = 0;
                            messagemojilist.Clear();
                            // SetEvent runs before RemoveAt because it reads row 0.
                            SetEvent();
                            // The first run starts at the text area's corner in the normal colour;
                            // SetMoji fixes its right edge when a code closes it.
                            Moji moji=new Moji();
                            moji.text = "";
                            moji.rect = messagetextrect;
                            moji.color = Config.FONTCOLOR;
                            messagemojilist.Add(moji);
                            // The name plate sits 40 above the window top in Imokon and 35 above
                            // it otherwise.
                            if (Config.IsImokon)
                            {
                                messagenamerect = Common.GetStringRect(messagewindowrect.left + 30, messagewindowrect.top - charaydefalt, messagename, Config.FONT, ghwindowname);
                            }
                            else
                            {
                                messagenamerect = Common.GetStringRect(messagewindowrect.left + 30, messagewindowrect.top - 35, messagename, Config.FONT, ghwindowname);
                            }
                            messagedatalist.RemoveAt(0);
                        }
                    }
                    // Runs on each call once any pause is over, revealing at most one character.
                    SetMoji();
                }
            }
        }
        /// <summary>
        /// Consumes the backslash codes at the cursor, then extends the last run by one visible
        /// character; it does nothing on an empty line.
        /// </summary>
        private static void SetMoji()
        {
            if (!(messagetextfull.Length>0)) { return; }
            // Control codes are a backslash plus one word character, and several may sit back to
            // back, so the loop consumes every code at the cursor before any visible text is
            // taken. Each code closes the current run by fixing its right edge to the measured
            // text width, then starts a new run. A code at the end of the line leaves the cursor
            // at the text length, which ends the line.
            while (idmessagetextend < messagetextfull.Length && messagetextfull[idmessagetextend].Equals('\\'))
            {
                Moji moji = messagemojilist[messagemojilist.Count-1];
                int sx = 0, sy = 0;
                Common.GetStringSize(moji.text, Config.FONT, ref sx, ref sy);
                moji.rect.right = moji.rect.left + sx;
                messagemojilist[messagemojilist.Count - 1] = moji;
                string pattern = Regex.Match(messagetextfull.Substring(idmessagetextend), @"^\\\w").Value;
                moji = new Moji();moji.text = "";
                moji.color = messagemojilist[messagemojilist.Count - 1].color;
                idmessagetextstart = idmessagetextend + pattern.Length;
                idmessagetextend = idmessagetextstart;
                switch (pattern)
                {
                    case "\\n":
                        moji.rect = messagemojilist[messagemojilist.Count - 1].rect;
                        moji.rect.top += messagetextlinelength;
                        moji.rect.bottom += messagetextlinelength;
                        moji.rect.left = messagetextrect.left;
                        // A line break after a run longer than 10 characters adds a 15-call pause.
                        // The length read is that of the run just closed, so 12 characters pause
                        // and 8 do not.
                        if (messagetext.Length > 10)
                        {
                            messagewaittimermax += 15;
                        }
                        break;
                    case "\\r":
                        moji.rect = messagemojilist[messagemojilist.Count - 1].rect;
                        // \r continues on the same line right after the closed run in the bold
                        // colour; \c does the same back in the normal colour.
                        moji.rect.left = moji.rect.right;
                        moji.color = Config.FONTBOLDCOLOR;
                        break;
                    case "\\c":
                        moji.rect = messagemojilist[messagemojilist.Count - 1].rect;
                        moji.rect.left = moji.rect.right;
                        moji.color = Config.FONTCOLOR;
                        break;
                    case "\\w":
                        moji.rect = messagemojilist[messagemojilist.Count - 1].rect;
                        moji.rect.left = moji.rect.right;
                        // \w adds a 31-call pause, and several waits add up.
                        messagewaittimermax += 31;
                        break;
                    // Any other code starts a run whose rect keeps its default zeros.
                    default:
                        break;
                }
                messagemojilist.Add(moji);
            }
            // A code that added a pause stops the reveal here, and the character is taken once
            // RefreshMessage's pause has run out.
            if (messagewaittimermax == 0 && idmessagetextend < messagetextfull.Length)
            {
                // The run's text is rebuilt from its start through the cursor inclusive, so it
                // grows by one character per call: a start of 3 and a cursor of 5 give the three
                // characters 3 to 5.
                messagetext = messagetextfull.Substring(idmessagetextstart, idmessagetextend - idmessagetextstart + 1);
                Moji moji = messagemojilist[messagemojilist.Count - 1];
                moji.text = messagetext;
                messagemojilist[messagemojilist.Count - 1] = moji;
                idmessagetextend++;
            }
        }
        /// <summary>
        /// Marks the message as active, advances the dialogue and keeps the ▼ blink timer cycling.
        /// </summary>
        public static void RunMessage()
        {
            Help.SetHelp(Config.HELPTYPE.END);
            Config.IsMessage = true;
            RefreshMessage();
            //アニメーション
            sankakutimer.Run();
            if (sankakutimer.IsZero)
            {
                sankakutimer.Start();
            }
        }
        /// <summary>
        /// Draws from back to front: background, window at alpha 200, portraits, name, text runs
        /// and the ▼ marker.
        /// </summary>
        public static void DrawMessage()
        {
            DX.DrawGraph(0, 0, ghmessageback, 1);
            //メッセージ背景
            Common.SetAlpha(200);
            // The window graphic with a name slot is used whenever a speaker name is set; either
            // graphic is drawn 40 above the window rect.
            if (messagename == "")
            {
                DX.DrawGraph(messagewindowrect.left, messagewindowrect.top-charaydefalt, ghwindowmessage, 1);
            }
            else
            {
                DX.DrawGraph(messagewindowrect.left, messagewindowrect.top-charaydefalt, ghwindowmessagename, 1);
            }
            Common.ResetAlpha();
            //左キャラ
            if (isblackcharaleft)
            {
                // Darkened portraits are drawn at brightness 100 of 255, and full brightness is
                // restored right after so later draws are not dimmed.
                DX.SetDrawBright(100, 100, 100);
                // Left portraits anchor at their top-left corner; the last argument flips the
                // image horizontally.
                DX.DrawRectRotaGraph2(messageleftchararect[0].left, messageleftchararect[0].top, 0, 0, messagecharaleftwidth, messagecharaleftheight, 0, 0, 1, 0, ghmessagecharaleft[0], 1, isreversecharaleft?1:0);
                DX.SetDrawBright(255, 255, 255);
            }
            else
            {
                DX.DrawRectRotaGraph2(messageleftchararect[0].left, messageleftchararect[0].top, 0, 0, messagecharaleftwidth, messagecharaleftheight, 0, 0, 1, 0, ghmessagecharaleft[0], 1, isreversecharaleft?1:0);
            }
            //右キャラ
            if (isblackchararight)
            {
                DX.SetDrawBright(100, 100, 100);
                // Right portraits anchor at the rect's right edge, with the centre x set to their
                // width, so the image extends leftward from there.
                DX.DrawRectRotaGraph2(messagerightchararect[0].right, messagerightchararect[0].top, 0, 0, messagechararightwidth, messagechararightheight, messagechararightwidth, 0, 1, 0, ghmessagechararight[0], 1, isreversechararight?1:0);
                DX.SetDrawBright(255, 255, 255);
            }
            else
            {
                DX.DrawRectRotaGraph2(messagerightchararect[0].right, messagerightchararect[0].top, 0, 0, messagechararightwidth, messagechararightheight, messagechararightwidth, 0, 1, 0, ghmessagechararight[0], 1, isreversechararight?1:0);
            }
            DX.DrawStringToHandle(messagenamerect[1].left, messagenamerect[1].top, messagename, Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);
            foreach (Moji moji in messagemojilist)
            {
                DX.DrawStringToHandle(moji.rect.left, moji.rect.top, moji.text, moji.color, Config.FONT, Config.FONTEDGECOLOR);
            }

            //三角
            if (iswaitnext)
            {
                // The marker shows only while the blink timer is above a third of its max, so it
                // is hidden for part of each cycle.
                if (sankakutimer.timer > sankakutimer.timermax / 3)
                {
                    DX.DrawStringToHandle((int)vnextdelta.x, (int)vnextdelta.y, "▼", Config.FONTSUBCOLOR, Config.FONT, Config.FONTEDGECOLOR);
                }
            }
        }
    }
}

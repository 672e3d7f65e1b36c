/*
 * Runs the 3D action stage. Init reads a map file into lists of blocks, obstacles, decorations,
 * events, enemies and the player. Run handles one frame: it first deals with game-mode changes,
 * menus and messages, then reads input, moves and collides everything, steps the timers, settles
 * the player's state and draws. Objects are driven by pattern scripts (rows of commands read by
 * SetPattern), and map rows and event strings of paired tokens are read by SetMapObject and
 * SetEvent. The lists, timers, camera vectors, the Status object and the static Config and DataSet
 * fields are shared by all these methods, so the order inside Run matters: targeting and input
 * come before RunSetCamera, RunObject, RunTimer and RunPlayerAfter, and Draw comes last. SetEmpty
 * must clear the old stage before Init builds a new one, and SaveData and LoadData keep save slots
 * as key=value lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using DxLibDLL;
namespace Zensalix
{
    /// <summary>
    /// Keeps all state of one stage in fields. The overrides Init, Run and Draw are the entry
    /// points; the other members are helpers that these reach directly or through each other.
    /// </summary>
    public class Action : GameProcess
    {
        /// <summary>
        /// Music handle recorded at the end of each normal Init, after the map rows have chosen the
        /// track. After a game over, Init writes it back and replaces whatever the reloaded rows
        /// set.
        /// </summary>
        int musichandleinit;
        /// <summary>
        /// Default jumptimer length. A running jump stretches jumptimer to 24, and RunPlayerAfter
        /// puts this value back once jumptimer is at zero.
        /// </summary>
        private const int jumptimerdef = 12;
        private bool iscamerajump;
        /// <summary>
        /// Guard for SetEmpty: repeated calls do nothing until Init clears it after building the
        /// new stage.
        /// </summary>
        private bool isempty;
        /// <summary>
        /// True when the block-jump target is under 100 units away. SetJumpJump then starts
        /// jumpjumptimer near its midpoint, so only the descending part of the arc plays.
        /// </summary>
        private bool isjumpjumpshort;
        /// <summary>
        /// True when the target block's position is at or above the player. In the second half of
        /// the arc RunInput then subtracts only 2 from vertical velocity instead of 10.
        /// </summary>
        private bool isjumpjumpup;
        /// <summary>
        /// Set by a double tap, meaning a press of LEFT or RIGHT while movekeytimer is non-zero.
        /// Cleared on the first frame with neither key hit. Selects rrun over walk.
        /// </summary>
        private bool isrunning;
        /// <summary>
        /// Set by a first jump taken while runningtimer is non-zero. RunInput then forces 2 * rrun
        /// = 20 along the facing and ignores LEFT and RIGHT until landing or jumptimer reaching
        /// zero clears it.
        /// </summary>
        private bool isrunningjumpzero;
        /// <summary>
        /// A combo step queued by holding Z late in cattacktimer. SetCAttackReserve plays it once
        /// cattacktimer2 is at zero and then clears the flag.
        /// </summary>
        private bool iscattackreserve;
        /// <summary>
        /// Third combo step is active; SetCAttack2 adds a spinning sword effect each frame while
        /// this and cattacktimer2 hold. RunPlayerAfter clears it when both attack timers are zero
        /// and nothing is queued.
        /// </summary>
        private bool iscattack3;
        /// <summary>
        /// Makes the first DrawSetCamera after Init place the camera directly, skipping every
        /// smoothing queue. That call clears it.
        /// </summary>
        private bool isinitcamera;
        /// <summary>
        /// True during Init's two warm-up RunObject passes. On the first pass SetPattern does
        /// nothing; with isinitrun2 also set it runs only rows marked init. Player contact with
        /// events is not tested while this is set.
        /// </summary>
        private bool isinitrun;
        private bool isinitrun2;
        /// <summary>
        /// Set by DrawFadeOut when the fade-out timer reaches its last tick, so a full black box
        /// keeps being drawn after that timer is back at zero. DrawFadeIn and entering END mode
        /// clear it.
        /// </summary>
        private bool isfadeout;
        /// <summary>
        /// Set by the skipmessage event; while it holds, SetMessage returns at once. Init clears
        /// it.
        /// </summary>
        private bool isskipmessage;
        /// <summary>
        /// Pending player placement from the setplayer event. The next p or player map row uses
        /// vsetplayer instead of its own x, y, z columns.
        /// </summary>
        private bool issetplayer;
        private DX.VECTOR vsetplayer;
        /// <summary>
        /// Per-frame velocity of a block jump. SetJumpJump computes it once: the gap to 50 above
        /// the target block's top, divided by the frames the jump lasts.
        /// </summary>
        private DX.VECTOR vjumpjumpvelocity;
        /// <summary>
        /// Zero-based block index from the setplayer event, -1 for none. When set, the next player
        /// row stands the player on that block and clears the pending placement.
        /// </summary>
        private int setplayeridoverblock;
        /// <summary>
        /// Text drawn together with the slot number while savedtimer is non-zero after SaveData.
        /// </summary>
        private const string savedtitle = "オートセーブしました";
        /// <summary>
        /// Shared constant 20. It is the number of camera smoothing frames restored by the care
        /// event, the threshold of isnodamagemove, a FireWork argument, and the scroll speed of the
        /// white line in DrawRunImokon.
        /// </summary>
        private const int cameranum = 20;
        /// <summary>
        /// Free camera point. RunInputEditor moves it 10 units per call and writes it into the
        /// followed object's position.
        /// </summary>
        private DX.VECTOR vcameraactor;
        private DX.VECTOR vcamera;
        /// <summary>
        /// Camera offset before yaw rotation, (cameralength, cameraheight, 0). RefreshCameraParam
        /// rebuilds it, and DrawSetCamera rotates it around the followed object.
        /// </summary>
        private DX.VECTOR vcamerabase;
        private DX.VECTOR vcameratarget;
        /// <summary>
        /// Look-at offset before rotation, (0, cameraheight, camerawidth). The cam events set its z
        /// to 0 when following events, blocks or enemies, and back to camerawidth for the player.
        /// </summary>
        private DX.VECTOR vcameratargetbase;
        /// <summary>
        /// Yaw used by the previous DrawSetCamera call; compared with the new yaw to decide whether
        /// a smooth turn must be queued.
        /// </summary>
        private float vcameraradianpre;
        /// <summary>
        /// Queue of per-frame yaw steps; DrawSetCamera consumes one per call.
        /// </summary>
        private List<float> vcameraradianadds;
        /// <summary>
        /// Queued offsets added to the look-at point, each a shrinking share of a sudden change, so
        /// the view slides instead of snapping.
        /// </summary>
        private List<DX.VECTOR> vcameratargetadds;
        /// <summary>
        /// Eye point that RunSetCamera places cameraviewlength away from the look-at point, along
        /// the current view line.
        /// </summary>
        private DX.VECTOR vcameraview;
        private DX.VECTOR vcamerapre;
        private DX.VECTOR vcameratargetpre;
        /// <summary>
        /// Queued offsets for the camera position, built when it moves 100 units or more in one
        /// frame. The first offset puts the camera back where it was; the rest shrink linearly.
        /// </summary>
        private List<DX.VECTOR> vcameraadds;
        /// <summary>
        /// Screen positions of the enemy and enemy-shot lock-on markers, Common.VEmpty when there
        /// is none.
        /// </summary>
        private DX.VECTOR venemytargetscreen;
        private DX.VECTOR vbullettargetscreen;
        /// <summary>
        /// Pending offsets, five per target change, that slide each marker from its old screen spot
        /// to the new one.
        /// </summary>
        private List<DX.VECTOR> venemytargetscreenlist;
        private List<DX.VECTOR> vbullettargetscreenlist;
        private List<FireWork> fireworks;
        /// <summary>
        /// Counts of enemies and enemy shots on camera and in front of the player, gathered during
        /// targeting. Run uses them to detect that every candidate was passed over as already
        /// locked.
        /// </summary>
        private int targetenum;
        private int targetbnum;
        /// <summary>
        /// Backing fields of enemiesnum and bulletsnum.
        /// </summary>
        private int numen;
        private int numbu;
        /// <summary>
        /// Distance from each target to the segment between player.pos8 and pos9, float.MaxValue
        /// with no target. The smaller of the two picks the target used; ties go to the enemy.
        /// </summary>
        private float enemytargetlength;
        private float bullettargetlength;
        /// <summary>
        /// Last position where the player stood. Falling to dangery or below returns the player
        /// here.
        /// </summary>
        private DX.VECTOR safepoint;
        /// <summary>
        /// Centre of the reflecting sphere, 30 units above the player, refreshed in RunInput while
        /// Config.IsRibon is on.
        /// </summary>
        private DX.VECTOR ribonpoint;
        /// <summary>
        /// Set by the y map row, which also gives a fixed height, and by the c event.
        /// </summary>
        private bool iscamerafixedy;
        private float camerafixedy;
        /// <summary>
        /// Key names in the order SaveData writes them. LoadData matches the same strings, so both
        /// sides must change together.
        /// </summary>
        private string[] saveparams = new string[] { "map", "life", "magic", "seed", "tstop", "idplayer", "totaltime", "playername", "mapname1", "mapname2", "context", "ext" };
        /// <summary>
        /// Alpha passed to Help.Run during play.
        /// </summary>
        private int helpalpha = 100;
        /// <summary>
        /// Horizontal speeds per frame: walking 5, running 10, combo dash 20.
        /// </summary>
        private float walk = 5f;
        private float rrun = 10f;
        private float cattackrun = 20f;
        /// <summary>
        /// A jump sets vertical velocity to 40; during a combo it is halved, and a running jump
        /// uses two thirds (about 26.7). gun is the speed of player shots.
        /// </summary>
        private float jump = 40f;
        private float gun = 30f;
        /// <summary>
        /// Twice the screen width. The targeting methods start their best distance just above it
        /// before the first candidate replaces it.
        /// </summary>
        private float gunrange = Config.WIDTH * 2;
        /// <summary>
        /// Each frame subtracts 2 from vertical velocity, down to -16. A 40-unit jump therefore
        /// rises for about 20 frames and then falls no faster than 16 per frame.
        /// </summary>
        private float gravity = -2f;
        private float gravitymax = -16f;
        /// <summary>
        /// Jumps used since the player last stood, shared by SetJump and SetJumpJump. At 3, no jump
        /// starts until landing resets the count.
        /// </summary>
        private int jumpcount = 0;
        private int jumpcountmax = 3;
        /// <summary>
        /// Current combo step: 0 when idle, 1 after a standing first slash, 2 and 3 for queued
        /// follow-ups.
        /// </summary>
        private int cattackcount = 0;
        /// <summary>
        /// Height at or below which the player is put back on safepoint and enemies or obstacles
        /// are removed.
        /// </summary>
        private int dangery = -500;
        /// <summary>
        /// Distance limit for IsFarObject, measured with the vertical gap doubled. Enemies beyond
        /// it are not updated.
        /// </summary>
        private int farlength = 3800;
        /// <summary>
        /// Experience value that gives an experience ball full size in SetExp.
        /// </summary>
        private int expperball = 100;
        /// <summary>
        /// Play-time counter. Run adds 16 on each frame without a wait or message, and Init records
        /// the value at stage entry in totaltimestagestart.
        /// </summary>
        private ulong totaltimestagestart = 0;
        private ulong totaltime = 0;
        /// <summary>
        /// Cross-fade counter for music changes. RunSound lowers the old track over musictimermax
        /// (32) frames before starting the new one.
        /// </summary>
        private int musictimer = 0;
        private int musictimermax = 32;
        /// <summary>
        /// Started when LEFT or RIGHT stops being hit. Pressing a direction again while it is
        /// non-zero starts running.
        /// </summary>
        private Timer movekeytimer = new Timer(8);
        /// <summary>
        /// Footstep intervals. RunPlayerAfter plays the run sound each time one of them wraps to
        /// zero while the player runs or walks on the ground.
        /// </summary>
        private Timer rruntimer = new Timer(10);
        /// <summary>
        /// Started when running begins. While it is non-zero, a first jump becomes a running jump.
        /// </summary>
        private Timer runningtimer = new Timer(10);
        private Timer walktimer = new Timer(24);
        /// <summary>
        /// Cooldown after a jump; SetJump needs it at zero.
        /// </summary>
        private Timer jumptimer = new Timer(12);
        /// <summary>
        /// guntimer gates single shots. guntimer2 spans a C-key burst: every fourth tick of it
        /// fires again, and each burst shot costs magic.
        /// </summary>
        private Timer guntimer = new Timer(12);
        private Timer guntimer2 = new Timer(36);
        /// <summary>
        /// cattacktimer times the slash and the window for chaining. cattacktimer2 is the dash time
        /// of a queued step; during it RunInput calls SetCAttack2 instead of normal movement.
        /// </summary>
        private Timer cattacktimer = new Timer(32);
        private Timer cattacktimer2 = new Timer(12);
        /// <summary>
        /// Cooldown between SHIFT toggles of time stop or ribbon.
        /// </summary>
        private Timer timestoptimer = new Timer(16);
        /// <summary>
        /// Invincibility after damage, also started by Init. SetDamage does nothing until it is
        /// back at zero, and DrawPlayer blinks the player meanwhile.
        /// </summary>
        private Timer nodamagetimer = new Timer(100);
        /// <summary>
        /// General pause after messages, menus and map changes. SetWait replaces its length (50 by
        /// default) before starting it.
        /// </summary>
        private Timer waittimer = new Timer(500);
        /// <summary>
        /// Event countdown. The timer event replaces it with a new length, and timerlimit tests
        /// whether it has reached zero.
        /// </summary>
        private Timer eventtimer = new Timer(500);
        /// <summary>
        /// How long the autosave notice stays on screen.
        /// </summary>
        private Timer savedtimer = new Timer(187);
        /// <summary>
        /// Duration of the level-up text; it only runs in Imokon mode.
        /// </summary>
        private Timer leveluptimer = new Timer(250);
        private Timer weaponbreaktimer = new Timer(50);
        /// <summary>
        /// Length of the Imokon special sequence drawn by DrawRunImokon. While it is non-zero,
        /// isnotmove holds and the player takes no input.
        /// </summary>
        private Timer immagictimer = new Timer(100);
        /// <summary>
        /// Joypad vibration span. Run starts it when Config.IsShock is set and vibrates the pad on
        /// each frame while it is non-zero.
        /// </summary>
        private Timer shocktimer = new Timer(25);
        private Timer camerajumptimer = new Timer(50);
        /// <summary>
        /// Block-jump duration. While it is non-zero the player follows vjumpjumpvelocity with no
        /// gravity applied.
        /// </summary>
        private Timer jumpjumptimer = new Timer(30);
        /// <summary>
        /// Frame time of the block-jump cursor animation. RunTimer advances idblockjumpcursor each
        /// time it returns to zero.
        /// </summary>
        private Timer blockjumpcursortimer = new Timer(20);
        private float camerawidth = Config.CAMERAWIDTH;
        private float cameraheight = Config.CAMERAHEIGHT;
        /// <summary>
        /// cameralength is the camera's distance from its target. cameraviewlength is the distance
        /// RunSetCamera uses for the view applied before objects run.
        /// </summary>
        public float cameralength = 7500f;
        public float cameraviewlength = 3000f;
        /// <summary>
        /// Screen position of the autosave notice: 240 from the right edge and 70 from the bottom.
        /// </summary>
        private static int savedx = Config.WIDTH - 240;
        private static int savedy = Config.HEIGHT - 70;

        /// <summary>
        /// Animation indexes that RunPlayerAfter passes to SetIdAnime.
        /// </summary>
        private enum animetype : int
        {
            state = 0,
            walk = 1,
            run = 2,
            jump1 = 3,
            jump2 = 4,
        }

        #region 各オブジェクト
        /// <summary>
        /// Placeholder status until a new game, a loaded slot or an event replaces it.
        /// </summary>
        Status status = new Status(1, 1, 1, 1);
        /// <summary>
        /// Graphic handles for the time-stop overlay and the two lock-on markers; -1 until SetEmpty
        /// fetches them.
        /// </summary>
        int ghtimestop = -1;
        int ghtargetenemy = -1;
        int ghtargetbullet = -1;

        GameObject3D player = null;
        /// <summary>
        /// The enemy whose map name is boss. It gets the large bar at the top right instead of a
        /// bar over its head, and the blife events read it.
        /// </summary>
        GameObject3D boss = null;
        /// <summary>
        /// Stage object lists, recreated by SetEmpty and filled by SetMapObject. Map rows and
        /// events refer to blocks and enemies by position in these lists, so the list order is the
        /// order of the file.
        /// </summary>
        List<GameObject3D> enemies = null;
        /// <summary>
        /// Player shots and enemy shots. A reflected enemy shot moves from bulletenemies into
        /// bulletplayers.
        /// </summary>
        List<GameObject> bulletplayers = null;
        List<GameObject> bulletenemies = null;
        List<GameObject3D> blocks = null;
        /// <summary>
        /// Names kept in step with blocks, used by GetBlock to find a parent block by name.
        /// </summary>
        List<string> blocknames = null;
        List<GameObject3D> obstacles = null;
        List<GameObject3D> events = null;
        /// <summary>
        /// Invisible event holders whose event strings SetEvent runs every frame, with no contact
        /// needed.
        /// </summary>
        List<GameObject3D> autoevents = null;
        List<GameObject3D> decos = null;
        /// <summary>
        /// Hit sparks, jump puffs and, in Imokon mode, experience balls.
        /// </summary>
        List<GameObject> effects = null;
        /// <summary>
        /// Sword effects. affectplayers hurt enemies, enemy shots and obstacles; affectenemies hurt
        /// the player and obstacles.
        /// </summary>
        List<GameObject> affectplayers = null;
        List<GameObject> affectenemies = null;
        List<Graph> backs = null;
        List<Numeric> numerics = null;
        /// <summary>
        /// Object the camera follows, normally the player. objcameratargetpre holds its value from
        /// the previous DrawSetCamera; a difference restarts the smoothing queues.
        /// </summary>
        GameObject3D objcameratarget = null;
        GameObject3D objcameratargetpre = null;
        /// <summary>
        /// Current lock-on targets, chosen again every frame by SetTargetEnemy and SetTargetBullet.
        /// </summary>
        GameObject3D enemytarget = null;
        GameObject bullettarget = null;
        /// <summary>
        /// Nearest block-jump block in front of the player, or null. SetJumpJump aims at it.
        /// </summary>
        GameObject3D blockjumptarget = null;
        /// <summary>
        /// Serial ids of enemies and enemy shots already aimed at by a player shot in flight.
        /// Targeting passes over them, so successive shots spread across targets.
        /// </summary>
        List<int> idenemytargetlist = null;
        List<int> idbullettargetlist = null;
        /// <summary>
        /// Radius of the reflecting sphere around ribonpoint.
        /// </summary>
        float ribonradius = 100f;
        #endregion

        /// <summary>
        /// Resets the help and select screens only; the stage itself is built later by Init.
        /// </summary>
        public Action()
        {
            Help.Init();
            Select.Init();
        }

        /// <summary>
        /// Clears the current stage. It zeroes the timers, fetches the marker graphics, resets
        /// camera and targets, then disposes every object in each list and replaces the list with
        /// an empty one. The casts match what SetMapObject and the shot and effect helpers put into
        /// each list.
        /// </summary>
        private void SetEmpty()
        {
            if (isempty)
            {
                return;
            }
            isempty = true;


            // Leaves the shared key timer non-zero, so checks that need Config.keytimer.IsZero,
            // such as ESC and SPACE, wait until it returns to zero.
            Config.keytimer.timer = 1;
            this.movekeytimer.timer = 0;
            this.rruntimer.timer = 0;
            this.walktimer.timer = 0;
            this.jumptimer.timer = 0;
            this.guntimer.timer = 0;
            this.guntimer2.timer = 0;
            this.cattacktimer.timer = 0;
            this.timestoptimer.timer = 0;
            this.nodamagetimer.timer = 0;
            this.waittimer.timer = 0;
            this.eventtimer.timer = 0;
            this.leveluptimer.timer = 0;
            this.weaponbreaktimer.timer = 0;
            this.immagictimer.timer = 0;
            this.shocktimer.timer = 0;
            Config.demotimer.timer = 0;
            this.blockjumpcursortimer.timer = 0;
            this.jumpjumptimer.timer = 0;
            this.runningtimer.timer = 0;

            // Object id counters restart from zero for the new stage.
            this.enemiesnum = 0;
            this.bulletsnum = 0;
            this.idblockjumpcursor = 0;
            // Marker graphics are fetched again on every clear; only the first frame of each
            // target marker is kept.
            ghtimestop = DataSet.GetGHTimeStop();
            ghtargetenemy = DataSet.GetGHTargetEnemy()[0];
            ghtargetbullet = DataSet.GetGHTargetBullet()[0];
            ghblockjumpcursors = DataSet.GetGHBlockJumpCursor();
            ghblockjumpcursors2 = DataSet.GetGHBlockJumpCursor2();


            waittimer.timer = 0;
            // Camera vectors are emptied here. Init then sets isinitcamera, so the first
            // DrawSetCamera rebuilds them without smoothing.
            vcamera = Common.VEmpty;
            this.vcamerapre = Common.VEmpty;
            this.vcameratarget = Common.VEmpty;
            this.vcameratargetpre = Common.VEmpty;
            this.vcameraview = Common.VEmpty;
            this.objcameratarget = null;
            this.objcameratargetpre = null;
            this.enemytarget = null;
            this.bullettarget = null;
            this.boss = null;
            this.blockjumptarget = null;
            #region chage
            if (blocks != null)
            {
                while (0 < blocks.Count)
                {
                    ((Cube)blocks[0]).Dispose();
                    blocks[0] = null;
                    blocks.RemoveAt(0);
                }
                while (0 < blocknames.Count)
                {
                    blocknames[0] = null;
                    blocknames.RemoveAt(0);
                }
                blocks = null;
                blocknames = null;
            }
            blocks = new List<GameObject3D>();
            blocknames = new List<string>();
            if (obstacles != null)
            {
                while (0 < obstacles.Count)
                {
                    ((Cube)obstacles[0]).Dispose();
                    obstacles[0] = null;
                    obstacles.RemoveAt(0);
                }
                obstacles = null;
            }
            obstacles = new List<GameObject3D>();
            if (decos != null)
            {
                while (0 < decos.Count)
                {
                    if (decos[0] is Plane)
                        ((Plane)decos[0]).Dispose();
                    else
                        ((Cube)decos[0]).Dispose();
                    decos[0] = null;
                    decos.RemoveAt(0);
                }
                decos = null;
            }
            decos = new List<GameObject3D>();
            if (events != null)
            {
                while (0 < events.Count)
                {
                    ((Cube)events[0]).Dispose();
                    events[0] = null;
                    events.RemoveAt(0);
                }
                events = null;
            }
            events = new List<GameObject3D>();
            if (autoevents != null)
            {
                while (0 < autoevents.Count)
                {
                    ((Cube)autoevents[0]).Dispose();
                    autoevents[0] = null;
                    autoevents.RemoveAt(0);
                }
                autoevents = null;
            }
            autoevents = new List<GameObject3D>();
            if (enemies != null)
            {
                while (0 < enemies.Count)
                {
                    if (enemies[0] is Cube)
                        ((Cube)enemies[0]).Dispose();
                    else
                        ((Model)enemies[0]).Dispose();
                    enemies[0] = null;
                    enemies.RemoveAt(0);
                }
                enemies = null;
            }
            enemies = new List<GameObject3D>();
            if (effects != null)
            {
                while (0 < effects.Count)
                {
                    ((Graph)effects[0]).Dispose();
                    effects[0] = null;
                    effects.RemoveAt(0);
                }
                effects = null;
            }
            effects = new List<GameObject>();
            if (affectplayers != null)
            {
                while (0 < affectplayers.Count)
                {
                    ((Graph)affectplayers[0]).Dispose();
                    affectplayers[0] = null;
                    affectplayers.RemoveAt(0);
                }
                affectplayers = null;
            }
            affectplayers = new List<GameObject>();
            if (affectenemies != null)
            {
                while (0 < affectenemies.Count)
                {
                    ((Graph)affectenemies[0]).Dispose();
                    affectenemies[0] = null;
                    affectenemies.RemoveAt(0);
                }
                affectenemies = null;
            }
            affectenemies = new List<GameObject>();
            if (backs != null)
            {
                while (0 < backs.Count)
                {
                    backs[0].Dispose();
                    backs[0] = null;
                    backs.RemoveAt(0);
                }
                backs = null;
            }
            backs = new List<Graph>();
            if (numerics != null)
            {
                while (0 < numerics.Count)
                {
                    numerics[0].Dispose();
                    numerics[0] = null;
                    numerics.RemoveAt(0);
                }
                numerics = null;
            }
            numerics = new List<Numeric>();
            if (this.fireworks != null)
            {
                while (0 < this.fireworks.Count)
                {
                    this.fireworks[0].Dispose();
                    this.fireworks[0] = null;
                    this.fireworks.RemoveAt(0);
                }
                this.fireworks = null;
            }
            this.fireworks = new List<FireWork>();
            if (bulletplayers != null)
            {
                while (0 < bulletplayers.Count)
                {
                    if (bulletplayers[0] is Graph)
                        ((Graph)bulletplayers[0]).Dispose();
                    else
                        ((Model)bulletplayers[0]).Dispose();
                    bulletplayers[0] = null;
                    bulletplayers.RemoveAt(0);
                }
                bulletplayers = null;
            }
            bulletplayers = new List<GameObject>();
            if (bulletenemies != null)
            {
                while (0 < bulletenemies.Count)
                {
                    if (bulletenemies[0] is Graph)
                        ((Graph)bulletenemies[0]).Dispose();
                    else
                        ((Model)bulletenemies[0]).Dispose();
                    bulletenemies[0] = null;
                    bulletenemies.RemoveAt(0);
                }
                bulletenemies = null;
            }
            bulletenemies = new List<GameObject>();
            if (this.venemytargetscreenlist != null)
            {
                while (0 < this.venemytargetscreenlist.Count)
                {
                    this.venemytargetscreenlist.RemoveAt(0);
                }
                this.venemytargetscreenlist = null;
            }
            this.venemytargetscreenlist = new List<DX.VECTOR>();
            if (this.vbullettargetscreenlist != null)
            {
                while (0 < this.vbullettargetscreenlist.Count)
                {
                    this.vbullettargetscreenlist.RemoveAt(0);
                }
                this.vbullettargetscreenlist = null;
            }
            this.vbullettargetscreenlist = new List<DX.VECTOR>();
            if (this.idenemytargetlist != null)
            {
                while (0 < this.idenemytargetlist.Count)
                {
                    this.idenemytargetlist.RemoveAt(0);
                }
                this.idenemytargetlist = null;
            }
            this.idenemytargetlist = new List<int>();
            if (this.idbullettargetlist != null)
            {
                while (0 < this.idbullettargetlist.Count)
                {
                    this.idbullettargetlist.RemoveAt(0);
                }
                this.idbullettargetlist = null;
            }
            this.idbullettargetlist = new List<int>();
            #endregion chage

            Common.SetClearGC();

        }

        /// <summary>
        /// 初期化を行う
        /// </summary>
        public override void Init()
        {
            // Forced message skipping is turned off for the new stage.
            Config.IsMessageSkipForce = false;
            // With no map chosen, as on the title screen, there is nothing to build.
            if (DataSet.mapfilename == "")
            {
                return;
            }
            Common.DrawLoad();
            savedtimer.timer = 0;
            // Continuing a saved game loads the chosen slot. SetData reads Config.IsContinue, so
            // it copies the saved play time only because the flag is cleared after the call.
            if (Config.IsContinue)
            {
                this.SetData(this.LoadData(Config.IdSaveData));
                Config.IsContinue = false;
            }
            else
            {
                // After a game over the slot is reloaded, status included, unless this is the
                // tutorial. Play time keeps counting because IsContinue is false.
                if (Config.IsGameover)
                {
                    if (Config.IsTurorial)
                    {
                    }
                    else
                    {
                        this.SetData(this.LoadData(Config.IdSaveData));
                    }
                }
                else
                {
                    // Moving to another map autosaves with context clear when issave allows it:
                    // not in the demo, not in the tutorial, and only when a previous map exists.
                    // Otherwise play time restarts at zero.
                    if (issave)
                    {
                        DataSet.mapcontext = "clear";
                        this.SaveData();
                    }
                    else
                    {
                        totaltime = 0;
                    }
                }
            }
            // The fade-in starts here, and the stage start time is recorded, so isinitaction stays
            // true until play time first advances.
            Config.fadeintimer.Start();
            totaltimestagestart = totaltime;


            // SetEmpty acts only once per clear, so isempty is reset right after it to allow the
            // next clear.
            this.SetEmpty();
            #region setchage
            isempty = false;

            Config.IsAction = true;
            Config.IsRain = false;
            Config.IsInitAction = true;
            Config.IsMessage = false;
            Config.IsStatus = true;
            // Camera distance comes from Config.CAMERALENGTH, with the fog ending at 6000 (0.8 of
            // 7500).
            this.SetCameraParam(Config.CAMERALENGTH, 3000, 7500);
            this.RefreshCameraParam();
            // Fresh smoothing queues for the new stage.
            this.vcameraradianadds = new List<float>();
            this.vcameratargetadds = new List<DX.VECTOR>();
            this.vcameraadds = new List<DX.VECTOR>();
            // The player model depends on the mode: model 6 in Imokon mode, the Mami model, or the
            // usual player model.
            if (Config.IsImokon)
            {
                player = new Model(0, 0, 0, DataSet.GetModel(6));
            }
            else
            {
                if (Config.IsMami)
                {
                    player = new Model(0, 0, 0, DataSet.GetMDMami());
                }
                else
                {
                    player = new Model(0, 0, 0, DataSet.GetMDPlayer());
                }
            }
            // The player is a character with gravity. Its yaw starts at -π/2, and vcameraradianpre
            // copies it so the first camera yaw needs no turn.
            player.ischara = true;
            player.isgravity = true;
            player.radian.y = DX.PI_F / 2 * -1;
            vcameraradianpre = player.radian.y;
            player.isnocamera = true;
            player.isrightpre = player.isright;
            // A new game's status is made before the map rows, which set its name and condition.
            if (!Config.IsTurorial && DataSet.IsStartGame)
            {
                this.status = new Status(8, 8, 1000, 1000);
            }
            this.status.SetVisible(true);
            this.status.SetClearCondition("");

            // Each row of the map file is handled in file order. Rows refer to earlier blocks and
            // enemies by index, so their order in the file decides what links to what.
            DataSet.mapdatalist = Common.GetFileStrings(Config.DIRMAP + DataSet.mapfilename);
            foreach (string[] strs in DataSet.mapdatalist)
            {
                this.SetMapObject(strs);
            }
            // The tutorial fixes the player look at 0 and the seeds at 2, and forces time stop to
            // be available except in Imokon mode.
            if (Config.IsTurorial)
            {
                Config.IdPlayer = 0;
                this.status.Seed = 2;
                if (!Config.IsImokon)
                {
                    Config.IsForceTStop = true;
                }
            }
            else if (DataSet.IsStartGame)
            {
                // The new game's slot is written once its status is made.
                if (this.issavestart)
                {
                    this.status.Seed = 0;
                    DataSet.mapcontext = "clear";
                    this.SaveData();
                }
            }
            // Marking the map as loaded keeps Run from calling Init again until an event changes
            // DataSet.mapfilename or forces a change.
            DataSet.mapfilenamepre = DataSet.mapfilename;


            // HUD graphics are chosen after the map rows, because their events may have replaced
            // the status.
            this.SetStatusGra(this.status, Config.IdPlayer, Config.IsMami);
            status.SetRecord(false);

            // Outside Mami and Imokon modes the look is set per IdPlayer. Ids 0 and 1 texture mesh
            // 3 and hide mesh 4; id 2 textures mesh 1 and shows mesh 4; other ids leave the model
            // as loaded.
            if (!Config.IsMami && !Config.IsImokon)
            {
                switch (Config.IdPlayer)
                {
                    case 0:
                        player.SetTexture(DataSet.GetGraph(90)[0], 3);
                        player.SetMeshVisible(true, 3);
                        player.SetMeshVisible(false, 4);
                        break;
                    case 1:
                        player.SetTexture(DataSet.GetGraph(91)[0], 3);
                        player.SetMeshVisible(true, 3);
                        player.SetMeshVisible(false, 4);
                        break;
                    case 2:
                        player.SetTexture(DataSet.GetGraph(92)[0], 1);
                        player.SetMeshVisible(false, 3);
                        player.SetMeshVisible(true, 4);
                        break;
                }
            }

            Help.SetHelp(Config.HELPTYPE.GAME);
            Config.IsTimeStop = false;
            Config.IsPause = false;
            // After a game over, the track noted at the last normal Init replaces the one the map
            // rows chose. Otherwise the map's track is noted for a later retry.
            if (Config.IsGameover)
            {
                DataSet.musichandle = musichandleinit;
            }
            else
            {
                musichandleinit = DataSet.musichandle;
            }
            Config.IsGameover = false;
            // A short invincibility covers the first moments of the stage.
            nodamagetimer.Start();
            objcameratarget = player;
            objcameratargetpre = player;
            this.isinitcamera = true;
            this.isinitrun = true;
            // Messages are held off during the warm-up so both RunObject passes run as gameplay.
            // The flag is restored afterwards.
            bool iscnangemessage = Config.IsMessage;
            Config.IsMessage = false;
            this.isskipmessage = false;
            // Warm-up: the camera is placed without smoothing, then objects run once with patterns
            // frozen and once more running only rows marked init. Objects thus start in their
            // prepared state before the first drawn frame.
            DX.ClearDrawScreen();
            this.DrawSetCamera();
            this.RunSetCamera();
            this.RunObject();
            this.isinitrun2 = true;
            this.RunObject();
            // The block-jump target is chosen once so the cursor is right on the first frame.
            this.SetTargetBlockJump();
            Config.IsMessage = iscnangemessage;
            this.isinitrun = false;
            this.isinitrun2 = false;
            this.isrunning = false;
            this.isjumpjumpshort = false;
            // Any pending forced map change is consumed by this Init.
            Config.IsForceChangeMap = false;
            Config.IsInitAction = false;
            Help.Init();
            DataSet.SetDeleteResource();
            #endregion setchage
        }

        /// <summary>
        /// 解放する
        /// </summary>
        private void Dispose()
        {
            // Releases only the player model; SetEmpty releases the stage lists.
            player.Dispose();
        }

        private void RunInputEditor()
        {
            // Camera-actor mode: the arrow keys move vcameraactor 10 units per call in x and y,
            // and the followed object is placed there.
            if (Common.IsPreKeyHitLEFT)
            {
                vcameraactor.x -= 10;
            }
            else if (Common.IsPreKeyHitRIGHT)
            {
                vcameraactor.x += 10;
            }
            if (Common.IsPreKeyHitUP)
            {
                vcameraactor.y += 10;
            }
            else if (Common.IsPreKeyHitDOWN)
            {
                vcameraactor.y -= 10;
            }
            this.objcameratarget.position = vcameraactor;
        }

        /// <summary>
        /// 入力を処理する
        /// </summary>
        private void RunInput()
        {
            // Facing before this frame's input is saved, so later code in the frame can detect a
            // turn, as DrawSetCamera does for its queues.
            player.isrightpre = player.isright;
            // The Imokon special sequence freezes the player completely.
            if (isnotmove)
            {
            }
            else if (isjumpjumping)
            {
                // Block jump: the planned velocity is reused every frame. In the first half of
                // jumpjumptimer 10 is added to the rise, and in the second half 10 is taken away,
                // so the extra height cancels out. A higher target only loses 2 per frame, which
                // leaves the player above the block when the timer ends.
                player.velocity = vjumpjumpvelocity;
                if (jumpjumptimer.timer < jumpjumptimer.timermax / 2)
                {
                    player.velocity.y += 10;
                }
                else
                {
                    if (isjumpjumpup)
                    {
                        player.velocity.y -= 2;
                    }
                    else
                    {
                        player.velocity.y -= 10;
                    }
                }
            }
            else
            {
                // A queued combo step fires before this frame's keys are read.
                this.SetCAttackReserve();
                // While cattacktimer2 runs, the combo dash of SetCAttack2 replaces walking,
                // jumping and C shots.
                if (!this.cattacktimer2.IsZero)
                {
                    this.SetCAttack2();
                }
                else
                {
                    #region Onary;
                    // A running jump keeps a fixed speed of 20 along the facing.
                    if (isrunningjumpzero)
                    {
                        if (player.isright)
                        {
                            player.velocity.x = rrun * 2;
                        }
                        else
                        {
                            player.velocity.x = -rrun * 2;
                        }
                    }
                    // LEFT keeps running if already running, starts running on a second press
                    // within movekeytimer, and otherwise walks at 5. The footstep timer of
                    // whichever gait is used is started.
                    if (Common.IsKeyHitLEFT)
                    {
                        if (!isrunningjumpzero)
                        {
                            if (isrunning)
                            {
                                player.velocity.x = -rrun;
                                if (rruntimer.IsZero)
                                {
                                    rruntimer.Start();
                                }
                            }
                            else
                            {
                                // Example: release LEFT, press it again before movekeytimer
                                // returns to zero, and the player runs at 10 instead of walking at
                                // 5.
                                if (movekeytimer.timer > 0)
                                {
                                    isrunning = true;
                                    runningtimer.Start();
                                    player.velocity.x = -rrun;
                                    if (rruntimer.IsZero)
                                    {
                                        rruntimer.Start();
                                    }
                                }
                                else
                                {
                                    player.velocity.x = -walk;
                                    if (walktimer.IsZero)
                                    {
                                        walktimer.Start();
                                    }
                                }
                            }
                        }
                    }
                    else if (Common.IsKeyHitRIGHT)
                    {
                        // RIGHT mirrors LEFT with positive speeds.
                        if (!isrunningjumpzero)
                        {
                            if (isrunning)
                            {
                                player.velocity.x = rrun;
                                if (rruntimer.IsZero)
                                {
                                    rruntimer.Start();
                                }
                            }
                            else
                            {
                                if (movekeytimer.timer > 0)
                                {
                                    isrunning = true;
                                    runningtimer.Start();
                                    player.velocity.x = rrun;
                                    if (rruntimer.IsZero)
                                    {
                                        rruntimer.Start();
                                    }
                                }
                                else
                                {
                                    player.velocity.x = walk;
                                    if (walktimer.IsZero)
                                    {
                                        walktimer.Start();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With neither direction hit, a key still flagged by IsPreKeyHit starts
                        // movekeytimer for the double tap, and running stops.
                        if (Common.IsPreKeyHitLEFT)
                        {
                            movekeytimer.Start();
                        }
                        if (Common.IsPreKeyHitRIGHT)
                        {
                            movekeytimer.Start();
                        }
                        isrunning = false;
                    }
                    // DOWN starts a block jump and X a normal jump; both draw on the same
                    // jumpcount.
                    if (Common.IsKeyHitDOWN)
                    {
                        SetJumpJump();
                    }
                    if (Common.IsKeyHitX)
                    {
                        SetJump();
                    }

                    // During a burst, every fourth value of guntimer2 fires another shot, and
                    // SetBulletTarget charges 5 magic for each of them.
                    if (!guntimer2.IsZero)
                    {
                        if (guntimer2.timer % 4 == 0)
                        {
                            SetBulletTarget();
                        }
                    }
                    // C starts a burst outside Imokon mode, and only when both gun timers are at
                    // zero. The opening shot pays through SetBulletTarget and SetMagicC.
                    if (Common.IsKeyHitC)
                    {
                        if (Config.IsImokon)
                        {

                        }
                        else
                        {
                            if (guntimer.IsZero)
                            {
                                if (guntimer2.IsZero)
                                {
                                    guntimer.Start();
                                    guntimer2.Start();
                                    SetBulletTarget();
                                    SetMagicC();
                                }
                            }
                        }
                    }
                    #endregion Onary;
                }

                // Z slashes when Config.IsCAttack is set; otherwise it fires a single shot.
                if (Common.IsKeyHitZ)
                {
                    if (Config.IsCAttack)
                    {
                        // A fresh press restarts the combo count, so chaining only happens while Z
                        // stays held.
                        if (!Common.IsPreKeyHitZ)
                        {
                            this.cattackcount = 0;
                        }
                        // Holding Z into the last quarter of cattacktimer queues the next step.
                        // With timermax 32 the step is accepted once timer reaches 24.
                        if (this.cattackcount > 0)
                        {
                            if (!iscattackreserve)
                            {
                                if (cattacktimer.timer < (cattacktimer.timermax / 4) * 3)
                                {
                                }
                                else
                                {
                                    cattacktimer.StartNotZero();

                                    this.cattackcount++;
                                    this.iscattackreserve = true;
                                }
                            }
                        }
                        else
                        {
                            // A first slash needs cattacktimer at zero. The count becomes 1 only
                            // when standing, so an air slash cannot be chained.
                            if (this.cattacktimer.IsZero)
                            {
                                cattacktimer.StartNotZero();
                                if (this.player.isstand)
                                {
                                    this.cattackcount = 1;
                                }
                                this.SetCAttack(player, this.affectplayers);
                            }
                        }
                    }
                    else
                    {
                        // Single shot, fired only when no burst runs and guntimer is at zero.
                        if (!this.isgungun)
                        {
                            if (this.guntimer.IsZero)
                            {
                                if (this.guntimer2.IsZero)
                                {
                                    this.guntimer.Start();
                                    SetBulletTarget();
                                }
                            }
                        }
                    }
                }

                // In Imokon mode with forced time stop, SHIFT starts the special sequence; with
                // Mami it toggles the ribbon; other characters toggle time stop only when
                // Config.IsForceTStop is set. timestoptimer keeps toggles apart, and
                // DataSet.SetSENG is called when the ability is not available.
                if (Common.IsKeyHitSHIFT)
                {
                    if (Config.IsImokon)
                    {
                        if (Config.IsForceTStop)
                        {
                            if (!this.isimmagic)
                            {
                                this.immagictimer.Start();
                            }
                        }
                        else
                        {
                            DataSet.SetSENG();
                        }
                    }
                    else
                    {
                        if (Config.IsMami)
                        {
                            if (this.timestoptimer.IsZero)
                            {
                                this.timestoptimer.Start();
                                if (Config.IsRibon)
                                {
                                    Config.IsRibon = false;
                                    DataSet.SetSETimeStopON();
                                }
                                else
                                {
                                    Config.IsRibon = true;
                                    DataSet.SetSETimeStopOFF();
                                }
                            }
                            else
                            {
                            }
                        }
                        else
                        {
                            if (Config.IsForceTStop)
                            {
                                if (this.timestoptimer.IsZero)
                                {
                                    this.timestoptimer.Start();
                                    if (Config.IsTimeStop)
                                    {
                                        Config.IsTimeStop = false;
                                        DataSet.SetSETimeStopON();
                                    }
                                    else
                                    {
                                        Config.IsTimeStop = true;
                                        DataSet.SetSETimeStopOFF();
                                    }
                                }
                                else
                                {
                                }
                            }
                            else
                            {
                                DataSet.SetSENG();
                            }
                        }
                    }
                }
                // The reflecting sphere follows the player on each frame of input.
                if (Config.IsRibon)
                {
                    ribonpoint = DX.VAdd(this.player.position, DX.VGet(0, 30, 0));
                }
            }
        }
        /// <summary>
        /// タイマー制御。
        /// </summary>
        private void RunTimer()
        {
            // Gameplay timers stop during fades, waits and messages. Input, HUD, camera and
            // block-jump timers keep running.
            if (this.iswait | Config.IsMessage)
            {
            }
            else
            {
                jumptimer.Run();
                guntimer.Run();
                guntimer2.Run();
                cattacktimer.Run();
                cattacktimer2.Run();

                nodamagetimer.Run();
                timestoptimer.Run();
            }
            movekeytimer.Run();
            Config.keytimer.Run();
            savedtimer.Run();
            shocktimer.Run();
            camerajumptimer.Run();
            blockjumpcursortimer.Run();
            jumpjumptimer.Run();
            runningtimer.Run();

            // Cursor animation: each time the cursor timer returns to zero it restarts and the
            // frame index steps forward, wrapping at the number of cursor graphics.
            if(blockjumpcursortimer.IsZero)
            {
                blockjumpcursortimer.Start();
                this.idblockjumpcursor++;
                if (!(idblockjumpcursor < ghblockjumpcursors.Length))
                {
                    this.idblockjumpcursor = 0;
                }
            }

            // The event countdown, and in Imokon mode the level-up and special timers, pause while
            // an event message runs.
            if (iseventing)
            {
            }
            else
            {
                eventtimer.Run();
                if (Config.IsImokon)
                {
                    leveluptimer.Run();
                    this.immagictimer.Run();
                }
            }
        }

        private void RunPlayerAfter()
        {
            // With nothing under the player this frame, the previous support is kept, so camera
            // yaw and block-jump checks still see the last block.
            if (player.overobject == null)
            {
                player.overobject = player.overobjectpre;
            }
            else
            {
                player.overobjectpre = player.overobject;
            }
            // During event messages only a player marked isforceeventing is handled; outside them
            // the special freeze skips the rest.
            if (this.iseventing)
            {
                if (!player.isforceeventing)
                    return;
            }
            else
            {
                if (this.isnotmove)
                    return;
            }

            // Falling to dangery returns the player to the last standing point and raises that
            // point by 50, so the next reset drops in from higher. It also deals 1 damage, which
            // SetDamage ignores while invincible.
            if (player.isstand)
            {
                this.safepoint = this.player.position;
            }
            else
            {
                if (this.player.Y <= dangery)
                {
                    this.player.position = this.safepoint;
                    this.safepoint.y += 50;
                    this.player.RefreshPositions();
                    this.SetDamage(1);
                }
            }
            // A block jump uses the second jump pose and plays a sound every 8 ticks of
            // jumpjumptimer.
            if (this.isjumpjumping)
            {
                player.SetIdAnime((int)animetype.jump2);
                if (jumpjumptimer.timer % 8 == 0)
                    DataSet.SetSEJump2();
            }
            else
            {
                // Airborne poses: second and third jumps and running jumps use jump2; a plain
                // first jump uses jump1.
                if (jumpcount > 0)
                {
                    if (jumpcount > 1)
                    {
                        player.SetIdAnime((int)animetype.jump2);
                    }
                    else
                    {
                        if (isrunningjumpzero)
                        {
                            player.SetIdAnime((int)animetype.jump2);
                        }
                        else
                        {
                            player.SetIdAnime((int)animetype.jump1);
                        }
                    }
                }
                else
                {
                    if (player.isstand)
                    {
                        // Idle when last frame's horizontal velocity was zero. Otherwise run or
                        // walk, ticking the matching step timer and playing the footstep when it
                        // wraps to zero.
                        if (player.velocitypre.x == 0 && player.velocitypre.z == 0)
                        {
                            player.SetIdAnime((int)animetype.state);
                        }
                        else
                        {
                            if (isrunning)
                            {
                                player.SetIdAnime((int)animetype.run);
                                rruntimer.Run();
                                if (rruntimer.IsZero)
                                {
                                    DataSet.SetSERun();
                                }
                                
                            }
                            else
                            {
                                player.SetIdAnime((int)animetype.walk);
                                walktimer.Run();
                                if (walktimer.IsZero)
                                {
                                    DataSet.SetSERun();
                                }
                            }
                        }
                    }
                    else
                    {
                        player.SetIdAnime((int)animetype.jump1);
                    }
                }
                // A landing sound plays on the first standing frame, except during Init's warm-up.
                if (player.isstand & !player.isstandpre & !this.isinitrun)
                {
                    DataSet.SetSERun();
                }
                // Standing resets the jump count and ends a running jump.
                if (player.isstand)
                {
                    this.isrunningjumpzero = false;
                    this.jumpcount = 0;
                }
                // Once jumptimer is at zero the running-jump flag clears and the default cooldown
                // length returns.
                if (this.jumptimer.IsZero)
                {
                    this.isrunningjumpzero = false;
                    jumptimer.timermax = jumptimerdef;
                }
                // With both attack timers at zero and nothing queued, the combo starts over.
                if (this.cattacktimer.IsZero && this.cattacktimer2.IsZero)
                {
                    if (!this.iscattackreserve)
                    {
                        this.cattackcount = 0;
                        this.iscattack3 = false;
                    }
                }
            }
        }

        /// <summary>
        /// 各オブジェクトの制御を行う。
        /// </summary>
        private void RunObject()
        {
            #region Player
            // Moves and collides everything once, in this order: player physics, enemies, events,
            // decorations, obstacles, blocks, sword effects, shots, effects, fireworks,
            // backgrounds and numbers. Block collision comes after the movers have run, so pushes
            // apply to this frame's positions.
            if (this.iseventing)
            {
            }
            else
            {
                if (!this.isnotmove)
                {
                    if (isjumpjumping)
                    {

                    }
                    else
                    {
                        // Gravity adds -2 per frame, capped at -16. It is skipped during a block
                        // jump, whose velocity is planned.
                        player.velocity.y += gravity;
                        if (player.velocity.y < this.gravitymax)
                        {
                            player.velocity.y = this.gravitymax;
                        }
                    }
                    player.Run();
                }
            }
            #endregion Player

            if (!this.iseventing)
            {
                #region Enemy
                // Enemies beyond farlength and hidden ones are left as they are; during time stop
                // the others only refresh their camera state.
                for (int i = 0; i < enemies.Count; i++)
                {
                    GameObject3D enemy = enemies[i];
                    if (IsFarPlayer(enemy))
                        continue;
                    if (this.iseventing && !enemy.isforceeventing)
                    {
                        continue;
                    }
                    if (enemy.ishide)
                    {
                        continue;
                    }
                    if (Config.IsTimeStop)
                    {
                        enemy.RefreshCamera();
                        continue;
                    }
                    // After a removal the index is stepped back so the element that moved into
                    // slot i is not skipped, also when the first element is removed.
                    if (enemy.isdelete)
                    {
                        this.SetRemoveEnemy(enemy, i);
                        i--;
                    }
                    else
                    {
                        // Enemies without gravity get their vertical velocity zeroed every frame.
                        if (enemy.isgravity)
                        {
                            enemy.velocity.y += gravity;
                            if (enemy.velocity.y < this.gravitymax)
                            {
                                enemy.velocity.y = this.gravitymax;
                            }
                        }
                        else
                        {
                            enemy.velocity.y = 0;
                        }
                        // A leaving enemy only plays its exit and no longer hurts the player.
                        if (enemy.isout)
                        {
                            enemy.RunOut();
                        }
                        else
                        {
                            //プレイヤーが接触すればダメージを与える
                            if (!enemy.isdetectnodamage)
                            {
                                // Touching an enemy costs 1 life unless isdetectnodamage is set,
                                // which Imokon mode sets on cube enemies.
                                if (player.IsDetectCapsule(enemy))
                                {
                                    this.SetDamage(1);
                                }
                            }

                            enemy.isrightpre = enemy.isright;
                            // Pattern commands set velocity before enemy.Run applies it. A fall to
                            // dangery removes the enemy at once.
                            this.SetPattern(enemy);
                            enemy.Run();
                            if (enemy.Y <= dangery)
                            {
                                this.SetRemoveEnemy(enemy, i);
                                i--;
                                continue;
                            }
                        }
                    }
                }
                #endregion Enemy
            }

            #region event
            if (this.iseventing)
            {

            }
            else
            {

                // Auto events run their event string every frame while visible and while no event
                // message is open. Condition tokens that fail stop the string, so such events wait
                // for their condition.
                for (int i = 0; i < this.autoevents.Count; i++)
                {
                    GameObject3D evt = this.autoevents[i];
                    if (evt.ishide)
                    {
                        continue;
                    }

                    // Checked again for each event, so once one opens an event message the later
                    // ones wait.
                    if(!this.iseventing)
                    {
                        this.SetEvent(evt);
                    }
                }

                for (int i = 0; i < this.events.Count; i++)
                {
                    GameObject3D evt = this.events[i];
                    if (evt.ishide)
                    {
                        continue;
                    }

                    // During time stop, events only refresh their camera state.
                    if (Config.IsTimeStop)
                    {
                        evt.RefreshCamera();
                        continue;
                    }

                    // Touching an event runs its string. A true result, which only DEL gives,
                    // hides the event and skips its movement. Contact is not tested during Init's
                    // warm-up.
                    if (!this.iseventing)
                    {
                        if (!isinitrun)
                        {
                            if (player.IsDetectCapsule(evt))
                            {
                                if (this.SetEvent(evt))
                                {
                                    evt.ishide = true;
                                    continue;
                                }
                            }
                        }
                    }

                    // Events with gravity fall like enemies and then run their patterns.
                    if (evt.isgravity)
                    {
                        evt.velocity.y += gravity;
                        if (evt.velocity.y < this.gravitymax)
                        {
                            evt.velocity.y = this.gravitymax;
                        }
                    }

                    this.SetPattern(evt);
                    evt.Run();
                }
            }
            #endregion event

            // Decorations run their patterns except during time stop, when only their camera state
            // is refreshed.
            if (!Config.IsTimeStop)
            {
                #region deco
                foreach (GameObject3D deco in decos)
                {
                    this.SetPattern(deco);
                    deco.Run();
                }
                #endregion deco
            }
            else
            {
                #region deco
                foreach (GameObject3D deco in decos)
                {
                    deco.RefreshCamera();
                }
                #endregion deco
            }


            #region obstacle
            // Obstacles: during event messages only forced ones are handled, and hidden ones never
            // are. Camera state is refreshed before the time-stop and off-camera checks, so
            // visibility stays current.
            for (int i = 0; i < this.obstacles.Count; i++)
            {
                GameObject3D obs = this.obstacles[i];
                if (iseventing)
                {
                    if (!obs.isforceeventing)
                        continue;
                }
                if (obs.ishide)
                {
                    continue;
                }
                obs.RefreshCamera();
                if (Config.IsTimeStop)
                {
                    continue;
                }
                if (!obs.iscamera)
                    continue;
                // An obstacle marked for deletion is disposed and removed, and the index steps
                // back.
                if (obs.isdelete)
                {
                    this.SetRemoveObs(obs, i);
                    i--;
                    if (i < 0)
                    {
                        i = 0;
                    }
                }
                else
                {
                    if (obs.isgravity)
                    {
                        obs.velocity.y += gravity;
                        if (obs.velocity.y < this.gravitymax)
                        {
                            obs.velocity.y = this.gravitymax;
                        }
                    }

                    // Leaving obstacles play their exit instead of their patterns.
                    if (obs.isout)
                    {
                        obs.RunOutObs();
                    }
                    else
                    {                        
                        obs.isrightpre = obs.isright;

                        this.SetPattern(obs);
                        obs.Run();


                        if (obs.Y <= dangery)
                        {
                            this.SetRemoveObs(obs, i);
                            i--;
                            continue;
                        }
                        //----特殊処理----
                        //プレイヤー
                        if (!iseventing || player.isforceeventing)
                        {
                            // Live obstacles collide as boxes with the player, with other
                            // on-camera obstacles, with enemies that are not leaving, and with
                            // gravity events. Events are left out during event messages.
                            player.SetBoxDetect(obs);
                        }

                        //対ブロック
                        foreach (GameObject3D block in this.obstacles)
                        {
                            if (block.iscamera)
                                obs.SetBoxDetectObs(block);
                        }
                        foreach (GameObject3D block in this.enemies)
                        {
                            if (this.iseventing)
                            {
                                if (!block.isforceeventing)
                                    continue;
                            }
                            if (block.isout)
                                continue;
                            block.SetBoxDetect(obs);
                        }
                        if (this.iseventing)
                        {
                            continue;
                        }
                        foreach (GameObject3D block in this.events)
                        {
                            if (block.isgravity)
                                block.SetBoxDetect(obs);
                        }
                    }
                }
            }
            #endregion obstacle

            #region block
            // Blocks run their patterns unless time stop holds. During event messages they neither
            // move nor get skipped off camera, but they still collide.
            foreach (GameObject3D block in this.blocks)
            {
                if (!this.iseventing)
                {
                    if (!Config.IsTimeStop)
                    {
                        this.SetPattern(block);
                        block.Run();
                    }
                    else
                    {
                        block.RefreshCamera();
                    }
                    if (!block.iscamera)
                        continue;
                }

                //----特殊処理----
                //プレイヤー
                if (!iseventing || player.isforceeventing)
                {
                    // During a block jump only SetOverDetect is applied between player and blocks,
                    // instead of SetBoxDetect.
                    if (isjumpjumping)
                    {
                        player.SetOverDetect(block);
                    }
                    else
                    {
                        player.SetBoxDetect(block);
                    }
                }
                //対ブロック
                foreach (GameObject3D target in enemies)
                {
                    if (this.iseventing)
                    {
                        if (!target.isforceeventing)
                            continue;
                    }
                    if (target.isout)
                        continue;
                    target.SetBoxDetect(block);
                }
                if (iseventing)
                    continue;
                foreach (GameObject3D target in this.obstacles)
                {
                    if (target.iscamera)
                        target.SetBoxDetect(block);
                }
                foreach (GameObject3D target in events)
                {
                    if (target.isgravity)
                        target.SetBoxDetect(block);
                }
            }
            // Caught between a block below and an obstacle on top, the player is pushed sideways
            // off the top object and takes 1 damage.
            if (player.isblockbottom & player.isobstop)
            {
                player.SetBoxDetectSide(player.topobject);
                this.SetDamage(1);
            }
            #endregion block
            if (this.iseventing)
            {

            }
            else
            {
                #region affectplayers
                // Player sword effects: on each frame one overlaps an enemy that allows damage,
                // that enemy is hit. Enemy shots it touches are destroyed with a spark and
                // counted, enemy sword effects it touches are removed, and obstacles are hit.
                for (int i = 0; i < affectplayers.Count; i++)
                {
                    GameObject target = affectplayers[i];
                    if (iseventing)
                    {
                        if (!target.isforceeventing)
                            continue;
                    }
                    if (Config.IsTimeStop)
                        continue;


                    //接触判定。一回のみの判定。
                    #region 各オブジェクトとの判定
                    //対敵
                    foreach (GameObject3D enemy in this.enemies)
                    {
                        if (!enemy.iscamera)
                            continue;
                        if (enemy.isout)
                            continue;
                        if (target.IsDetectSphere(enemy.position, enemy.radius))
                        {
                            if (enemy.IsAllowDamage)
                                this.SetDamageEnemy(enemy, target);
                        }
                    }
                    //対敵弾
                    for (int j = 0; j < this.bulletenemies.Count; j++)
                    {
                        GameObject bullet = bulletenemies[j];
                        if (!bullet.iscamera)
                            continue;
                        if (target.IsDetectSphere(bullet.position, bullet.radius))
                        {
                            this.SetDamageEnemy(bullet, target);
                            this.SetEffect(bullet, DataSet.GetGHGunHit2(), this.effects, 0);
                            this.SetRemoveEBullet(bullet, j, false);
                            this.status.shootbullet++;
                            DataSet.SetSEGunHit();
                        }
                    }
                    //対エネ弾
                    for (int j = 0; j < this.affectenemies.Count; j++)
                    {
                        GameObject bullet = this.affectenemies[j];
                        if (target.IsDetectSphere(bullet.position, bullet.radius))
                        {
                            this.SetEffect(bullet, DataSet.GetGHGunHit2(), this.effects, 0);
                            DataSet.SetSEGunHit();
                            // Enemy sword effects touched this way leave the list without Dispose.
                            this.affectenemies.RemoveAt(j);
                            j--;
                            if (j < 0)
                                j = 0;
                        }
                    }
                    //対障害物
                    foreach (GameObject3D obs in obstacles)
                    {
                        if (!obs.iscamera)
                            continue;
                        if (obs.isout)
                            continue;
                        if (target.IsDetectSphere(obs.position, obs.radius))
                        {
                            this.SetDamageEnemy(obs, target);
                        }
                    }
                    #endregion 各オブジェクトとの判定

                    // The effect is removed, before it runs again, once its animation has reached
                    // its last frame; its hits for this frame have already been applied.
                    if (target.IsAnimeNextMax)
                    {
                        this.affectplayers.RemoveAt(i);
                        i--;
                        if (i < 0)
                        {
                            i = 0;
                        }
                        continue;
                    }
                    target.Run();
                }
                #endregion affectplayers
                #region affectenemies
                // Enemy sword effects hurt the player by their attack value and hit obstacles.
                // They vanish when hidetimer reaches its last tick, whose length the cattack
                // pattern command sets.
                for (int i = 0; i < affectenemies.Count; i++)
                {
                    GameObject target = affectenemies[i];
                    if (iseventing)
                    {
                        if (!target.isforceeventing)
                            continue;
                    }
                    if (Config.IsTimeStop)
                        continue;

                    //対プレイヤー
                    if (target.IsDetectSphere(player.position, player.radius))
                    {
                        if (player.IsAllowDamage)
                            this.SetDamage(target.attack);
                    }
                    #region 各オブジェクトとの判定
                    //対障害物
                    foreach (GameObject3D obs in obstacles)
                    {
                        if (!obs.iscamera)
                            continue;
                        if (obs.isout)
                            continue;
                        if (target.IsDetectSphere(obs.position, obs.radius))
                        {
                            this.SetDamageEnemy(obs, target);
                        }
                    }
                    #endregion 各オブジェクトとの判定

                    if (target.hidetimer.timer >= target.hidetimer.timermax - 1)
                    {
                        this.affectenemies.RemoveAt(i);
                        i--;
                        if (i < 0)
                        {
                            i = 0;
                        }
                        continue;
                    }
                    target.Run();
                }
                #endregion affectenemies
                #region bulletplayers
                // Player shots: during time stop, a shot whose position history is full waits;
                // others keep flying but test no hits.
                for (int i = 0; i < bulletplayers.Count; i++)
                {
                    GameObject bullet = bulletplayers[i];
                    if (Config.IsTimeStop)
                    {
                        if (bullet.IsPosPreMAX)
                            continue;
                    }
                    // A homing shot whose target has left both enemy lists drops the target and
                    // carries on with its last velocity.
                    if(object.ReferenceEquals(bullet.objtarget,null))
                    {

                    }
                    else
                    {
                        if (enemies.IndexOf(bullet.objtarget as GameObject3D) < 0 && bulletenemies.IndexOf(bullet.objtarget) < 0)
                        {
                            bullet.objtarget = null;
                            bullet.velocity = bullet.velocitypre;
                        }
                    }
                    // A shot that leaves the camera range is removed.
                    bullet.Run();
                    bullet.RefreshCameraLengthB();
                    bool isremove = false;
                    if (!bullet.iscamera)
                    {
                        isremove = true;
                    }
                    else
                    {
                        if (Config.IsTimeStop)
                            continue;
                        //当たり判定
                        #region 各オブジェクトとの判定
                        //対敵
                        foreach (GameObject3D enemy in this.enemies)
                        {
                            if (!enemy.iscamera)
                                continue;
                            if (enemy.isout)
                                continue;
                            if (bullet.IsDetectCapsule(enemy))
                            {
                                this.SetDamageEnemy(enemy, bullet);
                                isremove = true;
                                break;
                            }
                        }
                        //対敵弾
                        if (!isremove)
                        {
                            for (int j = 0; j < this.bulletenemies.Count; j++)
                            {
                                GameObject target = this.bulletenemies[j];
                                if (!target.iscamera)
                                    continue;
                                if (bullet.IsDetectCapsule(target))
                                {
                                    // Shooting down an enemy shot bursts it into fireworks and
                                    // counts it.
                                    this.SetFireWork(target);
                                    this.SetRemoveEBullet(target, j, false);
                                    this.status.shootbullet++;
                                    DataSet.SetSEGunHit();
                                    isremove = true;
                                    break;
                                }
                            }
                        }
                        //対障害物
                        if (!isremove)
                        {
                            foreach (GameObject3D obs in this.obstacles)
                            {
                                if (!obs.iscamera)
                                    continue;
                                if (obs.isout)
                                    continue;
                                if (bullet.IsDetectCapsule(obs))
                                {
                                    this.SetDamageEnemy(obs, bullet);
                                    isremove = true;
                                    break;
                                }
                            }
                        }
                        #region ブロック
                        if (!isremove)
                        {
                            foreach (GameObject3D block in this.blocks)
                            {
                                // SetLineDetect returns -1 when the shot's line test misses the
                                // block. On a hit, a spark and the shot's sound appear only when
                                // the shot is on camera.
                                if (bullet.SetLineDetect(block) != -1)
                                {
                                    if (bullet.iscamera)
                                    {
                                        this.SetEffect(bullet, DataSet.GetGHGunHit2(), this.effects, 0);
                                        DataSet.AddSE(bullet.soundhandle);
                                    }
                                    isremove = true;
                                    break;
                                }
                            }
                        }
                        #endregion ブロック
                        #endregion 各オブジェクトとの判定
                    }
                    if (isremove)
                    {
                        // Removal disposes the shot and frees its lock before the index steps
                        // back.
                        this.SetRemovePBullet(bullet, i);
                        i--;
                        if (i < 0)
                            i = 0;
                    }
                }
                #endregion bulletplayers
                #region bulletenemies
                for (int i = 0; i < bulletenemies.Count; i++)
                {
                    GameObject bullet = bulletenemies[i];
                    bool iscnangeribonlist = false;

                    if (Config.IsTimeStop)
                    {
                        if (bullet.IsPosPreMAX)
                            continue;
                    }
                    // Enemy shots: gravity and patterns apply before they move, and shots that go
                    // off camera are removed.
                    if (bullet.isgravity)
                    {
                        bullet.velocity.y += gravity;
                        if (bullet.velocity.y < this.gravitymax)
                        {
                            bullet.velocity.y = this.gravitymax;
                        }
                    }
                    this.SetPattern(bullet);
                    bullet.Run();
                    bullet.RefreshCameraLengthB();
                    bool isremove = false;
                    if (!bullet.iscamera)
                    {
                        isremove = true;
                    }
                    else
                    {
                        //当たり判定

                        #region リボン判定
                        if (Config.IsRibon)
                        {
                            // Inside the ribbon sphere an enemy shot is turned back: its target is
                            // cleared, its velocity reversed, and the object moved to the player's
                            // shots.
                            if (bullet.IsDetectSphere(ribonpoint, ribonradius))
                            {
                                bullet.objtarget = null;
                                bullet.velocity = bullet.velocitypre = DX.VScale(bullet.velocity, -1);
                                bulletplayers.Add(bullet);

                                iscnangeribonlist = true;
                                isremove = true;
                            }
                        }
                        #endregion リボン判定

                        #region オブジェクト
                        if (!isremove)
                        {
                            //プレイヤー
                            if (bullet.IsDetectCapsule(player))
                            {
                                this.SetDamage(bullet.attack);
                                isremove = true;
                            }
                            else
                            {
                                foreach (GameObject3D obs in this.obstacles)
                                {
                                    if (!obs.iscamera)
                                        continue;
                                    if (obs.isout)
                                        continue;
                                    if (bullet.IsDetectCapsule(obs))
                                    {
                                        this.SetDamageEnemy(obs, bullet);
                                        isremove = true;
                                        break;
                                    }
                                }
                                if (!isremove)
                                {
                                    foreach (GameObject3D block in this.blocks)
                                    {
                                        if (!bullet.isnoover)
                                            bullet.SetOverDetect(block);
                                        if (bullet.SetLineDetect(block) != -1)
                                        {
                                            if (bullet.iscamera)
                                            {
                                                this.SetEffect(bullet, DataSet.GetGHGunHit2(), this.effects, 0);
                                                DataSet.AddSE(bullet.soundhandle);
                                            }
                                            isremove = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        #endregion オブジェクト
                    }
                    if (isremove)
                    {
                        // A reflected shot leaves this list without Dispose, since it now lives in
                        // bulletplayers.
                        this.SetRemoveEBullet(bullet, i, iscnangeribonlist);
                        i--;
                        if (i < 0)
                            i = 0;
                    }
                }
                #endregion bulletenemies
            }
            // Effects with patterns, such as experience balls, end when the pattern marks them
            // deleted; the others end when their animation reaches its last frame. Nothing here
            // advances during time stop.
            for (int i = 0; i < effects.Count; i++)
            {
                GameObject effect = effects[i];
                if (iseventing)
                {
                    if (!effect.isforceeventing)
                        continue;
                }
                if (Config.IsTimeStop)
                {
                    continue;
                }
                if (effect.patterns != null)
                {
                    this.SetPattern(effect);
                    if (effect.isdelete)
                    {

                        effects.RemoveAt(i);
                        i--;
                        if (i < 0)
                        {
                            i = 0;
                        }
                        continue;
                    }
                }
                else
                {
                    if (effect.IsAnimeNextMax)
                    {
                        effects.RemoveAt(i);
                        i--;
                        if (i < 0)
                        {
                            i = 0;
                        }
                        continue;
                    }
                }
                effect.Run();
            }
            // Fireworks pause during time stop and are disposed once hidden.
            if (!Config.IsTimeStop)
            {
                for (int i = 0; i < this.fireworks.Count; i++)
                {
                    FireWork firework = this.fireworks[i];
                    firework.Run();
                    if (firework.ishide)
                    {
                        firework.Dispose();
                        this.fireworks[i] = null;
                        this.fireworks.RemoveAt(i);
                        i--;
                        if (i < 0)
                        {
                            i = 0;
                        }
                    }
                }
            }

            #region tuikaObject
            foreach (Graph back in backs)
            {
                back.Run();
            }

            
            // Floating numbers are removed from the list once hidden.
            for (int i = 0; i < this.numerics.Count; i++)
            {
                Numeric numeric = this.numerics[i];
                numeric.Run();
                if (numeric.IsHide)
                {
                    this.numerics.RemoveAt(i);
                    i--;
                    if (i < 0)
                    {
                        i = 0;
                    }
                }
            }
            #endregion tuikaObject
        }

        private void RunSelect()
        {
            // Runs the select or pause menu. On the load/save screen the three slots are read
            // once, and drawing only happens when the game mode did not change this frame.
            Select.Run();
            if (Select.selectmode == Config.SELECTMODE.LoadSave)
            {
                if (!Select.isinitloaddata)
                {
                    Select.SetData(LoadData(0));
                    Select.SetData(LoadData(1));
                    Select.SetData(LoadData(2));
                }
            }
            if (Config.GMode != Config.GModePre)
            {
            }
            else
            {
                Help.Run(255);
                DX.ClearDrawScreen();
                Select.Draw();
                Help.Draw();
            }
        }

        private void RunStatus()
        {
            #region HP
            // At zero life Imokon mode ends the game. Other modes revive the player with magic or
            // seeds, and set Config.IsGameover only when neither is left.
            if (this.life <= 0)
            {
                if (Config.IsImokon)
                {
                    Config.IsGameover = true;
                    return;
                }
                else
                {
                    float fwk;
                    // Revival with magic: fwk is half the missing life share. Example: liferate 0
                    // and magicrate 0.8 give fwk 0.5, so magic drops by 0.5 and SetLifeMax gets
                    // 1.0.
                    if (status.magicrate > 0.01f)
                    {
                        fwk = (1f - status.liferate) * 0.5f;
                        // If the revival costs more than the magic left and a seed is available,
                        // one seed is spent and SetMagicMax gets 1 minus the shortfall (magicrate
                        // 0.3 gives 0.8). Without a seed the cost shrinks to the magic left minus
                        // 0.01, so magicrate 0.3 gives fwk 0.29 and SetLifeMax 0.58.
                        if (fwk >= status.magicrate)
                        {
                            if (status.Seed > 0)
                            {
                                status.Seed--;
                                status.SetMagicMax(1f - (fwk - status.magicrate));
                            }
                            else
                            {
                                fwk = status.magicrate - 0.01f;
                                status.SetAddMagicRate(-fwk);
                            }
                        }
                        else
                        {
                            status.SetAddMagicRate(-fwk);
                        }
                        status.SetLifeMax(fwk * 2f);
                        DataSet.SetSERecover();
                    }
                    else
                    {
                        // With almost no magic, a seed pays for the revival; without one the game
                        // is over.
                        if (status.Seed > 0)
                        {
                            fwk = (1f - status.liferate) * 0.5f;
                            status.SetLifeMax(fwk * 2f);
                            status.SetAddMagicRate(-fwk);
                            status.Seed--;
                            DataSet.SetSERecover();
                        }
                        else
                        {
                            Config.IsGameover = true;
                        }
                    }
                }
            }
            #endregion HP
            #region MP
            // Imokon mode has no magic drain. A level-up plays its sound and starts the level-up
            // text.
            if (Config.IsImokon)
            {
                if (status.islevelup)
                {
                    DataSet.SetSELvUP();
                    status.islevelup = false;
                    leveluptimer.Start();
                }
            }
            else
            {
                // Time stop and ribbon cost 1 magic per frame. At exactly zero both turn off, and
                // a seed refills magic or else the game is over.
                if (Config.IsTimeStop | Config.IsRibon)
                {
                    this.magic--;
                }
                if (magic == 0)
                {
                    if (Config.IsTimeStop | Config.IsRibon)
                    {
                        Config.IsTimeStop = false;
                        Config.IsRibon = false;
                        DataSet.SetSETimeStopOFF();
                    }
                    if (status.Seed > 0)
                    {
                        status.SetMagicMax(1f);
                        status.Seed--;
                        DataSet.SetSERecover();
                    }
                    else
                    {
                        Config.IsGameover = true;
                    }
                }
            }
            #endregion MP
        }

        /// <summary>
        /// 音楽と効果音を制御する
        /// </summary>
        private void RunSound()
        {
            // Plays music and effect sounds for the frame: it cross-fades to a new track, plays
            // queued effect sounds, and parks or resumes effect sounds around a pause. While
            // paused, music volume drops to 150.
            if (Config.IsPause)
            {
                if (Config.IsSound)
                {
                    DX.ChangeVolumeSoundMem(150, DataSet.musichandle);
                }
            }
            else
            {
                // When the current track is not playing, a change is in progress. With no previous
                // track, musictimer jumps to 32 and the switch is immediate. Otherwise it counts
                // up from 1 while the old track fades by 255/32 = 7 per frame (volume 143 at 16);
                // at 32 the old track stops and the new one loops at full volume.
                if (DX.CheckSoundMem(DataSet.musichandle) == 0 || DataSet.musichandle == -1)
                {
                    if (musictimer > 0)
                    {
                        if (musictimer >= musictimermax)
                        {
                            musictimer = 0;
                            DataSet.musicvolume = 255;
                            DX.StopSoundMem(DataSet.musichandlepre);
                            DX.PlaySoundMem(DataSet.musichandle, DX.DX_PLAYTYPE_LOOP);
                            DataSet.musichandlepre = DataSet.musichandle;
                        }
                        else
                        {
                            DataSet.musicvolume = 255 - 255 / musictimermax * musictimer;
                        }
                        musictimer++;
                    }
                    else
                    {
                        if (DataSet.musichandlepre == -1)
                        {
                            musictimer = musictimermax;
                        }
                        else
                        {
                            musictimer = 1;
                        }
                    }
                }
                // Volume is applied to musichandlepre, the track being heard; with sound off, the
                // current handle is set silent.
                if (Config.IsSound)
                {
                    DX.ChangeVolumeSoundMem(DataSet.musicvolume, DataSet.musichandlepre);
                }
                else
                {
                    DX.ChangeVolumeSoundMem(0, DataSet.musichandle);
                }
            }
            // Queued effect sounds: a handle that is not playing starts from position 1000, and
            // one already playing restarts only once it has passed its wait value in
            // soundwaitlist. The queue is emptied every frame.
            if (Config.IsSoundE)
            {
                foreach (int sehandle in DataSet.selist)
                {
                    if (DX.CheckSoundMem(sehandle) == 0)
                    {
                        DX.SetCurrentPositionSoundMem(1000, sehandle);
                        DX.PlaySoundMem(sehandle, DX.DX_PLAYTYPE_BACK);
                    }
                    else if (DX.GetCurrentPositionSoundMem(sehandle) > DataSet.soundwaitlist[DataSet.soundhandlelist.IndexOf(sehandle)])
                    {
                        DX.PlaySoundMem(sehandle, DX.DX_PLAYTYPE_BACK);
                    }
                }
                DataSet.selist.Clear();
                // Pausing stops every playing sound except the music and remembers it; leaving the
                // pause starts the remembered sounds again.
                if (Config.IsPause)
                {
                    if (DataSet.soundhandlestoplist.Count == 0)
                    {
                        foreach (int soundhandle in DataSet.soundhandlelist)
                        {
                            if (soundhandle == DataSet.musichandle)
                            {
                            }
                            else if (DX.CheckSoundMem(soundhandle) == 1)
                            {
                                DataSet.soundhandlestoplist.Add(soundhandle);
                                DX.StopSoundMem(soundhandle);
                            }
                        }
                    }
                }
                else
                {
                    if (DataSet.soundhandlestoplist.Count > 0)
                    {
                        foreach (int soundhandle in DataSet.soundhandlestoplist)
                        {
                            DX.PlaySoundMem(soundhandle, DX.DX_PLAYTYPE_BACK);
                        }
                        DataSet.soundhandlestoplist.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// 1フレーム分の処理を行う
        /// </summary>
        public override void Run()
        {
            // Handles one frame. The loop goes round again (continue) after mode changes, finished
            // messages and map loads, and leaves (break) once play or a menu should proceed.
            // isskipaction then decides whether the stage is updated and drawn.
            bool isskipaction = false;
            while (true)
            {
                // Wait and fade timers step once per pass of the loop; the fade-in is held while a
                // fade-out runs.
                waittimer.Run();
                if (Config.fadeouttimer.IsZero)
                {
                    Config.fadeintimer.Run();
                }
                else
                {
                    Config.fadeouttimer.Run();
                }
                // On the title, a chosen map switches to ACTION once waits end. With no map
                // chosen, any key restarts the demo countdown.
                if (Config.GMode == Config.GAMEMODE.TITLE)
                {
                    if (DataSet.mapfilename != "")
                    {
                        if (!iswait)
                        {
                            Config.GMode = Config.GAMEMODE.ACTION;
                            Config.IsSelect = false;
                        }
                    }
                    else
                    {
                        if (Common.IsKeyHitAny)
                        {
                            Config.demotimer.Start();
                        }
                        Config.demotimer.Run();
                    }
                }
                // Keys are cleared during waits and fades.
                if (iswait)
                {
                    Common.ClearKey();
                }
                else
                {
                    // A finished message restores the HUD and help. Unless a map change is
                    // pending, it starts a short wait and goes round the loop again.
                    if (Config.IsMessage)
                    {
                        if (Message.ismessagefinished)
                        {
                            status.SetVisible(true);
                            Message.EndMessage();
                            Help.SetHelp(Config.HELPTYPE.GAME);
                            if (DataSet.mapfilename == DataSet.mapfilenamepre || !Config.IsForceChangeMap)
                            {
                                SetWait();
                                Config.IsMessagePre = Config.IsMessage;
                                continue;
                            }
                        }
                    }
                    Config.IsMessagePre = Config.IsMessage;
                    Common.RunCommon();
                    // A mode change runs its setup once. TITLE shows the title, START names a
                    // fixed map, runs Init and opens opening.txt, ACTION rebuilds the stage, END
                    // starts the ending, and EXIT sets Config.IsLoop false and returns without
                    // drawing.
                    if (Config.GMode != Config.GModePre)
                    {
                        switch (Config.GMode)
                        {
                            case Config.GAMEMODE.TITLE:
                                status.SetVisible(false);
                                Select.InitTitle();
                                Config.fadeintimer.Start();
                                Config.demotimer.Start();
                                break;
                            case Config.GAMEMODE.START:
                                // START also clears invincibility before the stage is built.
                                nodamagetimer.timer = 0;
                                DataSet.mapfilename = "map101.txt";
                                Config.GMode = Config.GAMEMODE.ACTION;
                                Init();
                                SetMessage("opening.txt");
                                break;
                            case Config.GAMEMODE.ACTION:
                                Init();
                                break;
                            case Config.GAMEMODE.END:
                                status.SetVisible(false);
                                Help.SetHelp(Config.HELPTYPE.END);
                                End.Init();
                                isfadeout = false;
                                break;
                            case Config.GAMEMODE.EXIT:
                                Config.IsLoop = false;
                                return;
                            default:
                                return;
                        }
                        // The key timer starts so the key that caused the change does not act
                        // again at once.
                        Config.GModePre = Config.GMode;
                        Config.keytimer.Start();
                        continue;
                    }
                    // In END mode only the ending runs.
                    if (Config.GMode == Config.GAMEMODE.END)
                    {
                        End.Run();
                        isskipaction = true;
                        break;
                    }
                }
                // Menus: on the title with fades done, either the demo starts (demo timer at zero
                // and demo allowed) or the stage is cleared.
                if (Config.IsSelect)
                {
                    RunSelect();
                    if (Config.fadeintimer.IsZero && Config.fadeouttimer.IsZero)
                    {
                        if (Config.GMode == Config.GAMEMODE.TITLE)
                        {
                            if (Config.demotimer.IsZero && !Select.isnotdemo)
                            {
                                Common.SetModeDemo();
                            }
                            else
                            {
                                SetEmpty();
                            }
                            isskipaction = true;
                            break;
                        }
                    }
                    if (!Config.IsSelect)
                    {
                        // Closing a menu starts a short wait, and a retry after game over rebuilds
                        // the stage.
                        SetWait();
                    }
                    if (!Config.IsSelect && Config.IsGameover)
                    {
                        if (Config.GMode == Config.GAMEMODE.ACTION)
                        {
                            Init();
                        }
                    }
                    isskipaction = true;
                    break;
                }
                // ESC opens the pause menu outside the demo, gated by the key timer.
                if (Common.IsKeyHitESCAPE)
                {
                    if (!Config.IsDemo)
                    {
                        if (Config.keytimer.IsZero)
                        {
                            Config.keytimer.Start();
                            Select.InitPause();
                            continue;
                        }
                    }
                }
                // デバッグ: M でマップエディタ(Q:終了)
                if (Config.IsDebug && Config.IsAction && DX.CheckHitKey(DX.KEY_INPUT_M) == 1)
                {
                    // The editor takes the live lists and runs its own loop until it returns false
                    // or DX.ProcessMessage reports a non-zero result.
                    EditorMap editormap = new EditorMap();
                    editormap.SetObjects(player, blocks, decos, enemies, events);
                    while (DX.ProcessMessage() == 0 && editormap.Run()) { }
                    editormap.Dispose();
                }
                // SPACE saves a screenshot, up to Config.ScreenShotCountMax of them.
                if (Common.IsKeyHitSPACE)
                {
                    if (Config.keytimer.IsZero)
                    {
                        Config.keytimer.Start();
                        if (Config.ScreenShotCount < Config.ScreenShotCountMax)
                        {
                            SetScreenShot();
                        }
                    }
                }
                if (Config.IsAction)
                {
                    // Any key during the demo returns to the title.
                    if (Config.IsDemo)
                    {
                        if (Common.IsKeyHitAny)
                        {
                            Common.SetModeTitle();
                            isskipaction = true;
                            break;
                        }
                    }
                    // With no message running, the care event is applied every frame, returning
                    // the camera to the player with 20 smoothing frames. Camera events therefore
                    // last only while a message is open.
                    if (Message.ismessagefinished)
                    {
                        Help.SetHelp(Config.HELPTYPE.GAME);
                        SetEvent("care");
                        // The limit is ulong.MaxValue minus 16, so adding 16 can never wrap; past
                        // it the counter stays at the maximum.
                        if (totaltime >= 18446744073709551599ul)
                        {
                            totaltime = ulong.MaxValue;
                        }
                        else
                        {
                            if (!iswait)
                            {
                                totaltime += 16;
                            }
                        }
                    }
                    else
                    {
                        // While a message runs, its pattern names are run as events.
                        Message.RunMessage();
                        SetMessagePattern();
                    }
                    // A new map name or a forced change rebuilds the stage once fades and waits
                    // are over.
                    if (DataSet.mapfilename != DataSet.mapfilenamepre || Config.IsForceChangeMap)
                    {
                        if (!iswait)
                        {
                            Init();
                            continue;
                        }
                    }
                }
                else
                {
                    // Outside the action stage a running message is advanced on its own; otherwise
                    // the loop stops for a wait or goes round again.
                    if (!Message.ismessagefinished)
                    {
                        Message.RunMessage();
                        Help.Run(helpalpha);
                        DX.ClearDrawScreen();
                        isskipaction = true;
                        break;
                    }
                    if (iswait)
                    {
                        isskipaction = true;
                        break;
                    }
                    continue;
                }
                // Life and magic are checked. On game over the game-over menu opens and the loop
                // runs again to show it.
                RunStatus();
                if (!Config.IsGameover)
                {
                    break;
                }
                Select.InitGameOver();
            }
            if (!isskipaction)
            {
                // The stage updates while an event message plays, or when nothing is waiting.
                // During event messages, input and targeting are skipped.
                if (this.iseventing || !this.iswait)
                {
                    if (!this.iseventing)
                    {
                        // The camera from the previous draw is set, so targeting's screen
                        // positions match what is on screen.
                        DX.SetCameraPositionAndTarget_UpVecY(vcamera, vcameratarget);
                        targetenum = 0;
                        targetbnum = 0;
                        // Lock lists clear when Z was not held, except during time stop. Shots
                        // fired while Z is held therefore spread across targets.
                        if (!Common.IsPreKeyHitZ)
                        {
                            if (!Config.IsTimeStop)
                            {
                                idenemytargetlist.Clear();
                                idbullettargetlist.Clear();
                            }
                        }
                        SetTargetBlockJump();
                        SetTargetEnemy();
                        SetTargetBullet();
                        // If targets exist in front but every one is locked, the locks are dropped
                        // and targeting runs again, so the cycle starts over.
                        while ((targetenum > 0 || targetbnum > 0) && enemytarget == null && bullettarget == null)
                        {
                            targetenum = 0;
                            targetbnum = 0;
                            idenemytargetlist.Clear();
                            idbullettargetlist.Clear();
                            SetTargetEnemy();
                            SetTargetBullet();
                        }
                        // The nearer target, by segment distance, is marked on the player model.
                        if (enemytarget != null || bullettarget != null)
                        {
                            if (enemytargetlength <= bullettargetlength)
                            {
                                ((Model)player).SetIsModelTarget(enemytarget, true);
                            }
                            else
                            {
                                ((Model)player).SetIsModelTarget(bullettarget, true);
                            }
                        }
                        else
                        {
                            ((Model)player).SetIsModelTarget(null, false);
                        }
                        if (Config.IsCameraActor)
                        {
                            RunInputEditor();
                        }
                        else
                        {
                            RunInput();
                        }
                    }
                    // Order matters: the logic camera is set, objects move and collide, timers
                    // step, and then the player's landing, falls and animation are settled.
                    RunSetCamera();
                    RunObject();
                    RunTimer();
                    RunPlayerAfter();
                    Help.Run(helpalpha);
                }
                this.Draw();
                if (Config.IsRain)
                {
                    Common.DrawRain(true);
                }
                if (Config.IsMessage)
                {
                    if (!Message.ismessagefinished)
                    {
                        Message.DrawMessage();
                    }
                }
            }
            // The HUD is drawn at alpha 150 while the player faces left and no menu is open.
            if (Config.IsAction)
            {
                if (player.isright || Config.IsSelect)
                {
                    status.Draw();
                }
                else
                {
                    Common.SetAlpha(150);
                    status.Draw();
                    Common.ResetAlpha();
                }
            }
            DrawFadeIn();
            DrawFadeOut();
            if (Config.fadeouttimer.IsZero && Config.fadeintimer.IsZero)
            {
                Help.Draw();
                if (Help.ishelp)
                {
                    // With Config.IsDebug set, the help view also lists the debug keys.
                    if (Config.IsDebug)
                    {
                        DX.DrawStringFToHandle(400, 20, "[デバッグコマンド集]\nE:強制終了 / K:敵全滅 / P:150枚撮影 / O:撮影終了\nR:マップ再読み込み / J:別マップ移動 / M:2Dマップ表示(Q:終了)\nG:主人公ゴール移動 / N:会話スキップ＆敵全滅＆主人公ゴール移動", Config.GREEN, Config.FONTSUBSUB2);
                    }
                }
            }
            if (Config.IsAction)
            {
                // The autosave notice shows the slot number counting from 1.
                if (!savedtimer.IsZero)
                {
                    Common.SetAlpha(120);
                    DX.DrawStringFToHandle((float)savedx, (float)savedy, string.Format("{0}[#{1}]", savedtitle, Config.IdSaveData + 1), Config.FONTSUBCOLOR, Config.FONT);
                    Common.ResetAlpha();
                }
            }
            // Texture addressing is set back to clamp every frame.
            Reset();
            RunSound();
            // A shock request starts a vibration span; while it lasts, the pad vibrates at
            // strength 500 for 20 ms on each frame.
            if (Config.IsShock)
            {
                shocktimer.Start();
                Config.IsShock = false;
            }
            if (!shocktimer.IsZero)
            {
                DX.StartJoypadVibration(DX.DX_INPUT_PAD1, 500, 20);
            }
            Common.SetClearGC();
        }

        #region チェンジ
        /// <summary>
        /// Life and magic live in status. These properties wrap them, so replacing status also
        /// replaces them.
        /// </summary>
        private int life
        {
            get
            {
                return this.status.Life;
            }
            set
            {
                status.Life = value;
            }
        }
        private int magic
        {
            get
            {
                return this.status.Magic;
            }
            set
            {
                status.Magic = value;
            }
        }
        private bool isnodamagemove
        {
            get
            {
                // True while nodamagetimer.timer is above 20.
                return !(nodamagetimer.timer <= cameranum);
            }
        }
        /// <summary>
        /// Used by DrawPlayer to blink the player while invincible or during the Imokon special
        /// sequence.
        /// </summary>
        private bool isnodamage
        {
            get
            {
                return (nodamagetimer.timer > 0 || this.isimmagic);
            }
        }
        private bool isnodamageflash
        {
            get
            {
                // Drives the blink: alpha 50 on every fourth tick, 150 otherwise.
                return nodamagetimer.timer % 4 == 0;
            }
        }
        private bool iseventing
        {
            get
            {
                // True for an event message: a message is open and Config.IsMessageAndAction does
                // not let the action continue.
                return !Config.IsMessageAndAction && Config.IsMessage;
            }
        }
        private bool iswait
        {
            get
            {
                // True while any fade or waittimer is still running.
                return !(Config.fadeintimer.IsZero && (Config.fadeouttimer.IsZero)) || !(waittimer.IsZero);
            }
        }
        /// <summary>
        /// 当ステージ開始初めの描画の場合はtrue
        /// </summary>
        bool isinitaction
        {
            get
            {
                // True until play time first advances after the stage starts, as on the frames
                // before the fade-in ends.
                return totaltime == totaltimestagestart;
            }
        }
        private bool isimmagic
        {
            get
            {
                return !immagictimer.IsZero;
            }
        }
        private bool isnotmove
        {
            get
            {
                return isimmagic;
            }
        }
        private bool issave
        {
            get
            {
                // Autosave needs no demo, no tutorial and a previous map. The first map of a new
                // game is saved by its own branch in Init instead.
                return issavestart && DataSet.mapfilenamepre != "";
            }
        }
        private bool issavestart
        {
            get
            {
                return !Config.IsDemo && !Config.IsTurorial;
            }
        }
        private bool isjumpjumping
        {
            get
            {
                return !jumpjumptimer.IsZero;
            }
        }
        private bool isgungun
        {
            get
            {
                return !guntimer2.IsZero;
            }
        }
        /// <summary>
        /// 出現している敵のID
        /// </summary>
        private int enemiesnum
        {
            // Object id counter that wraps to 0 at int.MaxValue.
            get
            {
                return numen;
            }
            set
            {
                numen = value;
                if (numen >= int.MaxValue)
                {
                    numen = 0;
                }
            }
        }
        /// <summary>
        /// 戦闘中の弾丸、自身のバーストのID
        /// </summary>
        private int bulletsnum
        {
            get
            {
                return numbu;
            }
            set
            {
                numbu = value;
                if (numbu >= int.MaxValue)
                {
                    numbu = 0;
                }
            }
        }
        #endregion チェンジ

        #region 範囲
        private void SetMessagePattern()
        {
            // Runs each pattern name of the current message as an event string, with underscores
            // removed.
            string[] strs = Message.GetPatternList();
            foreach (string name in strs)
            {
                this.SetEvent(name.Replace("_", ""));
            }
        }

        /// <summary>
        /// イベントを更新する
        /// </summary>
        /// <param name="evt">イベントを登録したオブジェクト</param>
        private bool SetEvent(GameObject3D evt)
        {
            return SetEvent(evt, evt.eventvalue);
        }
        private bool SetEvent(string eventvalue)
        {
            return SetEvent(null, eventvalue);
        }
        private bool SetEvent(string[] strs)
        {
            return SetEvent(null, strs);
        }
        private bool SetEvent(GameObject3D evt, string[] strs)
        {
            // Runs an event string split into tokens read in pairs, a command and then its
            // argument, so commands without an argument still need a placeholder slot. Example:
            // h|2|s|talk.txt adds 2 life and then opens that message. Returns true only for DEL;
            // condition commands return false when unmet, which stops the rest of the string.
            bool fwk = false;

            if (strs[0] == "")
            {
                return fwk;
            }
            #region 反転
            // NOT splits the string in two: a normal event runs the part before NOT, and an event
            // with isnotevent runs only the part after it. Example: h|1|NOT|0|h|2 adds 1 life for
            // a normal event and 2 for an inverted one.
            bool isnotevent;
            if (!ReferenceEquals(evt,null))
            {
                isnotevent = evt.isnotevent;
            }
            else
            {
                isnotevent = false;
            }
            string[] strs2;
            for (int j = 0; j < strs.Length; j+=2)
            {
                if (isnotevent)
                {
                    if (strs[j] == "NOT")
                    {
                        isnotevent = false;
                    }
                    else
                        continue;
                }
                else
                {
                    if (strs[j] == "NOT")
                    {
                        break;
                    }
                }
                #region 分岐
                switch (strs[j])
                {
                    // DEL marks the event done and hidden and returns true, ending the string.
                    case "DEL":
                        {
                            evt.isevented = true;
                            evt.ishide = true;
                            fwk = true;
                            return fwk;
                        }
                    // Shows or hides an auto event or an event by zero-based index in map order.
                    // yv and nv switch an event between its normal part and its NOT part.
                    case "hva":
                        {
                            this.autoevents[int.Parse(strs[j + 1])].ishide = true;
                            break;
                        }
                    case "sva":
                        {
                            this.autoevents[int.Parse(strs[j + 1])].ishide = false;
                            break;
                        }
                    case "hv":
                        {
                            this.events[int.Parse(strs[j + 1])].ishide = true;
                            break;
                        }
                    case "sv":
                        {
                            this.events[int.Parse(strs[j + 1])].ishide = false;
                            break;
                        }
                    case "yv":
                        {
                            this.events[int.Parse(strs[j + 1])].isnotevent = false;
                            break;
                        }
                    case "nv":
                        {
                            this.events[int.Parse(strs[j + 1])].isnotevent = true;
                            break;
                        }
                    // h adds life; m adds seeds and counts an item pickup.
                    case "h":
                        {
                            this.life += int.Parse(strs[j + 1]);
                            DataSet.SetSEItem();
                            break;
                        }
                    case "m":
                        {
                            this.status.Seed += int.Parse(strs[j + 1]);
                            DataSet.SetSEItem();
                            this.status.getitem++;
                            break;
                        }
                    // D loads another map. In Mami mode on the stage's first frames the fade is
                    // skipped and Init follows on the next pass; otherwise a fade-out starts and
                    // Run calls Init when it ends.
                    case "D":
                        {
                            Config.IsForceChangeMap = true;
                            DataSet.mapfilename = strs[j + 1];
                            if (Config.IsMami)
                            {
                                if (isinitaction)
                                {
                                    waittimer.timer = 0;
                                    Config.fadeintimer.timer = 0;
                                    Config.fadeouttimer.timer = 0;
                                    break;
                                }
                            }
                            Config.fadeouttimer.Start();
                            Config.fadeouttimer.Run();
                            break;
                        }
                    // u passes only while UP is hit (UP or DOWN in Imokon mode). Otherwise false
                    // stops the string, so the event waits for the key.
                    case "u":
                        {
                            if (Config.IsImokon)
                            {
                                if (Common.IsKeyHitUP | Common.IsKeyHitDOWN)
                                {
                                    break;
                                }
                                return false;
                            }
                            else
                            {
                                if (Common.IsKeyHitUP)
                                {
                                    break;
                                }
                                return false;
                            }
                        }
                    case "s":
                        {
                            SetMessage(strs[j + 1]);
                            break;
                        }
                    // p gives the event a new pattern and runs it at once.
                    case "p":
                        {
                            evt.patterns = DataSet.GetPattern(int.Parse(strs[j + 1]));
                            this.SetPattern(evt);
                            break;
                        }
                    // r enters record mode: record screen, record HUD, music 0, record sound and a
                    // wait.
                    case "r":
                        {
                            Select.InitRecord();
                            status.SetRecord(true);
                            Config.IsRecord = true;
                            DataSet.SetMusic(0);
                            DataSet.SetSERecord();
                            this.SetWait();
                            break;
                        }
                    // Conditions: e passes when at most N enemies remain; plife and blife pass
                    // when player or boss life is at most N; timerlimit passes when the event
                    // timer is at zero.
                    case "e":
                        {
                            if (enemies.Count <= int.Parse(strs[j + 1]))
                            {
                                break;
                            }
                            return false;
                        }
                    case "plife":
                        {
                            if (life <= int.Parse(strs[j + 1]))
                            {
                                break;
                            }
                            return false;
                        }
                    case "blife":
                        {
                            if (((GameObject)boss).life <= int.Parse(strs[j + 1]))
                            {
                                break;
                            }
                            return false;
                        }
                    // blifeset is capped at the boss's lifemax.
                    case "blifeset":
                        {
                            ((GameObject)boss).life = int.Parse(strs[j + 1]);
                            if (((GameObject)boss).life > ((GameObject)boss).lifemax)
                            {
                                ((GameObject)boss).life = ((GameObject)boss).lifemax;
                            }
                            break;
                        }
                    case "plifeset":
                        {
                            this.life = int.Parse(strs[j + 1]);
                            break;
                        }
                    case "pmagicset":
                        {
                            this.magic = int.Parse(strs[j + 1]);
                            break;
                        }
                    case "ic":
                        {
                            evt.SetGraphs(DataSet.GetGraphCube(int.Parse(strs[j + 1])));
                            break;
                        }
                    // ivc takes index/graphic: character events get an image cube, others a plain
                    // cube graphic.
                    case "ivc":
                        {
                            strs2 = strs[j + 1].Split('/');
                            GameObject3D eventtarget = this.events[int.Parse(strs2[0])];
                            if (eventtarget.ischara)
                            {
                                this.events[int.Parse(strs2[0])].SetGraphs(DataSet.GetGraphCubeImage(int.Parse(strs2[1])));
                            }
                            else
                            {
                                this.events[int.Parse(strs2[0])].SetGraphs(DataSet.GetGraphCube(int.Parse(strs2[1])));
                            }
                            break;
                        }
                    // fade in and fade out start a fade. c0 and c1 set the fade and background
                    // colour to the Config.COLBLACKVALUE grey or to white.
                    case "fade":
                        {
                            #region 分岐
                            switch (strs[j + 1])
                            {
                                case "in":
                                    {
                                        Config.fadeintimer.Start();
                                        break;
                                    }
                                case "out":
                                    {
                                        Config.fadeouttimer.Start();
                                        break;
                                    }
                                case "c0":
                                    {
                                        Config.COLBLACK = DX.GetColor(Config.COLBLACKVALUE, Config.COLBLACKVALUE, Config.COLBLACKVALUE);
                                        DX.SetBackgroundColor(Config.COLBLACKVALUE, Config.COLBLACKVALUE, Config.COLBLACKVALUE);
                                        break;
                                    }
                                case "c1":
                                    {
                                        Config.COLBLACK = DX.GetColor(255, 255, 255);
                                        DX.SetBackgroundColor(255, 255, 255);
                                        break;
                                    }
                            }
                            #endregion 分岐
                            break;
                        }
                    // E goes to the ending; F clears the map name and returns to the title.
                    case "E":
                        {
                            Config.GMode = Config.GAMEMODE.END;
                            break;
                        }
                    case "F":
                        {
                            DataSet.mapfilename = "";
                            Config.GMode = Config.GAMEMODE.TITLE;
                            break;
                        }
                    case "se":
                        {
                            DataSet.SetSE(int.Parse(strs[j + 1]));
                            break;
                        }
                    case "seop":
                        {
                            DataSet.SetSEOpen();
                            break;
                        }
                    case "sego":
                        {
                            DataSet.SetSEGo();
                            break;
                        }
                    case "efdamagep":
                        {
                            DataSet.SetSEDamage();
                            SetEffect(player, DataSet.GetGHGunHit(), true, effects, 0);
                            break;
                        }
                    // Camera events follow an event, block or enemy by index, with 80 smoothing
                    // frames and the look-at offset pointing straight ahead. camp follows the
                    // player the same way, and care restores the play setting of 20 frames.
                    case "camv":
                        {
                            objcameratarget = events[int.Parse(strs[j + 1])];
                            Config.CameraHistoryNum = 80;
                            vcameratargetbase.z = 0;
                            break;
                        }
                    case "camb":
                        {
                            objcameratarget = blocks[int.Parse(strs[j + 1])];
                            Config.CameraHistoryNum = 80;
                            vcameratargetbase.z = 0;
                            break;
                        }
                    case "came":
                        {
                            objcameratarget = enemies[int.Parse(strs[j + 1])];
                            Config.CameraHistoryNum = 80;
                            vcameratargetbase.z = 0;
                            break;
                        }
                    case "camp":
                        {
                            objcameratarget = player;
                            Config.CameraHistoryNum = 80;
                            vcameratargetbase.z = camerawidth;
                            break;
                        }
                    case "care":
                        {
                            objcameratarget = player;
                            Config.CameraHistoryNum = cameranum;
                            vcameratargetbase.z = camerawidth;
                            break;
                        }
                    case "c":
                        {
                            this.iscamerafixedy = (int.Parse(strs[j + 1]) == 1);
                            break;
                        }
                    case "clear":
                        {
                            status.SetClear(int.Parse(strs[j + 1]) == 1);
                            break;
                        }
                    case "skipmessage":
                        {
                            isskipmessage = true;
                            break;
                        }
                    // timer replaces eventtimer with a new length and starts it. RunTimer only
                    // steps it while no event message runs.
                    case "timer":
                        {
                            eventtimer = new Timer(int.Parse(strs[j + 1]));
                            eventtimer.Start();
                            break;
                        }
                    case "timerlimit":
                        {
                            if (eventtimer.IsZero)
                            {
                                break;
                            }
                            return false;
                        }
                    // tutorial builds a fresh status. In Imokon mode a new game gets Status(100,
                    // 100, 0, 0), no seeds, 15 to the next level and five SetWeapon entries, while
                    // a continued game only refills life. Other modes get 8 life and 1000 magic.
                    case "tutorial":
                        {
                            if (Config.IsImokon)
                            {
                                if (DataSet.IsStartGame)
                                {
                                    this.status = new Status(100, 100, 0, 0);
                                    this.status.Seed = 0;
                                    this.status.expnext = 15;
                                    this.status.SetWeapon(501, 1, 0, 20);
                                    this.status.SetWeapon(501, 2, 1, 20);
                                    this.status.SetWeapon(501, 2, 0, 20);
                                    this.status.SetWeapon(501, 2, 0, 20);
                                    this.status.SetWeapon(501, 2, 0, 20);
                                }
                                else
                                {
                                    this.status.SetLifeMax(1f);
                                }
                            }
                            else
                            {
                                this.status = new Status(8, 8, 1000, 1000);
                            }
                            Config.IsTurorial = true;
                            break;
                        }
                    case "playermodel":
                        {
                            Config.IdPlayer = int.Parse(strs[j + 1]);
                            break;
                        }
                    case "status":
                        {
                            status.SetVisible(int.Parse(strs[j + 1]) == 1);
                            break;
                        }
                    case "statusf":
                        {
                            Config.IsStatus = int.Parse(strs[j + 1]) == 1;
                            break;
                        }
                    case "statusreset":
                        {
                            this.ResetStatus();
                            break;
                        }
                    case "bpattern":
                        {
                            boss.idpattern = 0;
                            boss.patterns = DataSet.GetPattern(int.Parse(strs[j + 1]));
                            break;
                        }
                    // setplayer takes x/y/z/block, with the block counted from 1 and 0 for none;
                    // the next player map row uses it.
                    case "setplayer":
                        {
                            strs2 = strs[j + 1].Split('/');
                            this.vsetplayer = DX.VGet(float.Parse(strs2[0]), float.Parse(strs2[1]), float.Parse(strs2[2]));
                            setplayeridoverblock = int.Parse(strs2[3]) - 1;
                            this.issetplayer = true;
                            break;
                        }
                    // cameralength scales Config.CAMERALENGTH by its argument.
                    case "cameralength":
                        {
                            SetCameraParam(Config.CAMERALENGTH * float.Parse(strs[j + 1]), 3000, 7500);
                            RefreshCameraParam();
                            break;
                        }
                    // decoalpha takes a deco index counted from 1 and a 1 or 0 flag; that deco
                    // must be a Plane.
                    case "decoalpha":
                        {
                            strs2 = strs[j + 1].Split('/');
                            ((Plane)decos[int.Parse(strs2[0]) - 1]).isalpha = strs2[1] == "1";
                            break;
                        }
                    // enemy reads the whole token array as a map row, so an event can spawn cube
                    // enemies.
                    case "enemy":
                        {
                            SetMapObject(strs);
                            break;
                        }
                    case "title":
                        {
                            // title calls Common.ShowCWTutorialEndTrial with an empty string, then
                            // Common.SetTitle.
                            Common.ShowCWTutorialEndTrial("");
                            Common.SetTitle();
                            break;
                        }
                }
                #endregion 分岐
            }
            #endregion 反転
            return fwk;
        }
        private void ResetStatus()
        {
            // New-game status with 8 life, 1000 magic and 2 seeds, used by the statusreset event
            // and when LoadData reads a map key.
            this.status = new Status(8, 8, 1000, 1000);
            this.status.Seed = 2;
        }
        private bool SetEvent(GameObject3D evt, string eventvalue)
        {
            // Splits an event string on '|' before running it.
            string[] strs = eventvalue.Split('|');
            return SetEvent(evt, strs);
        }

        private void SetPattern(GameObject target, string str)
        {
            // Assigns a pattern list from id|timer. The optional timer skips whole rows, whose
            // first entry is their length, and leaves the remainder in patterntimer. Example with
            // rows of 30 and 20: timer 45 skips the first row (45 - 30 = 15) and stops in the
            // second with patterntimer 15.
            string[] strs = str.Split('|');
            target.patterns = DataSet.GetPattern(int.Parse(strs[0]));
            target.idpatterns = int.Parse(strs[0]);
            if (strs.Length <= 1)
                return;
            int wwk;
            string[] wwkstrs;
            int timer = int.Parse(strs[1]);
            wwkstrs = target.pattern;
            wwk = int.Parse(wwkstrs[0]);

            while (timer >= wwk)
            {
                timer -= wwk;
                target.idpattern++;
                // Skipping wraps to the first row after the last one.
                if (target.idpattern >= target.patterns.Count)
                {
                    target.idpattern = 0;
                }
                wwkstrs = target.pattern;
                wwk = int.Parse(wwkstrs[0]);
            }
            target.patterntimer = timer;
        }

        /// <summary>
        /// パターンを更新する
        /// </summary>
        /// <param name="target"></param>
        private void SetPattern(GameObject target)
        {
            #region 分岐
            // Runs the current pattern row. Entry 0 is the row's length in calls; the rest are
            // commands executed on every call while the row is current. Afterwards patterntimer
            // advances, and the next row starts when it reaches the length.
            if (target.patterns == null)
            {
                return;
            }
            #endregion 分岐

            
            string[] strs;
            string[] strsp;
            string patterncommand;
            bool iscnangetimer;
            bool iscnangereturnpre;
            int wwk;
            int wwki;
            int patterntimerpre = target.patterntimer;
            int idpatternpre = target.idpattern;
            int iscontinue;


            // iscnangetimer and iscontinue let returnpre resume a row after the goto that left it;
            // iscnangereturnpre lets the init check pass only once per call.
            iscontinue = 1;
            iscnangetimer = false;
            iscnangereturnpre = false;
            L0:
            strs = target.pattern;
            // During Init's warm-up the first pass does nothing, and the second runs only rows
            // whose first command is init.
            if (isinitrun)
            {
                if (isinitrun2)
                {
                    if (!iscnangereturnpre)
                    {
                        if (strs[1] != "init")
                        {
                            return;
                        }
                        iscnangereturnpre = true;
                    }
                }
                else
                    return;
            }
            wwk = int.Parse(strs[0]);
            for (int i = iscnangetimer ? iscontinue : 1; i < strs.Length; i++)
            {
                // The command word is the leading text before any digit or minus sign, and each
                // '|' part then yields one number. Example: run-5 gives run with -5, and
                // bullet30|... gives bullet with its list.
                patterncommand = Regex.Match(strs[i], "^[^-\\d]+").Value;
                strsp = strs[i].Split('|');
                #region 数値
                float[] param = new float[strsp.Length];
                for (int j = 0; j < param.Length; j++)
                {
                    float.TryParse(Regex.Match(strsp[j], "[-\\d\\.]+").Value, out param[j]);
                }
                #endregion 数値

                target.patterntimermax = wwk;
                #region 分岐
                switch (patterncommand)
                {
                    case "wait":
                        target.velocity.x = 0;
                        target.velocity.z = 0;
                        break;
                    // return N jumps to row N counted from 1; 0 means the next row and -1 the
                    // last. It resets the row timer and runs the new row in the same call.
                    case "return":
                        if (param[0] > 0)
                        {
                            target.idpattern = (int)param[0] - 1;
                        }
                        else if (param[0] == 0)
                        {
                            target.idpattern++;
                        }
                        else if (param[0] == -1)
                        {
                            target.idpattern = target.patterns.Count - 1;
                        }
                        target.patterntimer = 0;
                        goto L0;
                    // goto works like return but keeps the row timer. Together with returnpre it
                    // acts as a call: returnpre goes back to the calling row and resumes after the
                    // goto.
                    case "goto":
                        #region goto
                        if (param[0] > 0)
                        {
                            target.idpattern = (int)param[0] - 1;
                        }
                        else if (param[0] == 0)
                        {
                            target.idpattern++;
                        }
                        else if (param[0] == -1)
                        {
                            target.idpattern = target.patterns.Count - 1;
                        }
                        iscnangetimer = false;
                        iscontinue = i + 1;
                        goto L0;
                        #endregion goto
                    // gotimer N steps past whole rows until N ticks fit, leaving the remainder in
                    // patterntimer. Example: if the next rows last 10 and 30, N 25 lands in the
                    // 30-tick row with timer 15.
                    case "gotimer":
                        #region gotimer
                        wwki = (int)param[0];
                        target.idpattern++;
                        target.patterntimermax = int.Parse(target.pattern[0]);
                        while (target.patterntimermax < wwki)
                        {
                            wwki -= target.patterntimermax;
                            target.idpattern++;
                            target.patterntimermax = int.Parse(target.pattern[0]);
                        }
                        target.patterntimer = wwki;
                        goto L0;
                        #endregion gotimer
                    // gotimerrand picks N from 1 up to the parameter, since DX.GetRand returns 0
                    // up to its argument.
                    case "gotimerrand":
                        #region gotimerrand
                        param[0] = DX.GetRand((int)param[0] - 1) + 1;
                        goto case "gotimer";
                    #endregion gotimerrand
                    // returnpre restores the row and timer this call started with and resumes
                    // after the last goto.
                    case "returnpre":
                        target.idpattern = idpatternpre;
                        target.patterntimer = patterntimerpre;
                        iscnangetimer = true;
                        goto L0;
                    // returnlen returns to row param[1] when the player is farther away than
                    // param[0].
                    case "returnlen":
                        #region lenth
                        DX.VECTOR vlengthzero = DX.VSub(player.position, target.position);
                        float wwklen = DX.VSize(vlengthzero);
                        if (wwklen > param[0])
                        {
                            param[0] = param[1];
                            goto case "return";
                        }
                        else
                            break;
                    #endregion lenth
                    // gotodir goes to row param[0] when the target faces the player horizontally,
                    // and to param[1] when it faces away (a negative dot product).
                    case "gotodir":
                        #region dir
                        DX.VECTOR wwkv1 = target.direction;
                        DX.VECTOR wwkv2 = DX.VNorm(DX.VSub(player.position, target.position));
                        wwkv1.y = 0;
                        wwkv2.y = 0;
                        float wwkdot = DX.VDot(wwkv1, wwkv2);
                        if (wwkdot < 0)
                        {
                            param[0] = param[1];
                        }
                        goto case "return";
                    #endregion dir
                    // gotopre puts back only the row index and carries on with the commands after
                    // it.
                    case "gotopre":
                        #region return
                        target.idpattern = idpatternpre;
                        break;
                    #endregion return
                    // kicklen skips the rest of the row when the player is farther away than
                    // param[0].
                    case "kicklen":
                        #region kiccklen
                        wwkv1 = DX.VSub(player.position, target.position);
                        wwklen = DX.VSize(wwkv1);
                        if (wwklen > param[0])
                            goto L11;
                        else
                            break;
                    #endregion kiccklen
                    case "animetimer":
                        #region animetimer
                        target.animetimer = new Timer((int)param[0]);
                        break;
                    #endregion animetimer
                    // animetimerk sets the secondary animation type, length and looping of a Cube.
                    case "animetimerk":
                        #region animetimerk
                        ((Cube)target).anime2type = (int)param[0];
                        ((Cube)target).anime2timer.timermax = (int)param[1];
                        ((Cube)target).isanime2loop = (int)param[2] == 1;
                        break;
                    #endregion animetimerk
                    case "animetimerkstart":
                        #region animetimerkstart
                        ((Cube)target).anime2timer.Start();
                        break;
                    #endregion animetimerkstart
                    case "run":
                        #region RUN
                        target.velocity.x = param[0];
                        break;
                    #endregion RUN
                    // near sets velocity toward the player at speed param[0], vertical part
                    // included.
                    case "near":
                        #region near
                        wwkv1 = DX.VNorm(DX.VSub(player.position, target.position));
                        target.velocity = DX.VScale(wwkv1, param[0]);
                        break;
                    #endregion near
                    // randmove jitters each axis by up to half the width: 20 gives -10 to 10.
                    case "randmove":
                        #region randmove
                        int randrangewidth = (int)param[0];
                        target.X += DX.GetRand(randrangewidth) - randrangewidth / 2;
                        target.Y += DX.GetRand(randrangewidth) - randrangewidth / 2;
                        target.Z += DX.GetRand(randrangewidth) - randrangewidth / 2;
                        break;
                    #endregion randmove
                    // del starts the exit; exp adds the target's experience to status.
                    case "del":
                        #region del
                        target.isout = true;
                        break;
                    #endregion del
                    case "exp":
                        #region del
                        status.Exp += target.exp;
                        break;
                    #endregion del
                    case "notlockon":
                        #region notlockon
                        target.isnotautolockon = param[0] == 1;
                        break;
                    #endregion notlockon
                    case "jump":
                        #region jump
                        target.velocity.y = param[0];
                        break;
                    #endregion jump
                    case "attack":
                        #region attack
                        SetCAttack((GameObject3D)target, this.affectenemies);
                        break;
                    #endregion attack
                    case "attackv":
                        #region attack値
                        target.attack = (int)param[0];
                        break;
                    #endregion attack値
                    // cattack adds an enemy sword effect with graphic param[0], the target's
                    // attack value and a hidetimer length of param[1].
                    case "cattack":
                        #region attackc
                        SetCAttack((GameObject3D)target, this.affectenemies, DataSet.GetGraph((int)param[0]));
                        this.affectenemies[this.affectenemies.Count - 1].attack = target.attack;
                        this.affectenemies[this.affectenemies.Count - 1].hidetimer.timermax = (int)param[1];
                        break;
                    #endregion attackc
                    // Outside Imokon mode: param 0 is speed, 1 a model id (positive) or graphic id
                    // (negative), 2 and 3 the x and y offsets, 4 the angle in degrees, 5 the
                    // pattern, 6 and 7 the start and hit sounds, 8 the character flag for models,
                    // 9 noover, 10 aim at the player. Imokon mode has no x offset, shifts the rest
                    // down by one and stops at the sounds.
                    case "bullet":
                        #region bullet
                        if (Config.IsImokon)
                        {
                            if (param[1] > 0)
                            {
                                SetBullet((GameObject3D)target, null, 0, param[2], Common.GetRadian(param[3]), param[0], this.bulletenemies, DataSet.GetModel((int)param[1]), DataSet.GetPattern((int)param[4]), DataSet.GetSound((int)param[5]), DataSet.GetSound((int)param[6]));
                            }
                            else
                            {
                                SetBullet((GameObject3D)target, null, 0, param[2], Common.GetRadian(param[3]), param[0], this.bulletenemies, DataSet.GetGraph((int)-param[1]), DataSet.GetPattern((int)param[4]), DataSet.GetSound((int)param[5]), DataSet.GetSound((int)param[6]));
                            }
                        }
                        else
                        {
                            if (param[1] > 0)
                            {
                                SetBullet((GameObject3D)target, null, param[2], param[3], Common.GetRadian(param[4]), param[0], this.bulletenemies, DataSet.GetModel((int)param[1]), DataSet.GetPattern((int)param[5]), DataSet.GetSound((int)param[6]), DataSet.GetSound((int)param[7]));
                            }
                            else
                            {
                                SetBullet((GameObject3D)target, null, param[2], param[3], Common.GetRadian(param[4]), param[0], this.bulletenemies, DataSet.GetGraph((int)-param[1]), DataSet.GetPattern((int)param[5]), DataSet.GetSound((int)param[6]), DataSet.GetSound((int)param[7]));
                            }
                            if (param[1] > 0) ((GameObject3D)this.bulletenemies[this.bulletenemies.Count - 1]).ischara = param[8] == 1;
                            this.bulletenemies[this.bulletenemies.Count - 1].isnoover = param[9] == 1;
                            if (param[9] != 1)
                            {
                                // Shots that may land keep the shooter's supporting block.
                                this.bulletenemies[this.bulletenemies.Count - 1].overobject = target.overobject;
                            }
                            if (param[10] == 1)
                            {
                                DX.VECTOR vplayerdirection = DX.VScale(DX.VNorm(DX.VSub(player.position, target.position)), param[0]);
                                this.bulletenemies[this.bulletenemies.Count - 1].velocity = vplayerdirection;
                            }
                        }
                        break;
                    #endregion bullet
                    // se queues a sound for RunSound.
                    case "se":
                        #region se
                        DataSet.selist.Add(DataSet.GetSound((int)param[0]));
                        break;
                    #endregion se
                    case "g":
                        #region gravity
                        target.isgravity = param[0] == 1;
                        break;
                    #endregion gravity
                    case "noover":
                        #region noover
                        target.isnoover = param[0] == 1;
                        break;
                    #endregion noover
                    // pattern swaps the list without resetting idpattern.
                    case "pattern":
                        #region pattern
                        target.patterns = DataSet.GetPattern((int)param[0]);
                        break;
                    #endregion pattern
                    case "idimage":
                        #region idanime
                        if (target.Equals(player))
                        { }
                        break;
                    #endregion idanime
                    case "idanime":
                        #region idanime
                        ((Cube)target).SetIdAnime((int)param[0]);
                        break;
                    #endregion idanime
                    case "modelc":
                        #region modelc
                        ((Model)target).SetIdAnime((int)param[0]);
                        break;
                    #endregion modelc
                    case "imagec":
                        #region image
                        ((Cube)target).SetGraphs(DataSet.GetGraphCubeImage((int)param[0]));
                        break;
                    #endregion image
                    // uv scrolls texture coordinates in hundredths: 5 becomes 0.05.
                    case "uv":
                        #region image
                        ((GameObject3D)target).AddUV(param[0] / 100f, param[1] / 100f);
                        break;
                    #endregion image
                    case "life":
                        #region life
                        target.life += (int)param[0];
                        break;
                    #endregion life
                    // npattern removes the pattern and returns before the timer step, which stops
                    // all scripting for the target.
                    case "npattern":
                        #region npattern
                        target.patterns = null;
                        return;
                    #endregion image
                    case "d":
                        #region d
                        ((GameObject3D)target).isright = param[0] == 1;
                        break;
                    #endregion d
                    case "df":
                        #region df
                        target.isrightforce = param[0] == 1;
                        break;
                    #endregion df
                    case "isnocamera":
                        #region isnocamera
                        target.isnocamera = param[0] == 1;
                        break;
                    #endregion isnocamera
                    case "resetpos":
                        #region resetpos
                        target.position = target.positionzero;
                        break;
                    #endregion resetpos
                    // alpha sets a Plane's alpha flag and sets galpha from a fraction: 0.5 gives
                    // 127.
                    case "alpha":
                        #region alpha
                        ((Plane)target).isalpha = param[0] == 1;
                        target.galpha = (int)(param[1] * 255);
                        break;
                    #endregion alpha
                    default:
                        break;
                }
            #endregion 分岐
            }
        // Row timer step, also reached from kicklen. At the row length the next row starts,
        // wrapping to the first.
        L11:
            target.patterntimer++;
            if (target.patterntimer >= target.patterntimermax)
            {
                target.patterntimer = 0;
                target.idpattern++;
                if (target.idpattern >= target.patterns.Count)
                {
                    target.idpattern = 0;
                }
            }
        }
        #endregion 範囲
        #region 描画
        public override void Draw()
        {
            // Draws one frame in this order: camera, backgrounds, decorations, blocks, obstacles,
            // events, the moving layer, fireworks, see-through decorations again, and finally the
            // lock-on markers or the Imokon overlay.
            DX.ClearDrawScreen();
            #region Camera
            this.DrawSetCamera();
            #endregion Camera

            #region orver
            foreach (Graph back in backs)
            {
                back.DrawS();
            }
            #endregion orver

            // First decoration pass with IsDecoAlpha off; Plane decorations are drawn again later
            // with it on.
            Config.IsDecoAlpha = false;
            #region deco
            foreach (GameObject3D deco in decos)
            {
                deco.Draw();
            }
            #endregion deco

            #region block
            foreach (GameObject3D block in blocks)
            {
                block.Draw();
            }
            #endregion block

            #region camera
            #region obstacle
            // Leaving obstacles fade over outtimer with alpha 255 * (1 - timer / timermax), so
            // halfway gives 127.
            foreach (GameObject3D obs in this.obstacles)
            {
                if (obs.isout)
                {
                    if (obs.isdelete)
                    {
                        continue;
                    }
                    obs.SetAlpha((int)(255 * (1 - (float)obs.outtimer.timer / (float)obs.outtimer.timermax)));
                    obs.Draw();
                    obs.ResetAlpha();
                }
                else
                {
                    obs.Draw();
                }
            }
            #endregion obstacle

            #region event
            foreach(GameObject3D evt in events)
            {
                if(evt.ishide)
                {
                    continue;
                }
                evt.Draw();
            }
            #endregion event

            #region action
            // During time stop, shots draw their position history, and the full-screen time-stop
            // graphic goes over enemies and effects but under the player and sword effects.
            if(Config.IsTimeStop)
            {

                foreach (GameObject target in bulletenemies)
                {
                    target.DrawHistory();
                }
                foreach (GameObject target in bulletplayers)
                {
                    target.DrawHistory();
                }
                this.DrawEnemy();
                foreach (GameObject effect in effects)
                {
                    effect.Draw();
                }
                DX.DrawGraph(0, 0, this.ghtimestop, 1);
                this.DrawPlayer();
                foreach (GameObject a in affectplayers)
                {
                    #region 分岐
                    a.Draw();
                    #endregion 分岐
                }
                foreach (GameObject a in affectenemies)
                {
                    #region 分岐
                    a.Draw();
                    #endregion 分岐
                }
            }
            else
            {
                // Normal order: shots, player, enemies, effects, then sword effects.
                foreach (GameObject target in bulletenemies)
                {
                    target.Draw();
                }
                foreach (GameObject target in bulletplayers)
                {
                    target.Draw();
                }
                this.DrawPlayer();
                this.DrawEnemy();
                foreach (GameObject effect in effects)
                {
                    effect.Draw();
                }
                foreach (GameObject a in this.affectplayers)
                {
                    #region 分岐
                    a.Draw();
                    #endregion 分岐
                }
                foreach (GameObject a in affectenemies)
                {
                    #region 分岐
                    a.Draw();
                    #endregion 分岐
                }
            }
            #endregion action
            #endregion camera

            #region orver
            // Fireworks and the see-through Plane decorations are drawn after the scene, on top of
            // it.
            foreach (FireWork firework in this.fireworks)
            {
                firework.Draw();
            }
            Config.IsDecoAlpha = true;
            foreach (GameObject3D deco in decos)
            {
                if (deco is Plane)
                {
                    deco.Draw();
                }
            }
            Config.IsDecoAlpha = false;
            if (!Config.IsImokon)
            {
                if (!Config.IsNoLockOn)
                {

                    // Block-jump markers at alpha 150 sit 50 pixels above the screen point of each
                    // on-camera jump block's top. The current target uses the second cursor set,
                    // and the block the player stands on gets none.
                    Common.SetAlpha(150);
                    foreach (GameObject3D block in blocks)
                    {
                        if (block.Equals(player.overobject))
                            continue;
                        if (block.iscamera)
                        {
                            if (block.isblockjump)
                            {
                                DX.VECTOR vblockjump = block.position;
                                vblockjump.y = block.pos2.y;
                                vblockjump = DX.ConvWorldPosToScreenPos(vblockjump);
                                vblockjump.y -= 50;
                                if (block == blockjumptarget)
                                {
                                    DX.DrawGraphF(vblockjump.x, vblockjump.y, this.ghblockjumpcursors2[this.idblockjumpcursor], 1);
                                }
                                else
                                {
                                    DX.DrawGraphF(vblockjump.x, vblockjump.y, this.ghblockjumpcursors[this.idblockjumpcursor], 1);
                                }
                            }
                        }
                    }
                    // Only the nearer of the two lock-on targets gets a marker, offset 25 left and
                    // 50 up.
                    if (!this.iseventing)
                    {
                        if (this.enemytarget == null && this.bullettarget == null)
                        {
                            Common.ResetAlpha();
                        }
                        else
                        {
                            if (this.enemytargetlength <= this.bullettargetlength)
                            {
                                DX.DrawGraphF(this.venemytargetscreen.x - 25, this.venemytargetscreen.y - 50, this.ghtargetenemy, 1);
                            }
                            else
                            {
                                DX.DrawGraphF(this.vbullettargetscreen.x - 25, this.vbullettargetscreen.y - 50, this.ghtargetbullet, 1);
                            }
                            Common.ResetAlpha();
                        }
                    }
                }
            }
            else //イモ魂UI
            {
                // Imokon mode draws a dark front layer, the special sequence and level-up text,
                // and the floating numbers.
                DX.DrawGraph(0, 0, DataSet.GetGHFrontDark(), 1);


                DrawRunImokon();

                foreach (Numeric numeric in numerics)
                {
                    numeric.Draw();
                }
            }
            #endregion orver
        }
        /// <summary>
        /// フェードインを行う
        /// </summary>
        private void DrawFadeIn()
        {
            // Black box whose alpha falls as fadeintimer counts: with timermax 40 and timer 10,
            // alpha is 255 * 30 / 40 = 191.
            if (Config.fadeintimer.IsZero)
            {
                return;
            }
            int alpha = (int)(255 * ((float)(Config.fadeintimer.timermax - Config.fadeintimer.timer) / Config.fadeintimer.timermax));
            Common.SetAlpha(alpha);
            DX.DrawBox(0, 0, Config.WIDTH, Config.HEIGHT, Config.COLBLACK, 1);
            Common.ResetAlpha();
            isfadeout = false;
        }

        private void DrawSetCamera()
        {
            // Places the camera behind the followed object, turned by the yaw of that object or of
            // the block under it, and smooths turns, position jumps and look-at jumps with queues
            // spread over N frames. Each call sets the base distance from Config.CAMERALENGTH
            // again.
            SetCameraParam(Config.CAMERALENGTH, 3000, 7500);
            // N is the smoothing length: 20 in play and 80 under camera events.
            int N = Config.CameraHistoryNum;
            bool iscnangecamera = false;
            bool iscnangecamera2 = false;

            DX.VECTOR wwk;
            float wwkradian,dif,wwkf;
            DX.MATRIX matpitch;
            GameObject3D otarget = this.objcameratarget;
            // Unrotated offset, shifted 300 along -x when the target faces left.
            this.vcamera = this.vcamerabase;
            if (!otarget.isright)
            {
                this.vcamera.x -= 300;
            }

            // Yaw source: without support, blocks use their yaw minus π/2, right-facing objects
            // their own yaw (events minus π), and left-facing ones their yaw minus π. With
            // support, the supporting block's yaw minus π/2 is used, so the view turns with the
            // surface.
            if ((object)otarget.overobject == null)
            {
                if (!(blocks.IndexOf(otarget) == -1))
                {
                    wwkradian = otarget.radian.y - DX.PI_F / 2;
                }
                else if (otarget.isright)
                {
                    if (events.IndexOf(otarget) == -1)
                        wwkradian = otarget.radian.y;
                    else
                        wwkradian = otarget.radian.y - DX.PI_F;
                }
                else
                {
                    wwkradian = otarget.radian.y - DX.PI_F;
                }
            }
            else
            {
                wwkradian = otarget.overobject.radian.y - DX.PI_F / 2;
            }

            //yaw
            if (isinitcamera)
            { }
            else
            {
                // Yaw is normalised to 0..2π. When it differs from the previous yaw by more than
                // π, the previous value is shifted by 2π so the turn is measured the short way
                // round.
                while (true)
                {
                    // Yaw is kept in the range 0 to 2π.
                    wwkradian %= DX.PI_F * 2;
                    if (wwkradian < 0)
                        wwkradian = DX.PI_F * 2 + wwkradian;
                    if (Common.GetAbs(wwkradian - vcameraradianpre) > DX.PI_F)
                    {
                        if (wwkradian < vcameraradianpre)
                        {
                            vcameraradianpre = vcameraradianpre - DX.PI_F * 2;
                        }
                        else if (wwkradian > vcameraradianpre)
                        {
                            vcameraradianpre = DX.PI_F * 2 + vcameraradianpre;
                        }
                    }
                    // Within 0.1 rad, or once a queue was built in this call, the previous yaw
                    // plus the next queued step is used. Otherwise the gap is split into N steps
                    // and the loop runs once more. Because the queue is rebuilt on every call
                    // while the gap exceeds 0.1, each frame covers 1/N of what remains: with N 20,
                    // a turn of π/2 starts at about 0.079 rad per frame and slows down.
                    dif = wwkradian - vcameraradianpre;
                    if (Common.GetAbs(dif) <= 0.1f | iscnangecamera)
                    {
                        wwkradian = vcameraradianpre;
                        if (this.vcameraradianadds.Count > 0)
                        {
                            wwkradian += this.vcameraradianadds[0];
                            this.vcameraradianadds.RemoveAt(0);
                        }
                        break;
                    }
                    // A sign change between the two yaws near ±π is measured across the wrap.
                    if (wwkradian * vcameraradianpre < 0 && Common.GetAbs(wwkradian) >= DX.PI_F - 0.1f)
                    {
                        if (wwkradian >= 0)
                        {
                            dif = -(DX.PI_F + vcameraradianpre + DX.PI_F - wwkradian);
                        }
                        else
                        {
                            dif = DX.PI_F - vcameraradianpre + DX.PI_F + wwkradian;
                        }
                        vcameraradianpre = wwkradian - dif;
                    }
                    vcameraradianadds.Clear();
                    dif /= N;
                    for (int i = 0; i < N; i++)
                    {
                        this.vcameraradianadds.Add(dif);
                    }
                    iscnangecamera = true;
                }
            }
            // The offset is rotated by the chosen yaw and added to the target's position; the
            // look-at point gets the rotated vcameratargetbase in the same way.
            matpitch = DX.MGetRotY(wwkradian);
            vcameraradianpre = wwkradian;
            this.vcamera = DX.VTransform(vcamera, matpitch);
            this.vcamera = DX.VAdd(vcamera, otarget.position);


            this.vcameratarget = otarget.position;
            wwk = this.vcameratargetbase;
            wwk = DX.VTransform(wwk, matpitch);
            vcameratarget = DX.VAdd(vcameratarget, wwk);

            //yaw
            if (otarget.isright != otarget.isrightpre)
            {
                // A turn of the target, or a new target, drops pending position steps.
                this.vcameraadds.Clear();
            }
            if (objcameratarget != objcameratargetpre)
            {
                this.vcameraadds.Clear();
            }
            if (isinitcamera)
            { }
            else
            {
                while (true)
                {
                    // Position smoothing: a pending step is applied if there is one. Otherwise a
                    // jump of 100 units or more, or a new target, queues steps of -(N - i) / N
                    // times the jump, so the camera starts where it was and closes in linearly.
                    // Example with N 20 and a jump of 200: -200, -190, and so on down to -10.
                    if (vcameraadds.Count > 0)
                    {
                        vcamera = DX.VAdd(vcamera, vcameraadds[0]);
                        vcameraadds.RemoveAt(0);
                        break;
                    }

                    wwkf = DxLibDLL.DX.VSize(DxLibDLL.DX.VSub(vcamera, vcamerapre));
                    if (!((wwkf >= 100f && !iscnangecamera2) || objcameratarget != objcameratargetpre))
                    {
                        break;
                    }
                    vcameraadds.Clear();
                    wwk = DX.VScale(DX.VSub(vcamera, vcamerapre), 1f / N);
                    for (int i = 0; i < N; i++)
                    {
                        vcameraadds.Add(DX.VScale(wwk, -(N - i)));
                    }
                    iscnangecamera2 = true;
                }
            }

            //pitch
            DX.VECTOR vlen1, vlen2;
            if (isinitcamera)
            {
                isinitcamera = false;
            }
            else
            {
                // Look-at smoothing works the same way on the view direction. It starts only if
                // position smoothing did not start in this call, or when the target changed, and
                // its first step restores the old look-at point.
                if (objcameratarget != objcameratargetpre)
                {
                    this.vcameratargetadds.Clear();
                }
                while (true)
                {
                    if (vcameratargetadds.Count > 0)
                    {
                        vcameratarget = DX.VAdd(vcameratarget, vcameratargetadds[0]);
                        vcameratargetadds.RemoveAt(0);
                        break;
                    }

                    vlen1 = DX.VSub(vcameratarget, vcamera);
                    vlen2 = DX.VSub(vcameratargetpre, vcamera);
                    if (!((DX.VSize(DX.VSub(vlen1, vlen2)) > 100f && !iscnangecamera2) || objcameratarget != objcameratargetpre))
                    {
                        break;
                    }
                    vcameratargetadds.Clear();
                    wwk = DX.VScale(DX.VSub(vlen2, vlen1), 1f / N);
                    for (int i = 0; i < N; i++)
                    {
                        vcameratargetadds.Add(DX.VScale(wwk, (N - i)));
                    }
                    iscnangecamera2 = true;
                }
            }
            // The final camera is set and remembered for the next call's comparisons.
            DX.SetCameraPositionAndTarget_UpVecY(vcamera, vcameratarget);
            #region camerapre
            vcamerapre = vcamera;
            vcameratargetpre = vcameratarget;
            objcameratargetpre = objcameratarget;
            otarget.RefreshCamera();
            #endregion camerapre
        }

        private void RunSetCamera()
        {
            // Sets the library camera to a point cameraviewlength (3000) from the look-at point
            // along the current view line, before RunObject runs. Draw later sets the camera back
            // through DrawSetCamera.
            DX.VECTOR wwk = DxLibDLL.DX.VNorm(DxLibDLL.DX.VSub(vcamera, vcameratarget));
            wwk = DxLibDLL.DX.VScale(wwk, this.cameraviewlength);
            vcameraview = DxLibDLL.DX.VAdd(vcameratarget, wwk);
            DX.SetCameraPositionAndTarget_UpVecY(vcameraview, vcameratarget);
        }

        private GameObject GetNearestTarget()
        {
            // The enemy target wins ties. With no targets both lengths are float.MaxValue, so
            // enemytarget, which is then null, is returned.
            if (enemytargetlength <= bullettargetlength)
            {
                return enemytarget;
            }
            else
            {
                return bullettarget;
            }
        }

        private GameObject3D GetBlock(string name)
        {
            // Finds a block by name through the blocknames list kept in step with blocks; returns
            // null when the name is absent.
            int wwk;
            wwk = blocknames.IndexOf(name);
            if (wwk >= 0)
            {
                return blocks[wwk];
            }
            else
            {
                return null;
            }
        }

        public bool IsFarPlayer(GameObject obj)
        {
            return IsFarObject(obj, player);
        }

        public bool IsFarObject(GameObject obj1, GameObject obj2)
        {
            float length;
            DX.VECTOR pos1, pos2;

            // Vertical distance counts double: a gap of 3000 across and 1500 up measures about
            // 4243, which is beyond 3800.
            pos1 = obj1.position;
            pos2 = obj2.position;
            DX.VECTOR vpos = DX.VSub(pos1, pos2);
            vpos.y *= 2;
            length = DX.VSize(vpos);
            return length > this.farlength;
        }
        

        /// <summary>
        /// 弾丸を放つ
        /// </summary>
        private void SetBulletTarget()
        {
            // Player shot: straight ahead with no target, homing on the nearer target otherwise.
            // During a burst each shot also costs 5 magic.
            if (isgungun)
            {
                SetMagicC();
            }
            if ((object)this.enemytarget == null && (object)this.bullettarget == null)
            {
                this.SetBullet(player, null, 0, 0, 0, gun, this.bulletplayers, DataSet.GetMDGun(), null, -1, -1);
            }
            else
            {
                this.SetBullet(player, GetNearestTarget(), 0, 0, 0, gun, this.bulletplayers, DataSet.GetMDGun(), null, -1, -1);
            }
        }

        private void SetMagicC()
        {
            // Magic cost of one burst shot.
            this.status.Magic -= 5;
        }
        #endregion 描画

        #region カメラ
        public void SetCameraParam(float cameralength, float viewlength, float foglength)
        {
            // Stores the camera distance, sets the fog from 0 to 0.8 of foglength (7500 gives
            // 6000), and rebuilds the offsets.
            this.cameralength = cameralength;
            DX.SetFogStartEnd(0, foglength * 0.8f);
            this.RefreshCameraParam();
        }
        public void RefreshCameraParam()
        {
            // Rebuilds the unrotated camera and look-at offsets from the current distance, height
            // and width.
            this.vcamerabase = DX.VGet(cameralength, cameraheight, 0);
            this.vcameratargetbase = DX.VGet(0, cameraheight, camerawidth);
        }
        public void SetCameraActor(bool isenable)
        {
            // Has no effect before a player exists.
            if ((object)player == null)
                return;
            Config.IsCameraActor = isenable;
        }
        #endregion カメラ

        #region その他
        private void DrawPlayer()
        {
            // Nothing is drawn for a hidden player, the ribbon sphere included.
            if (player.ishide)
            {
                return;
            }
            //ジャンプジャンプの残像描画
            if (isjumpjumping)
            {
                player.DrawHistory();
            }
            //ダメージ時は点滅、対象描画
            if (isnodamage)
            {
                // Blink: alpha 50 on every fourth tick of nodamagetimer, 150 otherwise, then back
                // to 255.
                if (isnodamageflash)
                {
                    player.SetAlpha(50);
                }
                else
                {
                    player.SetAlpha(150);
                }
                player.Draw();
                player.SetAlpha(255);
            }
            else
            {
                player.Draw();
            }
            if (Config.IsRibon)
            {
                Common.SetAlpha(100);
                // The ribbon sphere is drawn white at alpha 100 with 8 divisions.
                DX.DrawSphere3D(this.ribonpoint, this.ribonradius, 8, DX.GetColor(255, 255, 255), DX.GetColor(255, 255, 255), 1);
                Common.ResetAlpha();
            }
        }
        private void DrawEnemy()
        {
            // Draws enemies, fading out those that are leaving, then the small life bars and the
            // boss bar.
            foreach (GameObject3D enemy in enemies)
            {
                if (enemy.isout)
                {
                    if (enemy.isdelete)
                    {
                        continue;
                    }
                    enemy.SetAlpha((int)(255 * (1 - (float)enemy.outtimer.timer / (float)enemy.outtimer.timermax)));
                    enemy.Draw();
                    enemy.ResetAlpha();
                }
                else
                {
                    enemy.Draw();
                }
                #region 敵　体力表示
                if (!enemy.iscamera)
                    continue;
                if (!ReferenceEquals(enemy.objparent, null))
                    continue;
                if (Config.IsNoELife)
                    continue;
                if ((object)enemy == (object)this.boss)
                    continue;
                DX.VECTOR vecone, vectwo, vecthree;
                // Bars use 10 pixels per life point, are centred 20 pixels above the enemy's
                // half-height point and are 5 pixels tall: lifemax 6 and life 4 give 60 pixels of
                // black under 40 of red. Child enemies, the boss and off-camera enemies get no
                // bar.
                int enemylifex = 10;
                int enemylifewap = 5;
                vecone = DX.VAdd(enemy.position, DX.VGet(0, enemy.Height / 2, 0));
                vecone = DX.ConvWorldPosToScreenPos(vecone);
                vecone.x -= enemy.lifemax * enemylifex / 2;
                vecone.y -= 20;
                vectwo = DX.VAdd(vecone, DX.VGet(enemylifex * enemy.lifemax, enemylifewap, 0));
                vecthree = DX.VAdd(vecone, DX.VGet(enemylifex * enemy.life, enemylifewap, 0));
                DX.DrawBoxAA(vecone.x, vecone.y, vectwo.x, vectwo.y, Config.BLACK, 1);
                DX.DrawBoxAA(vecone.x, vecone.y, vecthree.x, vecthree.y, Config.RED, 1);
                #endregion 敵　体力表示
            }
            if (Config.IsNoELife)
                return; 
            #region BOSS体力表示
            // The boss bar uses 5 pixels per point and is right-aligned 30 pixels from the edge:
            // lifemax 100 gives 500 pixels starting at WIDTH - 530, with the label 80 pixels to
            // its left.
            if (boss != null)
            {
                DX.VECTOR vecone, vectwo, vecthree;
                int enemylifex = 10;
                int enemylifey = 10;
                int enemylifewap = 15;
                vecone = DX.VGet(0, enemylifey, 0);
                vectwo = DX.VAdd(vecone, DX.VGet(enemylifex * boss.lifemax * 0.5f, enemylifewap, 0));
                vecthree = DX.VAdd(vecone, DX.VGet(enemylifex * boss.life * 0.5f, enemylifewap, 0));
                vecone.x = Config.WIDTH - vectwo.x - 30;
                vectwo.x += vecone.x;
                vecthree.x += vecone.x;
                DX.DrawStringFToHandle(vecone.x - 80, vecone.y, "BOSS", Config.FONTSUBCOLOR, Config.FONT);
                DX.DrawBoxAA(vecone.x, vecone.y + 4, vectwo.x, vectwo.y + 4, Config.BLACK, 1);
                DX.DrawBoxAA(vecone.x, vecone.y + 4, vecthree.x, vecthree.y + 4, Config.RED, 1);
            }
            #endregion BOSS体力表示
        }

        private void DrawRunImokon()
        {
            #region LevelUP
            // Letters appear one per 2 ticks, and the newest is drawn 20 pixels higher. Indexes 5
            // and up sit at 13 * (i - 1) + 5, so index 5 is only 5 pixels after index 4 and index
            // 6 lands 18 pixels after it.
            if (!leveluptimer.IsZero)
            {
                string strlvup = "Level UP!";
                DxLibDLL.DX.VECTOR vplayer = DX.ConvWorldPosToScreenPos(player.position);
                float vplayeronex = vplayer.x;
                float vplayeroney = vplayer.y;
                int idone = leveluptimer.timer / 2;
                vplayeroney -= 70;
                int fwkcharw = 13;
                int fwkcharh = 20;
                float vadd;
                for (int i = 0; i <= idone && i < strlvup.Length; i++)
                {
                    if (i < 5)
                    {
                        vadd = vplayeronex + (fwkcharw * i);
                    }
                    else
                    {
                        vadd = vplayeronex + (fwkcharw * (i - 1)) + 5;
                    }
                    if (i == idone)
                        DX.DrawStringFToHandle(vadd, vplayeroney - fwkcharh, string.Format("{0}", strlvup[i]), Config.FONTCOLOR, Config.FONT, Config.RED);
                    else
                        DX.DrawStringFToHandle(vadd, vplayeroney, string.Format("{0}", strlvup[i]), Config.FONTCOLOR, Config.FONT, Config.RED);
                }
            }
            #endregion LevelUP
            if (this.iseventing)
                return;
            #region Magic
            // Special sequence by immagictimer tick (the local waittimer is 10). Ticks 0-9 slide a
            // panel in and 10-19 slide it back. From tick 20 time stops and the band appears,
            // fully bright until 40 and fading 5 per tick until 60. From 60 on, a homing shot 300
            // up fires every 4 ticks until time resumes on the last tick.
            if (isimmagic)
            {
                int intwk = immagictimer.timer;
                int intmax = immagictimer.timermax;
                int waittimer = 10;
                int bright = waittimer * 4;
                int color = 4;
                float x1,
                    x2 = 0, y2 = 0;
                int A = 255;
                int A2 = 0;
                int anime2 = 0;
                float w2 = Config.WIDTH - 300;
                string str = "ニコ「お姉ちゃん！お願い！！";
                #region SetAlpha
                if (intwk < waittimer)
                {
                    x1 = intwk * color;
                    // Panel alpha rises by 20 per tick from 55 at tick 0 to full at tick 10.
                    A = 255 - 20 * (waittimer - intwk);
                    A2 = 0;
                }
                else if (intwk < waittimer * 2)
                {
                    x1 = waittimer * color - (intwk - waittimer) * color;
                    A = 255;
                    A2 = 0;
                }
                else
                {
                    Config.IsTimeStop = true;
                    x1 = 0;
                    if (intwk < bright)
                    {
                        A2 = 255;
                    }
                    else if (intwk < bright + 20)
                    {
                        A2 = 255 - (intwk - bright) * 5;
                    }
                    else
                    {
                        A2 = 0;
                        #region MagicShoot
                        if (intwk % 4 == 0)
                        {
                            this.SetBullet(player, this.GetNearestTarget(), 0, 300, 0, gun, this.bulletplayers, DataSet.GetGHIMMagic(), null, -1, -1);
                        }
                        #endregion MagicShoot
                        if (intwk >= intmax - 1)
                        {
                            Config.IsTimeStop = false;
                        }
                    }
                    A = A2;
                    x2 = 60 + intwk * 0.5f;
                    y2 = 110;
                    anime2 = 50;
                    str = "ルドヴィーカ「仕方ないわねー";
                }
                #endregion SetAlpha
                Common.SetAlpha(A2);
                DX.DrawBoxAA(0, y2, Config.WIDTH, y2 + anime2 * 3, Config.BLACK, 1);
                // The white line scrolls left 20 pixels per tick from 200 pixels beyond the right
                // edge, counted from tick 20.
                float xx = Config.WIDTH - cameranum * (intwk - waittimer * 2) + 200;
                DX.DrawBoxAA(xx, y2 + 50, Config.WIDTH, y2 + 52, Config.WHITE, 1);
                DX.DrawRectRotaGraph2F(x2, y2, 60, 110, 200, anime2, 0, 0, 3f, 0, DataSet.GetGHIMMagic2(), 1);
                Common.SetAlpha((int)A);
                DX.DrawGraphF(w2, x1, DataSet.GetGHIMMagic1(), 1);
                DX.DrawGraphF(300, Config.HEIGHT - 200, DataSet.GetGHIMMagic3(), 1);
                DX.DrawStringFToHandle(330, Config.HEIGHT - 170, str, Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);
                Common.ResetAlpha();
            }
            #endregion Magic
        }
        /// <summary>
        /// フェードアウトを行う
        /// </summary>
        private void DrawFadeOut()
        {
            // Black box that grows with fadeouttimer. Once the last tick is reached, isfadeout
            // keeps the screen black after the timer returns to zero, until a fade-in starts.
            if (Config.fadeouttimer.IsZero)
            {
                if (this.isfadeout)
                    DX.DrawBox(0, 0, Config.WIDTH, Config.HEIGHT, Config.COLBLACK, 1);
                else
                    return;
            }
            int alpha = (int)(255 * ((float)(Config.fadeouttimer.timer) / (float)Config.fadeintimer.timermax));
            Common.SetAlpha(alpha);
            DX.DrawBox(0, 0, Config.WIDTH, Config.HEIGHT, Config.COLBLACK, 1);
            Common.ResetAlpha();
            if (Config.fadeouttimer.timer >= Config.fadeouttimer.timermax - 1)
            {
                isfadeout = true;
            }
        }
        #endregion その他

        #region 特殊処理
        private void SetCAttack(GameObject3D target, List<GameObject> affecttargets)
        {
            // Slash effect linked to the target, offset 45 toward the facing side with z -50; the
            // left-facing one is turned 210 degrees.
            DataSet.SetSECAttack();
            if (target.isright)
            {
                SetEffectLink(target, DataSet.GetGHSwordR(), DX.VGet(45, 5, -50), affecttargets, 0);
            }
            else
            {
                SetEffectLink(target, DataSet.GetGHSwordR(), DX.VGet(-45, 5, -50), affecttargets, Common.GetRadian(210));
            }
        }
        private void SetCAttack(GameObject3D target,  List<GameObject> affecttargets, int[] grahandles)
        {
            // Same placement with a given graphic and no sound.
            if (target.isright)
            {
                SetEffectLink(target, grahandles, DX.VGet(45, 5, -50), affecttargets, 0);
            }
            else
            {
                SetEffectLink(target, grahandles, DX.VGet(-45, 5, -50), affecttargets, Common.GetRadian(210));
            }
        }
        private void SetCAttack2()
        {
            // Combo dash each frame at speed 20. When an enemy target is closer, the gap minus
            // both radii minus 1 is used instead, so the player stops just short: a gap of 12
            // gives 11, and gaps under 1 give 0. A non-shot target that is not in enemies is
            // ignored.
            GameObject target = GetNearestTarget();
            float speed = cattackrun;
            bool isnottarget = false;
            if (target != null)
            {
                if (target.type != GameObject.objtype.bullet)
                {
                    isnottarget = !enemies.Contains((GameObject3D)target);
                }
            }
            if (target == null || isnottarget)
            {
                player.velocity.x = speed;
            }
            else
            {
                DX.VECTOR vtarget= target.position;
                DX.VECTOR vple= player.position;
                vtarget.y = vple.y = 0;
                float dis = DX.VSize(DX.VSub(vtarget, vple)) - target.radius - player.radius;
                if (dis > speed)
                {
                    player.velocity.x = speed;
                }
                else
                {
                    player.velocity.x = dis - 1;
                    if (player.velocity.x < 0)
                    {
                        player.velocity.x = 0;
                    }
                }
            }
            if (!player.isright)
            {
                player.velocity.x *= -1;
            }

            if (iscattack3)
            {
                SetEffectLink(player, DataSet.GetGHSwordLR(), DX.VGet(0, 0, -50), affectplayers, 0);
            }
        }

        private void SetCAttackReserve()
        {
            // Fires a queued combo step once cattacktimer2 is at zero. Step 2 slashes again; step
            // 3 forces jumpcount to 1 and jumps at half height (20) with the spinning slash.
            if (this.iscattackreserve)
            {
                if (this.cattacktimer2.IsZero)
                {
                    this.cattacktimer2.Start();
                    this.iscattackreserve = false;
                    switch (this.cattackcount)
                    {
                        case 2:
                            this.SetCAttack(player, this.affectplayers);
                            break;
                        case 3:
                            this.jumpcount = 1;
                            this.SetJump();
                            this.iscattack3 = true;
                            break;
                    }
                }
            }
        }
        private void SetScreenShot()
        {
            // Saves the draw screen as a JPEG named with the time down to ten-thousandths of a
            // second, and counts it.
            int handle = DX.MakeScreen(Config.WIDTH, Config.HEIGHT, 1);
            DateTime dt = DateTime.Now;
            DX.SaveDrawScreenToJPEG(0, 0, Config.WIDTH, Config.HEIGHT, Config.DIRCAP + string.Format("capture_{0}.jpg", dt.ToString(@"yyyyMMddHHmmss.ffff")));
            DX.DeleteGraph(handle);
            DataSet.SetSECapture();
            Config.ScreenShotCount++;
        }
        private void SetJump()
        {
            // Starts a jump when jumptimer is zero and fewer than 3 jumps were used. Combo jumps
            // rise at 20. A first jump while runningtimer runs rises at 26.7 and doubles the
            // cooldown to 24. Other jumps rise at 40. Combo jumps do not start camerajumptimer.
            if (jumptimer.IsZero)
            {
                if (this.jumpcount < this.jumpcountmax)
                {
                    if (this.cattackcount > 0)
                    {
                        player.velocity.y = jump / 2;
                    }
                    else
                    {
                        if (!runningtimer.IsZero && jumpcount < 1)
                        {
                            player.velocity.y = jump / 3 * 2;
                            this.isrunningjumpzero = true;
                            jumptimer.timermax = 24;
                        }
                        else
                        {
                            player.velocity.y = jump;
                            jumptimer.timermax = jumptimerdef;
                        }
                        camerajumptimer.Start();
                        this.iscamerajump = true;
                    }
                    jumptimer.Start();
                    SetEffect(player, DataSet.GetGHJump(), this.effects, 0);
                    if (jumpcount == 0)
                        DataSet.SetSEJump1();
                    else
                        DataSet.SetSEJump2();
                    jumpcount++;
                }
            }
        }

        private void SetJumpJump()
        {
            // Block jump to blockjumptarget, if there is one, it is not the current support, and a
            // jump is left. Velocity is the gap to 50 above the block's top divided by the frame
            // count: 600 across in 30 frames gives 20 per frame. Under 100 units the timer starts
            // at 14, and the gap is split over the remaining 16 frames.
            if (jumpjumptimer.IsZero)
            {
                if (!(jumpcount < jumpcountmax))
                    return;
                if (blockjumptarget == null || blockjumptarget == player.overobject)
                    return;
                jumpcount++;
                jumpjumptimer.Start();
                vjumpjumpvelocity = blockjumptarget.position;
                isjumpjumpup = (vjumpjumpvelocity.y >= player.Y);
                vjumpjumpvelocity.y = blockjumptarget.pos2.y + 50;
                vjumpjumpvelocity = DX.VSub(vjumpjumpvelocity, player.position);
                isjumpjumpshort = (DX.VSize(vjumpjumpvelocity) < 100);
                if (isjumpjumpshort)
                {
                    jumpjumptimer.Run();
                    jumpjumptimer.timer = (jumpjumptimer.timermax / 2) - 1;
                    vjumpjumpvelocity = DX.VScale(vjumpjumpvelocity, 1f / (jumpjumptimer.timermax - jumpjumptimer.timer));
                }
                else
                {
                    vjumpjumpvelocity = DX.VScale(vjumpjumpvelocity, 1f / jumpjumptimer.timermax);
                }
                SetEffect(player, DataSet.GetGHJump(), this.effects, 0);
            }
        }

        private void SetDamage(int damage)
        {
            // Player damage is ignored during event messages, with the ribbon on, or while
            // invincible. Otherwise invincibility starts, life drops, a hit is counted, the damage
            // sound plays, Imokon mode shows the number, and a shock is requested.
            if (this.iseventing)
            {
                return;
            }
            if (Config.IsRibon)
            {
                return;
            }
            if (this.nodamagetimer.IsZero)
            {
                this.nodamagetimer.Start();
                this.life -= damage;
                this.status.hit++;
                if (Config.IsImokon)
                {
                    DataSet.SetSEDamage();
                    this.SetNumericPlayer(damage);
                }
                else
                {
                    DataSet.SetSEDamage();
                }
                Common.SetShock();
            }
        }

        /// <summary>
        /// 敵にダメージを与える処理を行う
        /// </summary>
        /// <param name="target"></param>
        private void SetDamageEnemy(GameObject target, GameObject bullet)
        {
            // Damage to an enemy, obstacle or enemy shot always uses status.AttackValue. At zero
            // life the target leaves together with its children and is counted unless it is a
            // shot; otherwise its damage and invincibility timers start. Imokon mode shows the
            // number halfway to the hitting object, and sword hits wear down the weapon.
            GameObject enemy = target;
            enemy.life -= this.status.AttackValue;
            SetEffect(enemy, DataSet.GetGHGunHit(), this.effects, 0);
            if (enemy.life <= 0)
            {
                if (target.type != GameObject.objtype.bullet) this.status.shootenemy++;
                enemy.life = 0;
                enemy.SetOut(bullet);
                this.SetOutEnemyCh(enemy, bullet);
                DataSet.SetSEEnemyExit();
            }
            else
            {
                enemy.damagetimer.Start();
                DataSet.SetSEDamageEnemy();
                enemy.nodamagetimer.Start();
            }
            if (Config.IsImokon)
            {
                if (target.type != GameObject.objtype.bullet)
                    this.SetNumericEnemy(this.status.AttackValue, bullet, target);
                if (bullet.issword)
                {
                    this.status.SetWeaponDamage();
                }
            }
        }
        private void SetOutEnemyCh(GameObject target, GameObject bullet)
        {
            // Sends every descendant out with the same hitting object, depth first.
            foreach (GameObject child in target.objchildren)
            {
                child.life = 0;
                child.SetOut(bullet);
                this.SetOutEnemyCh(child, bullet);
            }
        }
        private void SetDamageEnemyCh(GameObject3D target)
        {
            // Starts the damage timer of every descendant.
            foreach (GameObject3D child in target.objchildren)
            {
                child.damagetimer.Start();
                this.SetDamageEnemyCh(child);
            }
        }

        /// <summary>
        /// 敵を追加する
        /// </summary>
        /// <param name="target"></param>
        private void SetEnemy(GameObject3D target)
        {
            // Adds an enemy and counts it in status.appearenemy.
            enemies.Add(target);
            this.status.appearenemy++;
        }
        private void SetNUmeric(string text, DX.VECTOR vpos, uint color, int timer)
        {
            // Floating number placed up to 25 units off on each axis.
            Numeric numeric = new Numeric(text, DX.VAdd(vpos, DX.VGet(DX.GetRand(50) - 25, DX.GetRand(50) - 25, DX.GetRand(50) - 25)), color, timer);
            numerics.Add(numeric);
        }
        /// <summary>
        /// 表示数値を表示する
        /// </summary>
        private void SetNumericEnemy(int value, GameObject host, GameObject target)
        {
            // Number placed at the midpoint between target and host, white, for 30 ticks.
            SetNUmeric(value.ToString(), DX.VAdd(target.position, DX.VScale(DX.VSub(host.position, target.position), 0.5f)), Config.WHITE, 30);
        }
        private void SetNumericPlayer(int value)
        {
            SetNUmeric(value.ToString(), player.position, Config.RED, 30);
        }
        /// <summary>
        /// エフェクトを表示する
        /// </summary>
        /// <param name="target"></param>
        /// <param name="grahandles"></param>
        private void SetEffect(GameObject target, int[] grahandles, List<GameObject> effects, float radian)
        {
            // Graph effect at the target's position with the given z rotation.
            GameObject effect = new Graph(target.position, grahandles);
            effect.radian.z = radian;
            effects.Add(effect);
        }
        private void SetFireWork(GameObject target)
        {
            // Common.GetRandom(5, 10) fireworks at the destroyed shot's position.
            int num = Common.GetRandom(5, 10);
            for (int i = 0; i < num; i++)
            {
                FireWork firework = new FireWork(target.position, DataSet.GetGHFireWork()[0], 10, cameranum);
                fireworks.Add(firework);
            }
        }
        /// <summary>
        /// エフェクトを表示し、targetと一緒に移動する
        /// </summary>
        /// <param name="target"></param>
        /// <param name="grahandles"></param>
        /// <param name="vadd"></param>
        private void SetEffectLink(GameObject3D target, int[] grahandles, DX.VECTOR vadd, List<GameObject> effects, float radian)
        {
            this.SetEffect(target, grahandles, effects, radian);
            effects[effects.Count - 1].position = vadd;
            effects[effects.Count - 1].poslink = target;
            effects[effects.Count - 1].issword = true;
            if ((object)target == (object)player)
            {
                effects[effects.Count - 1].radius *= 1.1f;
            }
            else
            {
                if (effects[effects.Count - 1].radius > 30)
                {
                    effects[effects.Count - 1].radius *= 0.8f;
                }
            }
        }
        private void SetEffect(GameObject3D target, int[] grahandles, bool isforceeventing, List<GameObject> effects, float radian)
        {
            this.SetEffect(target, grahandles, effects, radian);
            effects[effects.Count - 1].isforceeventing = isforceeventing;
        }

        /// <summary>
        /// 弾丸を放つ
        /// </summary>
        /// <param name="host"></param>
        /// <param name="target"></param>
        /// <param name="bullet"></param>
        private void SetBullet(GameObject3D host, GameObject target, float addx, float addy, float addradz, float power, List<GameObject> bullets, GameObject bullet, List<string[]> patterns, int sestart, int seend)
        {
            bullet.type = GameObject.objtype.bullet;
            bullet.isnocamera = true;
            bullet.isautovelocity = true;
            #region 飛ばす位置の調整
            DX.VECTOR vadd = DX.VAdd(DX.VScale(DX.VSub(host.pos6, host.pos1), 0.5f), host.pos1);
            #endregion 飛ばす位置の調整

            //サイズ反映
            #region サイズ
            DX.VECTOR vbsize = DX.VScale(host.direction, bullet.X);
            bullet.X = vbsize.x;
            bullet.Z = vbsize.z;
            #endregion サイズ

            #region 位置と指向設定
            bullet.position = DX.VAdd(bullet.position, vadd);

            bullet.patterns = patterns;
            bullet.attack = host.attack;
            if ((object)target == null)
            {
                if (!host.isright)
                {
                    addradz *= -1;
                }
                bullet.radian = DX.VAdd(host.radian, DX.VGet(0, 0, addradz));
                bullet.RefreshPositions();
                if (Common.VEmpty.Equals(bullet.direction))
                {
                    bullet.direction = DX.VNorm(DX.VAdd(DX.VScale(host.direction, addy), DX.VGet(0, -addy, 0)));
                }
                bullet.velocity = DX.VScale(bullet.direction, power);
            }
            else
            {
                bullet.objtarget = target;
                if (this.bulletenemies.Contains(target))
                {
                    this.idbullettargetlist.Add(target.idserial);
                    bullet.istargetenemy = false;
                }
                else
                {
                    this.idenemytargetlist.Add(target.idserial);
                    bullet.istargetenemy = true;
                }
                bullet.idserialobjtarget = target.idserial;
                DX.VECTOR vone = host.position;
                DX.VECTOR vtwo = target.position;
                DX.VECTOR vonediff = DX.VNorm(DX.VSub(vtwo, vone));
                DX.VECTOR onetwoaxis;
                onetwoaxis.x = 0;
                onetwoaxis.y = (-Common.GetAtan2(vonediff.z, vonediff.x)) - DX.PI_F / 2;
                if (host.isright)
                {
                    onetwoaxis.z = Common.GetAsin(vonediff.y,1);
                }
                else
                {
                    onetwoaxis.z = -Common.GetAsin(vonediff.y,1);
                }
                bullet.radian = onetwoaxis;
                bullet.RefreshPositions();
                if (Common.VEmpty.Equals(bullet.direction))
                {
                    bullet.direction = DX.VNorm(DX.VSub(target.position, DX.VAdd(host.position, DX.VGet(0, addy, 0))));
                }
                bullet.velocity = DX.VScale(bullet.direction, power);
            }
            bullet.vpower = power;
            bullet.positionpres.Clear();
            bullet.positionpres.Add(bullet.position);
            bullet.radius += 15;
            if (sestart == -1)
            {
                bullet.soundhandle = DataSet.GetSEGunHit();
            }
            else
            {
                bullet.soundhandle = seend;
            }
            bullets.Add(bullet);
            if (bullets == this.bulletenemies) this.status.appearbullet++;
            if (sestart == -1)
            {
                DataSet.SetSEGun();
            }
            else
            {
                DataSet.AddSE(sestart);
            }
            #endregion 位置と指向設定

        }
        private void SetBullet(GameObject3D host, GameObject target, float addx, float addy, float addradz, float power, List<GameObject> bullets, ModelSet modelset, List<string[]> patterns, int sestart, int seend)
        {
            GameObject3D bullet = new Model(addx, addy, 0, modelset);
            SetBullet(host, target, addx, addy, addradz, power, bullets, bullet, patterns, sestart, seend);
        }
        private void SetBullet(GameObject3D host, GameObject target, float addx, float addy, float addradz, float power, List<GameObject> bullets, int[] grahandles, List<string[]> patterns, int sestart, int seend)
        {
            GameObject bullet = new Graph(DX.VGet(addx, addy, 0), grahandles);
            SetBullet(host, target, addx, addy, addradz, power, bullets, bullet, patterns, sestart, seend);
        }
        private int[] ghblockjumpcursors = null;
        private int[] ghblockjumpcursors2 = null;
        private int idblockjumpcursor = 0;
        private void SetTargetBlockJump()
        {
            if (this.blocks.Count > 0)
            {
                float len, len2, axislen;
                float axislenresult;
                DX.VECTOR axis;
                DX.VECTOR vpleaxis;
                bool iscnangetarget = false;
                #region index
                GameObject3D block;
                if (this.blockjumptarget == null)
                {
                    block = this.blocks[0];
                }
                else
                {
                    block = this.blockjumptarget;
                }
                vpleaxis = player.direction;
                len = DX.VSize(DX.VSub(block.position, player.position));
                #endregion index
                #region axis
                foreach (GameObject3D blockfor in this.blocks)
                {
                    if (blockfor.isblockjump)
                    {
                        if (!blockfor.iscamera)
                            continue;
                        if (Common.GetAbs(blockfor.Y - player.Y) > 800)
                            continue;
                        if (blockfor == player.overobject)
                            continue;
                        axis = DX.VNorm(DX.VSub(blockfor.position, player.position));
                        axislenresult = DX.VDot(vpleaxis, axis);
                        axis.y = 0;
                        if (axislenresult<0)
                            continue;
                        len2 = DX.VSize(DX.VSub(blockfor.position, player.position));

                        if (len2 < len||!iscnangetarget)
                        {
                            len = len2;
                            block = blockfor;
                            iscnangetarget = true;
                        }
                    }
                }
                #endregion axis
                if (!iscnangetarget)
                {
                    blockjumptarget = null;
                }
                else
                {
                    if (block.iscamera)
                    {
                        if (block.isblockjump)
                        {
                            blockjumptarget = block;
                        }
                        else
                        {
                            blockjumptarget = null;
                        }
                    }
                    else
                    {
                        blockjumptarget = null;
                    }
                }
            }
        }
        /// <summary>
        /// 敵にターゲットを設定する
        /// </summary>
        private void SetTargetEnemy()
        {
            if (this.enemies.Count > 0)
            {
                float len, len2, axislen;
                float axislenresult;
                DX.VECTOR axis;
                DX.VECTOR vpleaxis;
                GameObject3D targetpre = this.enemytarget;
                bool iscantarget = false;
                bool iscnangeturocktarget = false;
                #region index
                vpleaxis = player.direction;
                axislen = float.MinValue;
                len = gunrange + 1;
                #endregion index
                #region axis
                foreach (GameObject3D enemy in this.enemies)
                {
                    enemy.RefreshCamera();
                    if (!enemy.iscamera)
                        continue;
                    if (enemy.isout)
                        continue;
                    axis = DX.VSub(enemy.position, player.position);
                    axis = DX.VNorm(axis);
                    len2 = DX.VSize(DX.VSub(enemy.position, player.position));
                    axislenresult = DX.VDot(axis, vpleaxis);
                    iscnangeturocktarget = this.idenemytargetlist.Contains(enemy.idserial);

                    bool iscnangesetenemytarget = (
                        (len2 < len && axislenresult >= 0 && !iscnangeturocktarget)
                        |
                        (axislenresult >= 0 & iscantarget)
                        |
                        axislen < 0);

                    if (axislenresult >= 0)
                    {
                        targetenum++;
                    }
                    if (iscnangesetenemytarget)
                    {
                        enemytarget = enemy;
                        len = len2;
                        axislen = axislenresult;
                        iscantarget = iscnangeturocktarget;
                    }
                }
                #endregion axis
                if (enemytarget == null)
                {
                    venemytargetscreen = Common.VEmpty;
                }
                else
                {
                    if (enemytarget.iscamera && axislen >= 0 && this.enemies.Contains(enemytarget) && !iscantarget)
                    {
                        DX.VECTOR vresulttemp = this.venemytargetscreen;
                        axis = enemytarget.position;
                        axis = DX.ConvWorldPosToScreenPos(axis);
                        if (!enemytarget.Equals(targetpre) && !enemytarget.Equals(Common.VEmpty))
                        {
                            if (vresulttemp.Equals(Common.VEmpty))
                            {
                                vresulttemp = axis;
                            }
                            vresulttemp = DX.VSub(axis, vresulttemp);
                            for (int i = 0; i < 5; i++)
                            {
                                venemytargetscreenlist.Add(DX.VScale(vresulttemp, 1 - 0.2f * i));
                            }
                        }
                        this.venemytargetscreen = axis;
                    }
                    else
                    {
                        this.venemytargetscreen = Common.VEmpty;
                        enemytarget = null;
                    }
                }
            }
            else
            {
                enemytarget = null;
                venemytargetscreen = Common.VEmpty;
            }
            if (venemytargetscreenlist.Count > 0)
            {
                if (!Config.IsImokon)
                {
                    venemytargetscreen = DX.VSub(venemytargetscreen, venemytargetscreenlist[0]);
                }
                venemytargetscreenlist.RemoveAt(0);
            }
            #region lengthtarget
            if (enemytarget == null)
                enemytargetlength = float.MaxValue;
            else
                enemytargetlength = DX.Segment_Point_MinLength(player.pos8, player.pos9, enemytarget.position);
            #endregion lengthtarget
        }

        /// <summary>
        /// 敵弾にターゲットを設定する
        /// </summary>
        private void SetTargetBullet()
        {
            if (this.bulletenemies.Count > 0)
            {
                float len, len2, axislen;
                float axislenresult;
                DX.VECTOR axis;
                DX.VECTOR vpleaxis;
                GameObject targetpre = this.bullettarget;
                bool iscantarget = false;
                bool iscnangeturocktarget = false;
                #region index
                vpleaxis = player.direction;
                axislen = float.MinValue;
                len = gunrange + 1;
                #endregion index
                #region axis
                foreach (GameObject bullet in this.bulletenemies)
                {
                    bullet.RefreshCamera();
                    if (!bullet.iscamera)
                        continue;
                    axis = DX.VSub(bullet.position, player.position);
                    axis = DX.VNorm(axis);
                    len2 = DX.VSize(DX.VSub(bullet.position, player.position));
                    axislenresult = DX.VDot(axis, vpleaxis);
                    iscnangeturocktarget = this.idbullettargetlist.Contains(bullet.idserial);
                    #region 弾丸
                    bool iscnangesetenemytarget = (
                        (len2 < len && axislenresult >= 0 && !iscnangeturocktarget)
                        |
                        (axislenresult >= 0 & iscantarget)
                        |
                        axislen < 0);

                    if (axislenresult >= 0)
                    {
                        targetbnum++;
                    }
                    if (iscnangesetenemytarget)
                    {
                        bullettarget = bullet;
                        len = len2;
                        axislen = axislenresult;
                        iscantarget = iscnangeturocktarget;
                    }
                    #endregion 弾丸
                }
                #endregion axis
                if (bullettarget == null)
                {
                    vbullettargetscreen = Common.VEmpty;
                }
                else
                {
                    if (bullettarget.iscamera && axislen >= 0 && this.bulletenemies.Contains(bullettarget) && !iscantarget)
                    {
                        DX.VECTOR vresulttemp = this.vbullettargetscreen;
                        axis = bullettarget.position;
                        axis = DX.ConvWorldPosToScreenPos(axis);
                        if (!bullettarget.Equals(targetpre) && !bullettarget.Equals(Common.VEmpty))
                        {
                            if (vresulttemp.Equals(Common.VEmpty))
                            {
                                vresulttemp = axis;
                            }
                            vresulttemp = DX.VSub(axis, vresulttemp);
                            for (int i = 0; i < 5; i++)
                            {
                                vbullettargetscreenlist.Add(DX.VScale(vresulttemp, 1 - 0.2f * i));
                            }
                        }
                        this.vbullettargetscreen = axis;
                    }
                    else
                    {
                        this.vbullettargetscreen = Common.VEmpty;
                        bullettarget = null;
                    }
                }
            }
            else
            {
                bullettarget = null;
                this.vbullettargetscreen = Common.VEmpty;
            }
            if (vbullettargetscreenlist.Count > 0)
            {
                if (!Config.IsImokon)
                {
                    vbullettargetscreen = DX.VSub(vbullettargetscreen, vbullettargetscreenlist[0]);
                }
                vbullettargetscreenlist.RemoveAt(0);
            }
            #region lengthtarget
            if (bullettarget == null)
                bullettargetlength = float.MaxValue;
            else
                bullettargetlength = DX.Segment_Point_MinLength(player.pos8, player.pos9, bullettarget.position);
            #endregion lengthtarget
        }

        private void SetRemoveEnemy(GameObject3D enemy, int id)
        {
            this.SetExp(enemy);
            if (enemy is Cube)
            {
                ((Cube)enemy).Dispose();
            }
            else
            {
                ((Model)enemy).Dispose();
            }
            enemies[id] = null;
            enemies.RemoveAt(id);
            this.idenemytargetlist.Remove(enemy.idserial);
        }

        private void SetExp(GameObject3D enemy)
        {
            if (Config.IsImokon)
            {
                Graph cube;
                DX.VECTOR vpos;
                int exp, balls;
                int corerange = 100;
                int rangewidthhalf = corerange / 2;
                float scale;
                float scalemin = 0.2f;

                exp = enemy.exp;
                balls = DX.GetRand(2) + 1;
                if (exp % balls == 0)
                {
                    exp /= balls;
                }
                else
                {
                    balls = 1;
                }

                scale = scalemin + (1f - scalemin) * ((float)exp / expperball);
                for (int i = 0; i < balls; i++)
                {
                    vpos = enemy.position;
                    vpos.x += DX.GetRand(corerange) - rangewidthhalf + 100;
                    vpos.y += DX.GetRand(corerange) - rangewidthhalf;
                    vpos.z += DX.GetRand(corerange) - rangewidthhalf + 100;
                    cube = new Graph(vpos, DataSet.GetGHExp());
                    cube.exp = exp;
                    cube.SetScale(scale);
                    cube.patterns = DataSet.GetPTNExp();
                    effects.Add(cube);
                }
            }
        }

        private void SetRemoveObs(GameObject3D obs, int id)
        {
            ((Cube)obs).Dispose();
            obstacles[id] = null;
            obstacles.RemoveAt(id);
        }

        private void SetRemoveEBullet(GameObject bullet, int id, bool isnotdipose)
        {
            if (!isnotdipose)
            {
                if (bullet is Graph)
                {
                    ((Graph)bullet).Dispose();
                }
                else
                {
                    ((Model)bullet).Dispose();
                }
            }
            bulletenemies[id] = null;
            bulletenemies.RemoveAt(id);
            this.idbullettargetlist.Remove(bullet.idserial);
        }

        private void SetRemovePBullet(GameObject bullet, int id)
        {
            if (bullet is Graph)
            {
                ((Graph)bullet).Dispose();
            }
            else
            {
                ((Model)bullet).Dispose();
            }
            this.bulletplayers[id] = null;
            bulletplayers.RemoveAt(id);
            if (bullet.istargetenemy)
                this.idenemytargetlist.Remove(bullet.idserialobjtarget);
            else
                this.idbullettargetlist.Remove(bullet.idserialobjtarget);
        }

        /// <summary>
        /// メッセージを起動する
        /// </summary>
        private void SetMessage(string filename)
        {
            if (isskipmessage)
                return;
            this.status.SetVisible(false);
            this.SetWait();
            Message.SetMessageFile(filename);
        }
        private void SetWait()
        {
            this.SetWait(50);
        }
        private void SetWait(int wait)
        {
            waittimer.timermax = wait;
            waittimer.Start();
        }
        private void Reset()
        {
            DX.SetTextureAddressModeUV(DX.DX_TEXADDRESS_CLAMP, DX.DX_TEXADDRESS_CLAMP);
        }

        #endregion 特殊処理

        #region セーブ
        private void SaveData()
        {
            int i;
            string file = Config.DIRSAVE + "_savedata" + Config.IdSaveData.ToString() + ".txt";
            if (File.Exists(file))
            {
                File.Copy(file, file + ".bak", true);
            }
            StreamWriter sw = new StreamWriter(Config.DIRSAVE + "_savedata" + Config.IdSaveData.ToString() + ".txt", false, Encoding.UTF8);
            i = 0;
            sw.WriteLine(saveparams[i++] + "=" + DataSet.mapfilename);
            sw.WriteLine(saveparams[i++] + "=" + life);
            sw.WriteLine(saveparams[i++] + "=" + magic);
            sw.WriteLine(saveparams[i++] + "=" + this.status.Seed);
            sw.WriteLine(saveparams[i++] + "=" + Config.IsForceTStop.ToString());
            sw.WriteLine(saveparams[i++] + "=" + Config.IdPlayer);
            sw.WriteLine(saveparams[i++] + "=" + this.totaltime);
            sw.WriteLine(saveparams[i++] + "=" + DataSet.playername);
            sw.WriteLine(saveparams[i++] + "=" + DataSet.mapname);
            sw.WriteLine(saveparams[i++] + "=" + DataSet.floorname);
            sw.WriteLine(saveparams[i++] + "=" + DataSet.mapcontext);
            sw.WriteLine(saveparams[i++] + "=" + Config.IsMami.ToString());
            sw.Close();
            savedtimer.Start();
        }
        #endregion セーブ

        #region ロード
        private void SetData(Data data)
        {
            Config.IdSaveData = data.id;
            DataSet.mapfilename = DataSet.mapfilenamepre = data.mapfilename;
            this.status = data.status;
            Config.IsForceTStop = data.istimestop;
            Config.IdPlayer = data.idplayer;
            Config.IsMami = data.ismami;
            if (Config.IsContinue)
            {
                this.totaltime = data.totaltime;
            }
            DataSet.playername = data.playername;
            DataSet.mapname = data.mapname1;
            DataSet.floorname = data.mapname2;
        }
        private void SetStatusGra(Status status, int idplayer, bool ismami)
        {
            if (Config.IsImokon)
            {
                status.SetGra(DataSet.GetGHLifeIM(), DataSet.GetGHMagic(), DataSet.GetGHSeed(), DataSet.GetGHRecord());
            }
            else
            {
                if (ismami)
                {
                    status.SetGra(DataSet.GetGHLifeM(), DataSet.GetGHMagicM(), DataSet.GetGHSeed(), DataSet.GetGHRecord());
                }
                else
                {
                    switch (idplayer)
                    {
                        case 1:
                            status.SetGra(DataSet.GetGHLifeR(), DataSet.GetGHMagic(), DataSet.GetGHSeed(), DataSet.GetGHRecord());
                            break;
                        default:
                            status.SetGra(DataSet.GetGHLife(), DataSet.GetGHMagic(), DataSet.GetGHSeed(), DataSet.GetGHRecord());
                            break;
                    }
                }
            }
        }
        private Data LoadData(int idsavedata)
        {
            Data data;
            char[] spliter = new char[] { '=' };
            string filepath;
            filepath = Config.GetSaveFilePath(idsavedata);
            data = new Data();
            data.id = idsavedata;
            if (!File.Exists(filepath))
            {
                return data;
            }
            StreamReader sr = new StreamReader(filepath, Encoding.UTF8);
            data.status = new Status(1, 8, 1, 1000);
            string[] strs;
            while (!sr.EndOfStream)
            {
                strs = sr.ReadLine().Split(spliter);

                #region 保存データ
                switch (strs[0])
                {
                    case "map":
                        data.mapfilename = strs[1];
                        ResetStatus();
                        break;
                    case "life":
                        data.life = int.Parse(strs[1]);
                        break;
                    case "magic":
                        data.magic = int.Parse(strs[1]);
                        break;
                    case "seed":
                        data.seed = int.Parse(strs[1]);
                        break;
                    case "tstop":
                        data.istimestop = bool.Parse(strs[1]);
                        break;
                    case "idplayer":
                        data.idplayer = int.Parse(strs[1]);
                        break;
                    case "totaltime":
                        data.totaltime = ulong.Parse(strs[1]);
                        break;

                    case "playername":
                        data.playername = strs[1];
                        break;
                    case "mapname1":
                        data.mapname1 = strs[1];
                        break;
                    case "mapname2":
                        data.mapname2 = strs[1];
                        break;
                    case "context":
                        data.context = strs[1];
                        break;
                    case "ext":
                        data.ismami = bool.Parse(strs[1]);
                        break;
                }
                #endregion 保存データ
            }
            sr.Close();
            Common.GetTime(data.totaltime, ref data.hours, ref data.minutes, ref data.seconds);
            SetStatusGra(data.status, data.idplayer, data.ismami);
            data.status.SetMapFloorName(data.mapfilename, data.mapname1, data.mapname2);
            return data;
        }
        #endregion ロード

        #region マップ生成
        private void SetMapObject(string[] strs)
        {
            #region 基本
            GameObject3D target;
            GameObject3D parent;
            int i;
            int num;
            float x, y, z, ww, hh, dd;
            float radx, rady, radz;
            float f1;
            int[][] grahandles;
            int grahandle;
            bool isalpha;
            bool isnotdepthmask;
            bool islinksize;
            string name;
            GameObject3D.Surface linksurface;
            #endregion 基本
            switch (strs[0])
            {
                case "s":
                    SetMessage(strs[1]);
                    break;
                case "c":
                    status.SetClearCondition(strs[1]);
                    break;
                case "music":
                    DataSet.musichandle = DataSet.GetSound(int.Parse(strs[1]));
                    break;
                case "g":
                    backs.Add(new Graph(DX.VGet(float.Parse(strs[2]), float.Parse(strs[3]), 0), DataSet.GetGraph(int.Parse(strs[1]))));
                    break;
                case "n":
                    status.SetMapFloorName(DataSet.mapfilename, strs[1], strs[2]);
                    break;
                case "r":
                    Config.IsRain = true;
                    break;
                case "y":
                    this.iscamerafixedy = true;
                    this.camerafixedy = int.Parse(strs[1]);
                    break;
                case "cameralength":
                    this.SetCameraParam(Config.CAMERALENGTH * float.Parse(strs[1]), 3000, 7500);
                    this.RefreshCameraParam();
                    break;
                case "shift":
                    Config.IsForceTStop = strs[1] == "t";
                    break;
                case "p":
                case "player":
                    i = 1;
                    if (this.issetplayer)
                    {
                        x = this.vsetplayer.x;
                        y = this.vsetplayer.y;
                        z = this.vsetplayer.z;
                        if (setplayeridoverblock != -1)
                        {
                            player.overobject = blocks[setplayeridoverblock];
                            this.issetplayer = false;
                            this.setplayeridoverblock = -1;
                        }
                        i += 3;
                    }
                    else
                    {
                        x = float.Parse(strs[i++]);
                        y = float.Parse(strs[i++]);
                        z = float.Parse(strs[i++]);
                    }
                    player.position = DX.VGet(x, y, z);
                    player.isgravity = true;
                    if (strs[i] != "n")
                    {
                        num = int.Parse(strs[i]);
                        if (num < 0)
                        {
                            num = blocks.Count + num;
                        }
                        parent = blocks[num];
                        player.SetLinkBox(parent, GameObject3D.Surface.top, false, false, false, false, false);
                    }
                    break;
                case "phide":
                    player.ishide = strs[1] == "1";
                    break;
                case "pright":
                    player.isright = strs[1] == "1";
                    break;

                case "lockon":
                    Config.IsNoLockOn = strs[1] != "1";
                    break;
                #region エネミー
                case "Enemy":
                    {
                        int abl;
                        int enemydatanum = 10;
                        int.TryParse(strs[enemydatanum - 1], out abl);
                        if (!(abl > 0))
                        {
                            abl = 1;
                        }
                        for (float j = 0; j < abl; j++)
                        {
                            i = 1;
                            x = Common.GetCalc(strs[i++], j);
                            y = Common.GetCalc(strs[i++], j);
                            z = Common.GetCalc(strs[i++], j);
                            num = int.Parse(strs[i++]);
                            target = new Model(x, y, z, DataSet.GetModel(num));
                            target.radian.y = DX.PI_F / 2;
                            if (strs[i] == "n")
                            {
                                parent = null;
                            }
                            else
                            {
                                if (int.TryParse(strs[i], out num))
                                {
                                    if (num < 0)
                                    {
                                        num = blocks.Count + num;
                                    }
                                    parent = blocks[num];
                                }
                                else
                                {
                                    parent = this.GetBlock(strs[i]);
                                }
                            }
                            isnotdepthmask = false;
                            i++;
                            if ((object)parent != null)
                            {
                                target.SetLinkBox(parent, GameObject3D.Surface.top, false, false, false, false, false);
                            }
                            this.SetPattern(target, strs[i++]);
                            target.radian.y = DX.PI_F / 2;
                            target.life = target.lifemax = int.Parse(strs[i++]);
                            name = strs[i++];
                            target.name = name;
                            target.ischara = true;
                            this.SetEnemy(target);
                            if (target.name == "boss")
                            {
                                boss = target;
                            }
                        }
                    }
                    break;
                    #endregion エネミー
                #region 動くブロック
                case "aevent":
                    i = 1;
                    target = new Cube(
                        DX.VGet(0, 0, 0), DX.VGet(1, 1, 1), DX.VGet(0, 0, 0), DataSet.GetGraphCube(0),
                        false);
                    target.eventvalue = strs[i++];
                    target.ishide = strs[i++] == "t";

                    name = strs[i++];
                    target.name = name;
                    this.autoevents.Add(target);
                    break;
                case "enemy":
                case "v":
                {
                    int basenum;
                    int cubenum = 0;
                    if (strs[0][0] == 'e')
                    {
                        basenum = 15;
                        if (strs.Length < basenum || strs[strs.Length - 1] == "")
                        {
                            string[] strsbuf = new string[15];
                            cubenum = int.Parse(strs[4]);
                            string[] strsf = DataSet.GetEnemyData(cubenum);
                            strsbuf[0] = strs[0];
                            strsbuf[1] = strs[1];
                            strsbuf[2] = strs[2];
                            strsbuf[3] = strs[3];
                            strsbuf[4] = strsf[2];
                            strsbuf[5] = strsf[3];
                            strsbuf[6] = strsf[4];
                            strsbuf[7] = strsf[5];
                            strsbuf[8] = strs[5];
                            strsbuf[9] = strsf[6];
                            strsbuf[10] = strsf[7];
                            strsbuf[11] = strs[6];
                            strsbuf[12] = strs[7];
                            strsbuf[13] = strs[8];
                            strsbuf[14] = strs[9];
                            strs = strsbuf;
                        }
                    }
                    else
                    {
                        basenum = 14;
                    }
                    int abl;
                    int.TryParse(strs[basenum - 1], out abl);
                    if (!(abl > 0))
                    {
                        abl = 1;
                    }
                    for (float j = 0; j < abl; j++)
                    {
                        i = 1;
                        x = Common.GetCalc(strs[i++], j);
                        y = Common.GetCalc(strs[i++], j);
                        z = Common.GetCalc(strs[i++], j);
                        ww = Common.GetCalc(strs[i++], j);
                        hh = Common.GetCalc(strs[i++], j);
                        dd = Common.GetCalc(strs[i++], j);
                        radx = 0;
                        rady = 0;
                        radz = 0;
                        if (strs[i].Contains("i"))
                        {
                            islinksize = !strs[i].Contains("n");
                            grahandles = DataSet.GetGraphCubeImage(strs[i++]);
                        }
                        else
                        {
                            grahandles = DataSet.GetGraphCube(int.Parse(strs[i++]));
                            islinksize = false;
                        }
                        if (strs[i] == "n")
                        {
                            parent = null;
                        }
                        else
                        {
                            num = (int)Common.GetCalc(strs[i], j);
                            if (num < 0)
                            {
                                num = blocks.Count + num;
                            }
                            parent = blocks[num];
                        }
                        isnotdepthmask = false;
                        i++;
                        target = new Cube(
                            DX.VGet(x, y, z),
                            DX.VGet(ww, hh, dd),
                            DX.VGet(radx, rady, radz),
                            islinksize, grahandles, strs[7] != "i0");
                        target.isanime = true;
                        ((Box)target).idgraphdata = strs[7];
                        this.SetPattern(target, strs[i++]);
                        if (strs[0][0] == 'e')
                        {
                            target.isgravity = true;
                        }
                        foreach (string strtemp in target.patterns[0])
                        {
                            if (strtemp.Contains("g0"))
                            {
                                target.isgravity = false;
                            }
                            if(strtemp.Contains("lp"))
                            {
                                target.islinkparent = true;
                            }
                        }
                    
                        if ((object)parent != null)
                        {
                            target.SetLinkBox(parent, GameObject3D.Surface.top, false, false, false, false, false);
                        }
                        if (strs[7] != "i0")
                        {
                            target.radian.y = DX.PI_F / 2;
                        }
                        #region ブロック類
                        switch (strs[0][0])
                        {
                            case 'e':
                                string[] lifeandmon = strs[i++].Split('|');
                                target.life = target.lifemax = int.Parse(lifeandmon[0]);
                                ((Box)target).idenemydata = cubenum;
                                if (lifeandmon.Length > 1)
                                {
                                    target.exp = int.Parse(lifeandmon[1]);
                                }
                                target.isdetectnodamage = Config.IsImokon;
                                if (strs[i] == "n")
                                {
                                    i++;
                                }
                                else
                                {
                                    num = (int)Common.GetCalc(strs[i++], j);
                                    if (num < 0)
                                    {
                                        num = this.enemies.Count + num;
                                    }
                                    target.SetObjParent(this.enemies[num]);
                                }
                                target.ishide = strs[i++] == "t";
                                name = strs[i++];
                                target.name = name;
                                this.SetEnemy(target);
                                if(target.name == "boss")
                                {
                                    boss = target;
                                }

                                break;
                            case 'v':
                                target.isgravity = false;
                                target.eventvalue = strs[i++];
                                if (target.eventvalue.Contains("m|"))
                                {
                                    status.appearitem++;
                                }
                                target.ishide = strs[i++] == "t";
                                target.isnotevent = strs[i++] == "t";

                                name = strs[i++];
                                target.name = name;
                                target.isrightpre = target.isright = false;
                                this.events.Add(target);
                                break;
                        }
                        #endregion ブロック類
                    }
                    break;
                }
                #endregion 動くブロック
                #region 壁
                case "block":
                case "blockj":
                case "deco":
                case "dbco":
                case "obs":
                    {
                        if ((strs[0][0] == 'o'))
                        {
                            i = 20;
                        }
                        else
                        {
                            i = 19;
                        }
                        int j;
                        int.TryParse(strs[i - 1], out j);
                        if (j <= 0)
                        {
                            j = 1;
                        }
                        for (float k = 0; k < j; k++)
                        {
                            i = 1;
                            x = Common.GetCalc(strs[i++], k);
                            y = Common.GetCalc(strs[i++], k);
                            z = Common.GetCalc(strs[i++], k);
                            ww = Common.GetCalc(strs[i++], k);
                            hh = Common.GetCalc(strs[i++], k);
                            dd = Common.GetCalc(strs[i++], k);
                            if (strs[i][0] == 'r')
                            {
                                strs[i] = strs[i].Replace("r", "");
                                radx = Common.GetCalc(strs[i++], k);
                                strs[i] = strs[i].Replace("r", "");
                                rady = Common.GetCalc(strs[i++], k);
                                strs[i] = strs[i].Replace("r", "");
                                radz = Common.GetCalc(strs[i++], k);
                            }
                            else
                            {
                                radx = Common.GetRadian(Common.GetCalc(strs[i++], k));
                                rady = Common.GetRadian(Common.GetCalc(strs[i++], k));
                                radz = Common.GetRadian(Common.GetCalc(strs[i++], k));
                            }
                            grahandle = int.Parse(strs[i++]);
                            if (strs[0][0] == 'b')
                            {
                                grahandles = DataSet.GetGraphCube(grahandle);
                            }
                            else
                            {
                                if (strs[0][1] == 'b')
                                {
                                    grahandles = DataSet.GetGraphCube(grahandle);
                                }
                                else
                                {
                                    grahandles = new int[1][];
                                    grahandles[0] = DataSet.GetGraph(grahandle);
                                }
                            }
                            isalpha = (strs[i++] == "t");
                            isnotdepthmask = (strs[i++] == "t");
                            if (strs[i] == "n")
                            {
                                parent = null;
                            }
                            else
                            {
                                num = (int)Common.GetCalc(strs[i], k);
                                if (num < 0)
                                {
                                    num = this.blocks.Count + num;
                                }
                                parent = this.blocks[num];
                            }
                            i++;
                            #region リンク面
                            switch (strs[i++])
                            {
                                case "left":
                                    linksurface = GameObject3D.Surface.left;
                                    break;
                                case "right":
                                    linksurface = GameObject3D.Surface.right;
                                    break;
                                case "back":
                                    linksurface = GameObject3D.Surface.back;
                                    break;
                                default:
                                    linksurface = GameObject3D.Surface.top;
                                    break;
                            }
                            #endregion リンク面
                            islinksize = strs[i++] == "t";

                            switch (strs[0][0])
                            {
                                case 'b':
                                    #region ブロック
                                    target = new Cube(DX.VGet(x, y, z), DX.VGet(ww, hh, dd), DX.VGet(radx, rady, radz), grahandles, isalpha, isnotdepthmask);
                                    target.idgraphdata = grahandle.ToString();
                                    this.SetPattern(target, strs[i++]);
                                    name = strs[i++];
                                    if (j > 1)
                                    {
                                        name = name + k;
                                    }
                                    target.name = name;
                                    blocknames.Add(name);
                                    if (parent != null)
                                    {
                                        f1 = Common.GetCalc(strs[i++], k);
                                        target.SetLinkBox(parent, linksurface, islinksize, false, false, false, false);
                                    }
                                    target.isblockjump = strs[0] == "blockj";
                                    target.isnodetect = grahandle == -1;
                                    blocks.Add(target);
                                    #endregion ブロック
                                    break;
                                case 'o':
                                    #region 障害物
                                    target = new Cube(DX.VGet(x, y, z), DX.VGet(ww, hh, dd), DX.VGet(radx, rady, radz), grahandles, isalpha, isnotdepthmask);
                                    target.idgraphdata = grahandle.ToString();
                                    target.isgravity = true;
                                    target.isobs = true;
                                    this.SetPattern(target, strs[i++]);
                                    target.life = target.lifemax = int.Parse(strs[i++]);
                                    name = strs[i++];
                                    target.name = name;
                                    if (parent != null)
                                    {
                                        f1 = Common.GetCalc(strs[i++], k);
                                        target.SetLinkBox(parent, linksurface, islinksize, false, false, false, false);
                                    }
                                    obstacles.Add(target);
                                    #endregion 障害物
                                    break;
                                case 'd':
                                    #region 飾り
                                    if (strs[0][1] == 'b')
                                        target = new Cube(DX.VGet(x, y, z), DX.VGet(ww, hh, dd), DX.VGet(radx, rady, radz), grahandles, isalpha, isnotdepthmask);
                                    else
                                        target = new Plane(DX.VGet(x, y, z), DX.VGet(ww, hh, dd), DX.VGet(radx, rady, radz), grahandles[0], isalpha, isnotdepthmask);

                                    target.idgraphdata = grahandle.ToString();
                                    this.SetPattern(target, strs[i++]);
                                    name = strs[i++];
                                    target.name = name;
                                    if (parent != null)
                                    {
                                        f1 = Common.GetCalc(strs[i++], k);
                                        target.SetLinkBox(parent, linksurface, islinksize, false, false, false, false);
                                    }
                                    decos.Add(target);
                                    #endregion 飾り
                                    break;
                            }
                        }
                    }
                    break;
                    #endregion 壁
                default:
                    this.SetEvent(strs);
                    break;
            }
        }
        #endregion マップ生成
    }
}

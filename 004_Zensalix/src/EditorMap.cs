/*
 * Runs an interactive map editor that splits the window into four quarter-size off-screen views: a
 * 3D camera view plus front, side and top-down 2D projections of the same objects. Run drives one
 * frame in this order: RunPre maps the mouse to a view and snaps it to the grid, RunInput handles
 * keys and mouse and also clears and re-grids every view, the Draw methods render objects, rulers
 * and selections, Draw composes the quarters on the back buffer, and RunAfter flips the frame and
 * handles save, help and exit. Each object is wrapped in an SCobject that holds its face corners
 * for every view, already scaled to pixels, and these corners must be refreshed whenever the
 * object moves. The 3D camera and the three view origins in vmstart always move together, so all
 * views scroll in step. SetObjects must be called before Run, because drawing walks the lists it
 * supplies, and Dispose restores the window size and frees the view screens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DxLibDLL;

namespace Zensalix {
    public class EditorMap {
        /// <summary>
        /// Identifies one of the four views. Its numeric value is also the index into schandle,
        /// scpos, sctitles, sccolors, vmstart and each SCobject's vscreens, so the member order
        /// must stay space, front, side, top to match the quarter layout chosen in GetCursorSurf.
        /// </summary>
        private enum edsurface {
            space, front, side, top
        }

        /// <summary>
        /// Kind of object being placed or picked. Position i pairs with commandtitles[i] and
        /// editkeys[i]. The member names double as the type strings written by SaveData and matched
        /// in SetObject and Draw2DBox, so renaming or reordering a member changes both the file
        /// format and the key bindings.
        /// </summary>
        public enum objtype {
            block, enemy, Enemy, v, deco, dbco, obs, player
        }

        /// <summary>
        /// Current edit mode. It decides what a new rectangle becomes in SetAdd3DObject and,
        /// through IsDetectSCobject, which objects can be picked at all.
        /// </summary>
        private objtype editmode = objtype.block;

        /// <summary>
        /// Labels for the mode bar drawn by DrawHelp, in objtype order.
        /// </summary>
        private string[] commandtitles = { "B:壁", "T:敵1", "M:敵2", "V:イ", "D:景1", "C:景2", "O:障", "P:自" };

        /// <summary>
        /// Key for each mode, in objtype order. RunInput casts the index of the first held key
        /// straight to objtype.
        /// </summary>
        private int[] editkeys = {
            DX.KEY_INPUT_B,
            DX.KEY_INPUT_T,
            DX.KEY_INPUT_M,
            DX.KEY_INPUT_V,
            DX.KEY_INPUT_D,
            DX.KEY_INPUT_C,
            DX.KEY_INPUT_O,
            DX.KEY_INPUT_P,
        };

        /// <summary>
        /// Drag offset in grid-snapped pixels from the press point to the cursor. The y component
        /// is negated because screen y grows downward while world y grows upward, so dragging from
        /// (40,60) to (70,40) gives (30,20), meaning right and up.
        /// </summary>
        private DX.VECTOR vselectdistance {
            get {
                DX.VECTOR v = DX.VSub(vselectcurrent, vselectstart);
                v.y *= -1;
                return v;
            }
        }
        private DX.VECTOR vselectmoved {
            get {
                return DX.VAdd(vselectdistance, vselectstart);
            }
        }

        /// <summary>
        /// True while an existing object is picked.
        /// </summary>
        private bool isselect {
            get {
                return selectscobj != null;
            }
        }
        /// <summary>
        /// True from the press on a picked object until its release. During that time a working
        /// copy's corners follow the drag as a preview.
        /// </summary>
        private bool isselectmoving {
            get {
                return selectscobjmoving != null;
            }
        }

        /// <summary>
        /// True while an object is picked or a new rectangle is being dragged out. It gates the
        /// release handling and the selection drawing.
        /// </summary>
        private bool IsEdit {
            get {
                return isselect || isdraw;
            }
        }

        /// <summary>
        /// Pixels per world unit. One grid square of mcell pixels stands for cell world units, so
        /// 10 / 100 gives 0.1, and a 100-unit block is drawn 10 pixels wide.
        /// </summary>
        private float scale {
            get {
                return mcell / cell;
            }
        }

        /// <summary>
        /// Camera eye and target for the 3D view. SetMove shifts them together with the 2D view
        /// origins.
        /// </summary>
        private DX.VECTOR vcamera;
        private DX.VECTOR vcameratarrget;

        /// <summary>
        /// World units per frame that the arrow keys scroll the camera when Ctrl is up.
        /// </summary>
        private float move = 50;
        /// <summary>
        /// World size of one grid cell. It is also the per-frame step while Ctrl is held, the snap
        /// size for vselect2d and the minimum side of a new object.
        /// </summary>
        private float cell = 100;
        /// <summary>
        /// On-screen size of one grid cell, in pixels.
        /// </summary>
        private float mcell = 10;

        /// <summary>
        /// Scene lists shared by reference with the caller of SetObjects, so objects added or
        /// removed here change the caller's lists too. obstacles is created by the editor itself in
        /// the constructor.
        /// </summary>
        private GameObject3D player;
        private List<GameObject3D> enemies, blocks, obstacles, events, decos;
        private List<Graph> backs;

        /// <summary>
        /// One entry per editable object, in the order added. Later entries are drawn over earlier
        /// ones and win when several lie under the cursor.
        /// </summary>
        private List<SCobject> scobjects;
        /// <summary>
        /// Index of the picked entry. On release it is reused as the slot where the moved copy
        /// replaces the original.
        /// </summary>
        private int idselectscobj;
        private SCobject selectscobj;
        /// <summary>
        /// Copy of selectscobj that shares its obj but owns separate corner arrays. This lets the
        /// drag preview move without touching the real entry until release.
        /// </summary>
        private SCobject selectscobjmoving;

        /// <summary>
        /// The drag start in view-axis world units, plus the drag start and the current cursor in
        /// snapped pixels within the hovered quarter.
        /// </summary>
        private DX.VECTOR vselect2dstart, vselectstart, vselectcurrent;

        /// <summary>
        /// True while a new object rectangle is being dragged out from vselect2dstart.
        /// </summary>
        private bool isdraw = false;

        /// <summary>
        /// Mirrors the left Ctrl key. While it is down, the arrows move the picked object instead
        /// of the camera and the selection colours swap.
        /// </summary>
        private bool isctrl = false;
        /// <summary>
        /// Left button state this frame and the last one; their difference marks the press and
        /// release edges.
        /// </summary>
        private bool isclick = false;
        private bool isclickpre = false;

        /// <summary>
        /// Each timer gates one action: the action runs only when the timer reports IsZero, and
        /// then it calls Start.
        /// </summary>
        private Timer keytimer = new Timer(20);
        private Timer selecttimer = new Timer(20);
        private Timer savetimer = new Timer(20);

        /// <summary>
        /// Off-screen render target for each view, with its position on the window, its title and
        /// its title tab colour, all indexed by edsurface.
        /// </summary>
        private int[] schandle;
        private DX.VECTOR[] scpos;
        private string[] sctitles;
        private uint[] sccolors;
        /// <summary>
        /// Config size when the editor was built; Dispose puts it back.
        /// </summary>
        private int widthpre, heightpre;

        /// <summary>
        /// Where a new object begins on the axis the hovered view looks along (-cell), and its
        /// extent along that axis (2 × cell).
        /// </summary>
        private float selectstart2Dz;
        private float selectdepth;

        /// <summary>
        /// Size in pixels of each quarter view, half the window in each direction.
        /// </summary>
        private int mwidth, mheight;
        /// <summary>
        /// World position shown at the bottom-left corner of each 2D view, stored in world axes;
        /// index 0 is unused. The 2D code swaps components so that the view's horizontal and
        /// vertical axes come first.
        /// </summary>
        private DX.VECTOR[] vmstart;
        /// <summary>
        /// The cursor in pixels local to its quarter, and the same point as world units in the
        /// view's axes, snapped to cell.
        /// </summary>
        private DX.VECTOR vmouse, vselect2d;
        /// <summary>
        /// Quarter currently under the mouse.
        /// </summary>
        private edsurface surfmouse;

        /// <summary>
        /// Mouse position on the whole window, which DrawSelects nudges to place the coordinate
        /// label, and the grid column and row under the cursor.
        /// </summary>
        private int mousex, mousey;
        private int selectidx, selectidy;

        /// <summary>
        /// Whether DrawHelp draws the mode bar; the H key toggles it.
        /// </summary>
        private bool ishelp = false;

        /// <summary>
        /// Sets up the four quarter views and centres each 2D view's origin on the camera. For the
        /// front view, the bottom-left corner sits half a view width and half a view height below
        /// and left of the camera, converted to world units by dividing by scale: with mwidth 640
        /// that is 640 / 0.1 / 2 = 3200 units left of vcamera.x. The side and top views do the same
        /// on their own axes, taking z from the camera target.
        /// </summary>
        public EditorMap() {
            scobjects = new List<SCobject>();
            obstacles = new List<GameObject3D>();
            widthpre = Config.WIDTH;
            heightpre = Config.HEIGHT;
            schandle = new int[4];
            mwidth = Config.WIDTH / 2;
            mheight = Config.HEIGHT / 2;
            scpos = new DX.VECTOR[] {
                DX.VGet(0, 0, 0),
                DX.VGet(mwidth, 0, 0),
                DX.VGet(mwidth, mheight, 0),
                DX.VGet(0, mheight, 0)
            };
            sccolors = new uint[4];
            sccolors[0] = Config.BLACK;
            sccolors[1] = Config.RED;
            sccolors[2] = Config.GREEN;
            sccolors[3] = Config.BLUE;

            sctitles = new string[4];
            sctitles[0] = "[3D]ゲーム空間";
            sctitles[1] = "[2D]正面";
            sctitles[2] = "[2D]横";
            sctitles[3] = "[2D]見下ろし";

            // Each quarter gets its own render target of quarter size; Dispose deletes them.
            for(int i = 0; i < schandle.Length; i++) {
                schandle[i]  = DX.MakeScreen(mwidth, mheight);
            }

            vcamera = DX.VGet(0, 270, -2400);
            vcameratarrget = DX.VGet(0, vcamera.y, 0);

            vmstart = new DX.VECTOR[4];
            vmstart[0] = Common.VEmpty;
            vmstart[1] = DX.VGet(vcamera.x - mwidth / scale / 2, vcamera.y - mheight / scale / 2, 0);
            vmstart[2] = DX.VGet(0, vcamera.y - mheight / scale / 2, vcameratarrget.z - mwidth / scale / 2);
            vmstart[3] = DX.VGet(vcamera.x - mwidth / scale / 2, 0, vcameratarrget.z - mheight / scale / 2);

            selectdepth = cell * 2;
            selectstart2Dz = -cell;

            ishelp = true;

            editmode = objtype.block;

            DX.WaitTimer(120);
        }
        /// <summary>
        /// Scrolls the whole editor. The eye, the target and the three 2D origins get the same
        /// offset, so all four views keep showing the same region.
        /// </summary>
        private void SetMove(DX.VECTOR v) {
            SetMove(v.x, v.y, v.z);
        }
        private void SetMove(float movex, float movey, float movez) {
            DX.VECTOR v = DX.VGet(movex, movey, movez);
            vcamera = DX.VAdd(vcamera, v);
            vcameratarrget = DX.VAdd(vcameratarrget, v);

            vmstart[1] = DX.VAdd(vmstart[1], v);
            vmstart[2] = DX.VAdd(vmstart[2], v);
            vmstart[3] = DX.VAdd(vmstart[3], v);
        }
        /// <summary>
        /// Maps a 2D drag in view axes onto world axes: front keeps x and y, side puts the
        /// horizontal part on z, and top puts the vertical part on z. For the space view no case
        /// matches, so nothing moves.
        /// </summary>
        private void SetMoveObject(DX.VECTOR vadd, edsurface surf) {
            switch (surf) {
                case edsurface.front:
                    SetMoveObject(vadd.x, vadd.y, 0);
                    break;
                case edsurface.side:
                    SetMoveObject(0, vadd.y, vadd.x);
                    break;
                case edsurface.top:
                    SetMoveObject(vadd.x, 0, vadd.y);
                    break;
            }
            
        }
        private void SetMoveObject(DX.VECTOR vadd) {
            SetMoveObject(vadd.x, vadd.y, vadd.z);
        }
        /// <summary>
        /// Moves the picked object in world units and does nothing if none is picked. After the
        /// position changes, the derived corners are rebuilt, and so are the vertices for a Cube or
        /// Plane. SetRefreshObject then recomputes the 2D corners so hit tests and boxes follow the
        /// object.
        /// </summary>
        private void SetMoveObject(float movex, float movey, float movez) {
            if (!isselect) {
                return;
            }

            DX.VECTOR v = DX.VGet(movex, movey, movez);
            selectscobj.obj.position = DX.VAdd(selectscobj.obj.position, v);
            selectscobj.obj.RefreshPositions();
            if(selectscobj.obj is Cube) {
                ((Cube)selectscobj.obj).RefreshVertex();
            } else if(selectscobj.obj is Plane) {
                ((Plane)selectscobj.obj).RefreshVertex();
            }
            SetRefreshObject(selectscobj);
        }
        /// <summary>
        /// Targets the 3D view and sets the camera right after choosing that screen, so 3D draws
        /// use the editor camera.
        /// </summary>
        private void SetSpaceScreen() {
            DX.SetDrawScreen(schandle[0]);
            DX.SetCameraPositionAndTarget_UpVecY(vcamera, vcameratarrget);
        }
        /// <summary>
        /// Snaps a point to a grid of size cell, then adds the padding offsets. For positive x it
        /// rounds down (23 → 20, 30 → 30); for zero or negative x it moves a full cell further left
        /// (-23 → -30, -30 → -40, 0 → -10). For positive y it goes to the next multiple strictly
        /// above (23 → 30, 30 → 40); for negative y it goes toward zero (-23 → -20). z is always 0.
        /// </summary>
        private DX.VECTOR GetCellPosition(float px, float py, float addx, float addy, float cell) {
            DX.VECTOR vr = Common.VEmpty;
            vr.x = (px > 0) ? px - px % cell : px - (cell - Common.GetAbs(px) % cell);
            vr.y = (py > 0) ? py + (cell - Common.GetAbs(py) % cell) : py + Common.GetAbs(py) % cell;
            vr.z = 0;
            vr.x += addx;
            vr.y += addy;
            return vr;
        }
        /// <summary>
        /// Samples the mouse once per frame for RunInput and the draw methods to read. It finds the
        /// hovered quarter and the local pixel point, converts that point to world units in the
        /// view's axes snapped to cell, and works out the grid cell index under it.
        /// </summary>
        private void RunPre() {
            DX.GetMousePoint(out mousex, out mousey);
            GetCursorSurf(out vmouse, out surfmouse);
            vselect2d = GetDrawTo2DVector(vmouse, surfmouse);
            vselect2d = GetCellPosition(vselect2d.x, vselect2d.y, 0, 0, cell);
            GetMapDrawToID(vmouse, out selectidx, out selectidy, surfmouse);
        }
        /// <summary>
        /// Handles keyboard and mouse for one frame, and also clears every view and draws its grid,
        /// so it must run before the other draw steps. Left-button handling works on edges. A press
        /// either starts dragging a picked object or starts a new rectangle; the release either
        /// commits the move or creates the object.
        /// </summary>
        private void RunInput() {
            selecttimer.Run();
            // Key 0 hands the map file path to Process.Start, gated by keytimer.
            if(DX.CheckHitKey(DX.KEY_INPUT_0) == 1) {
                if (keytimer.IsZero) {
                    System.Diagnostics.Process.Start(Config.DIRMAP + DataSet.mapfilename);
                    keytimer.Start();
                }
            }
            float speed;
            // Ctrl switches both the step size (one cell instead of move) and the target of the
            // arrows, from the camera to the picked object.
            if(DX.CheckHitKey(DX.KEY_INPUT_LCONTROL) == 1) {
                speed = cell;
                isctrl = true;
            } else {
                speed = move;
                isctrl = false;
            }

            // If several mode keys are down, the first one in editkeys order wins.
            for(int i = 0; i < editkeys.Length; i++) {
                if(DX.CheckHitKey(editkeys[i]) == 1) {
                    editmode = (objtype)i;
                    break;
                }
            }

            // 移動------------------
            DX.VECTOR v = Common.VEmpty;
            // Right and Up are tested after Left and Down, so they win when both keys of a pair
            // are held. Z moves along +z, and Shift+Z moves along -z.
            if (DX.CheckHitKey(DX.KEY_INPUT_LEFT) == 1) {
                v.x = -speed;
            }
            if (DX.CheckHitKey(DX.KEY_INPUT_RIGHT) == 1) {
                v.x = speed;
            }
            if (DX.CheckHitKey(DX.KEY_INPUT_DOWN) == 1) {
                v.y = -speed;
            }
            if (DX.CheckHitKey(DX.KEY_INPUT_UP) == 1) {
                v.y = speed;
            }
            if(DX.CheckHitKey(DX.KEY_INPUT_Z) == 1) {
                if(DX.CheckHitKey(DX.KEY_INPUT_LSHIFT) == 1) {
                    v.z = -speed;
                } else {
                    v.z = speed;
                }
            }

            // With Ctrl held and nothing picked, SetMoveObject returns early, so neither the
            // object nor the camera moves. The move repeats on every frame the key stays down.
            if (!v.Equals(Common.VEmpty)) {
                if (isctrl) {
                    SetMoveObject(v);
                } else {
                    SetMove(v);
                }
            }
            
            //DrawCells-----------

            Common.SetAlpha(100);
            // Clears every view, including the 3D one, then lays a translucent mcell-pixel grid
            // over the 2D views. The grid is shifted by the padding so its lines stay on world
            // cell edges as the origin scrolls.
            for (int k = 0; k < schandle.Length; k++) {
                DX.SetDrawScreen(schandle[k]);
                DX.ClearDrawScreen();
                if(k > 0) {
                    float addx, addy;
                    addx = addy = 0;
                    GetPaddingSurface((edsurface)k, out addx, out addy);
                    for (int i = 0; i <= mwidth / mcell; i++) {

                        DX.DrawLineAA(i * mcell + addx, 0, i * mcell + addx, mheight, Config.WHITE);
                    }
                    for (int j = 0; j <= mheight / mcell; j++) {
                        DX.DrawLineAA(0, j * mcell + addy, mwidth, j * mcell + addy, Config.WHITE);
                    }
                }
            }
            Common.ResetAlpha();
            // マウス設定-----------------------------------
            {
                // vselectcurrent is in pixels of the hovered quarter, snapped to mcell plus the
                // padding; this is the value vselectdistance compares with vselectstart.
                float addx, addy;
                GetPaddingSurface(surfmouse, out addx, out addy);
                vselectcurrent = GetCellPosition(vmouse.x, vmouse.y, addx, addy, mcell);
            }

            // Select操作---------------------------------------
            
            isclickpre = isclick;

            // K deletes the picked object at once. Both selection references are cleared because
            // the entry is gone from scobjects.
            if(isselect) {
                if (DX.CheckHitKey(DX.KEY_INPUT_K) == 1) {
                    SetDelete3DObject(selectscobj);
                    selectscobj = null;
                    selectscobjmoving = null;
                    return;
                }
            }

            // The right button cancels any pick, drag or rectangle without changing the scene.
            if ((DX.GetMouseInput() & DX.MOUSE_INPUT_RIGHT) != 0) {
                selectscobj = null;
                selectscobjmoving = null;
                isdraw = false;
                return;
            }
            // Button up. isclickpre was saved earlier this frame and still holds last frame's
            // state, so the code below runs only on the frame of release.
            if ((DX.GetMouseInput() & DX.MOUSE_INPUT_LEFT) == 0) {
                isclick = false;
                if (!isclickpre) {
                    return;
                }

                /////// clickUP ///////

                if (IsEdit) {

                    // Release after dragging a picked object. If the snapped cursor is back where
                    // the press began, the pick stays and nothing moves.
                    if (isselect) {
                        // 移動する場合
                        if (vselectcurrent.Equals(vselectstart)) {
                            return;
                        }
                        // The moved copy replaces the original in the same slot, so draw order and
                        // the pick are kept. Both share obj, so moving through the copy moves the
                        // real object.
                        idselectscobj = scobjects.IndexOf(selectscobj);
                        selectscobj = selectscobjmoving;

                        // Converts the pixel drag to world units: 30 pixels right in the front
                        // view becomes 30 / 0.1 = 300 units along x. SetMoveObject then places
                        // that offset on the view's world axes.
                        SetMoveObject(DX.VScale(vselectdistance, 1 / scale), surfmouse);

                        scobjects[idselectscobj] = selectscobj;
                        selectscobjmoving = null;
                    } else {
                        // Release after dragging out a rectangle. SetAdd3DObject builds the
                        // object, or skips it if any side is under one cell.
                        SetAdd3DObject();

                        isdraw = false;
                    }
                    // Starting selecttimer makes new presses wait until it reports zero again.
                    selecttimer.Start();
                } else {

                }

            } else {
                // A press while selecttimer runs is ignored entirely, and isclick stays false.
                if (!selecttimer.IsZero) {
                    return;
                }
                isclick = true;

                /////// clickDOWN ///////
                if (isselectmoving) {
                    // 移動する場合
                    DX.VECTOR p = vselectdistance;
                    // Live drag preview. The copy's corners are rebuilt each frame from the
                    // original's plus the drag offset, laid onto the axes each view shows: (x,y)
                    // for front, (0,y,x) for side, (x,0,y) for top. The corners are already scaled
                    // to pixels, so the pixel offset is added without conversion. Index 0, the 3D
                    // view, is left unchanged.
                    DX.VECTOR[] vadds = new DX.VECTOR[] {
                        Common.VEmpty,
                        p,
                        DX.VGet(0, p.y, p.x),
                        DX.VGet(p.x, 0, p.y)
                    };
                    DX.VECTOR[][] scvs = selectscobj.vscreens;
                    for (int k = 1; k < scvs.Length; k++) {
                        for (int i = 0; i < scvs[k].Length; i++) {
                            selectscobjmoving.vscreens[k][i] = DX.VAdd(scvs[k][i], vadds[k]);
                        }
                    }
                    if (!isclick) {
                        // 終了したら...
                        selectscobjmoving = null;
                    }
                } else {
                    // While a new rectangle is being dragged, later frames of the same press keep
                    // its start point.
                    if (isdraw) {
                        return;
                    }

                    // select検出
                    var selectscs = new List<SCobject>();

                    selectscobj = null;

                    // Only objects of the current edit mode that lie under the cursor count. If
                    // several qualify, the last one in scobjects is picked, which is also the one
                    // drawn on top.
                    foreach(var scobj in scobjects) {
                        if(IsDetectSCobject(vmouse, scobj, surfmouse)) {
                            selectscs.Add(scobj);
                        }
                    }
                    if(selectscs.Count > 0) {
                        idselectscobj = selectscs.Count - 1;
                        selectscobj = selectscs[idselectscobj];
                    }

                    float addx, addy;
                    GetPaddingSurface(surfmouse, out addx, out addy);

                    // Both drag starts are recorded whether or not something was hit: pixels for
                    // moving an object, world units for a new rectangle.
                    vselectstart = vselectcurrent;
                    vselect2dstart = vselect2d;

                    // On a hit, a copy is made that shares obj but copies all 4 × 4 corner
                    // vectors, so the preview can change freely. On a miss, a new rectangle
                    // starts.
                    if (isselect) {
                        // selectscobj複製
                        selectscobjmoving = new SCobject();
                        selectscobjmoving.type = selectscobj.type;
                        selectscobjmoving.obj = selectscobj.obj;
                        selectscobjmoving.vscreens = new DX.VECTOR[4][];
                        for (int i = 0; i < selectscobjmoving.vscreens.Length; i++) {
                            selectscobjmoving.vscreens[i] = new DX.VECTOR[4];
                            for (int k = 0; k < selectscobjmoving.vscreens[i].Length; k++) {
                                selectscobjmoving.vscreens[i][k] = selectscobj.vscreens[i][k];
                            }
                        }
                    } else {
                        isdraw = true;
                    }
                }
                
            }
            
        }
        /// <summary>
        /// Shows the finished frame after a 16 ms wait, then handles the keys that act after
        /// drawing. Returns false to end the editor: E also clears Config.IsLoop, while Q leaves it
        /// as it is.
        /// </summary>
        private bool RunAfter() {
            DX.WaitTimer(16);
            DX.ScreenFlip();

            savetimer.Run();
            keytimer.Run();

            // Saving asks for confirmation first, and savetimer starts only when the user
            // confirms.
            if (DX.CheckHitKey(DX.KEY_INPUT_S) == 1) {
                if (savetimer.IsZero) {
                    if(Common.ShowConfirmWindow("マップデータ上書き確認", "マップデータを上書きしますか？", true)) {
                        savetimer.Start();
                        SaveData();
                    }
                }
            }
            if(DX.CheckHitKey(DX.KEY_INPUT_H) == 1) {
                if (keytimer.IsZero) {
                    ishelp = !ishelp;
                    keytimer.Start();
                }
            }
            if(DX.CheckHitKey(DX.KEY_INPUT_E) == 1) {
                Config.IsLoop = false;
                return false;
            } else if (DX.CheckHitKey(DX.KEY_INPUT_Q) == 1) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Renders the scene with the 3D camera, then draws the 2D boxes and names of every
        /// SCobject onto the front, side and top views. The lists get RefreshCamera before Draw;
        /// the player is drawn directly.
        /// </summary>
        private void DrawObjects() {
            // imgs
            SetSpaceScreen();
            foreach (var block in blocks) {
                block.RefreshCamera();
                block.Draw();
            }
            foreach (var obstacle in obstacles) {
                obstacle.RefreshCamera();
                obstacle.Draw();
            }
            foreach (var deco in decos) {
                deco.RefreshCamera();
                deco.Draw();
            }
            foreach (var ev in events) {
                ev.RefreshCamera();
                ev.Draw();
            }

            //objs
            foreach (var e in enemies) {
                e.RefreshCamera();
                e.Draw();
            }

            player.Draw();


            // to2d
            DX.SetDrawScreen(schandle[1]);
            Common.SetAlpha(200);
            foreach(var scobj in scobjects) {
                Draw2DBox(scobj, edsurface.front);
                DrawNameString(scobj, edsurface.front);
            }
            Common.ResetAlpha();

            DX.SetDrawScreen(schandle[2]);
            Common.SetAlpha(200);
            foreach (var scobj in scobjects) {
                Draw2DBox(scobj, edsurface.side);
                DrawNameString(scobj, edsurface.side);
            }
            Common.ResetAlpha();

            DX.SetDrawScreen(schandle[3]);
            Common.SetAlpha(200);
            foreach (var scobj in scobjects) {
                Draw2DBox(scobj, edsurface.top);
                DrawNameString(scobj, edsurface.top);
            }
            Common.ResetAlpha();
        }
        /// <summary>
        /// Draws the world axes and the rulers on each 2D view.
        /// </summary>
        private void DrawCells() {
            float addx, addy;
            for (int k = 0; k < schandle.Length; k++) {
                DX.SetDrawScreen(schandle[k]);
                if(k > 0) {
                    uint color2, color3;
                    color2 = color3 = 0;
                    DX.VECTOR p1, p2, p3, p4;
                    p1 = p2 = p3 = p4 = Common.VEmpty;
                    // Local copy of the view origin that shadows the field. The side and top cases
                    // swap its components so .x and .y hold the world values of the view's
                    // horizontal and vertical axes for the ruler labels.
                    DX.VECTOR vselectstart = vmstart[k];
                    GetPaddingSurface((edsurface)k, out addx, out addy);
                    switch ((edsurface)k) {
                        case edsurface.front:
                            color2 = Config.RED;
                            color3 = Config.GREEN;
                            // Each axis line is found by projecting points at the float extremes
                            // on that axis. Only the coordinate across the line is kept, because
                            // the next lines pin its ends to the view edges. Colours follow the
                            // gizmo in DrawSpace: red for x, green for y, blue for z.
                            p1 = GetDrawVector(DX.VGet(float.MinValue, 0, 0), (edsurface)k, false);
                            p2 = GetDrawVector(DX.VGet(float.MaxValue, 0, 0), (edsurface)k, false);
                            p3 = GetDrawVector(DX.VGet(0, float.MinValue, 0), (edsurface)k, false);
                            p4 = GetDrawVector(DX.VGet(0, float.MaxValue, 0), (edsurface)k, false);
                            break;
                        case edsurface.side:
                            color2 = Config.BLUE;
                            color3 = Config.GREEN;
                            p1 = GetDrawVector(DX.VGet(0, 0, float.MinValue), (edsurface)k, false);
                            p2 = GetDrawVector(DX.VGet(0, 0, float.MaxValue), (edsurface)k, false);
                            p3 = GetDrawVector(DX.VGet(0, float.MinValue, 0), (edsurface)k, false);
                            p4 = GetDrawVector(DX.VGet(0, float.MaxValue, 0), (edsurface)k, false);
                            SetChangeValues(ref vselectstart.x, ref vselectstart.z);
                            break;
                        case edsurface.top:
                            color2 = Config.RED;
                            color3 = Config.BLUE;
                            p1 = GetDrawVector(DX.VGet(float.MinValue, 0, 0), (edsurface)k, false);
                            p2 = GetDrawVector(DX.VGet(float.MaxValue, 0, 0), (edsurface)k, false);
                            p3 = GetDrawVector(DX.VGet(0, 0, float.MinValue), (edsurface)k, false);
                            p4 = GetDrawVector(DX.VGet(0, 0, float.MaxValue), (edsurface)k, false);
                            SetChangeValues(ref vselectstart.y, ref vselectstart.z);
                            break;
                        default:
                            break;
                    }
                    p1.x = 0;
                    p2.x = mwidth;
                    p3.y = 0;
                    p4.y = mheight;
                    // An axis outside the view is clamped to the nearest edge so it stays visible;
                    // for example, a world y = 0 line that would fall at screen y -40 is drawn at
                    // 0.
                    if(p1.y < 0) {
                        float f1;
                        p2.y = f1 = 0;
                        p1.y = f1;
                    }
                    if(p1.y >= mheight) {
                        float f1;
                        p2.y = f1 = mheight;
                        p1.y = f1;
                    }
                    if(p3.x < 0) {
                        float f1;
                        p4.x = f1 = 0;
                        p3.x = f1;
                    }
                    if(p3.x >= mwidth) {
                        float f1;
                        p4.x = f1 = mwidth;
                        p3.x = f1;
                    }
                    Common.SetAlpha(100);
                    DrawLineV(p1, p2, color2, 10);
                    DrawLineV(p3, p4, color3, 10);
                    Common.ResetAlpha();
                    // Labels every tenth grid line along the bottom edge. Line i is i × mcell
                    // pixels in, which is i × cell world units from the origin, plus the padding
                    // converted back by dividing by scale. With origin x -3200, no padding and i =
                    // 10, the label reads -2200.
                    for (int i = 0; i <= mwidth / mcell; i += 10) {
                        DX.VECTOR b1, b2;
                        b1 = DX.VGet(i * mcell, mheight - 25, 0);
                        b2 = DX.VAdd(b1, DX.VGet(10, 20, 0));
                        DX.DrawStringF(b1.x, b1.y, string.Format("{0}", vselectstart.x + i * cell + addx / scale), Config.WHITE);
                        b1.x += addx;
                        b1.y += 20;
                        DrawLineV(b1, b2, Config.WHITE, 1);
                        b1 = b2;
                        b1.y -= 5;
                        b2.y += 1;
                        DrawLineV(b1, b2, Config.WHITE, 1);
                    }
                    // Does the same for the left edge. Rows are counted from the bottom with
                    // mheight / mcell - i, because world y grows upward while i grows downward.
                    for (int i = 0; i <= mheight / mcell; i += 10) {
                        DX.VECTOR b1, b2;
                        b1 = DX.VGet(0, i * mcell + 5, 0);
                        b2 = DX.VAdd(b1, DX.VGet(10, -5, 0));
                        DX.DrawStringF(b1.x, b1.y, string.Format("{0}", vselectstart.y + (mheight / mcell - i) * cell - addy / scale), Config.WHITE);
                        b1.x += 10;
                        b2.y += addy;
                        DrawLineV(b1, b2, Config.WHITE, 1);
                    }
                }
            }
        }
        /// <summary>
        /// Draws the cursor marker, the selection and the view titles. In the hovered 2D view, an
        /// orange circle and crosshair mark grid cell selectidx, selectidy.
        /// </summary>
        private void DrawSelects() {
            // mouse
            float addx, addy;
            GetPaddingSurface(surfmouse, out addx, out addy);
            if (surfmouse != edsurface.space) {
                DX.SetDrawScreen(schandle[(int)surfmouse]);
                DX.DrawCircleAA(selectidx * mcell + addx, selectidy * mcell + addy, mcell / 2, 32, Config.ORANGE);
                DX.DrawLineAA(0, selectidy * mcell + addy, mwidth, selectidy * mcell + addy, Config.ORANGE);
                DX.DrawLineAA(selectidx * mcell + addx, 0, selectidx * mcell + addx, mheight, Config.ORANGE);

                // Nudges the window mouse position that Draw uses for the coordinate label. The
                // label goes 25 px right of and below the cursor, or 100 px left and 25 px up near
                // the right and bottom edges so the text stays on screen. RunPre resets the
                // position next frame.
                if (mousex < Config.WIDTH - 100) {
                    mousex += 25;
                } else {
                    mousex -= 100;
                }
                if (mousey < Config.HEIGHT - 50) {
                    mousey += 25;
                } else {
                    mousey -= 25;
                }
            }

            // select
            for (int k = 0; k < schandle.Length; k++) {
                DX.SetDrawScreen(schandle[k]);
                if (IsEdit) {
                    if (isselect) {
                        if (k > 0) {
                            uint color, color2;

                            // select
                            if (isctrl) {
                                color = Config.PINK;
                                color2 = Config.YELLOW;
                            } else {
                                color = Config.YELLOW;
                                color2 = Config.PINK;
                            }
                            Common.SetAlpha(200);
                            Draw2DBox(selectscobj, (edsurface)k, color);

                            if (isselectmoving) {
                                Draw2DBox(selectscobjmoving, (edsurface)k, color2);
                            }

                            Common.ResetAlpha();
                        } else {
                            // In the 3D view the pick is drawn as a wireframe instead.
                            SetSpaceScreen();
                            Draw3DBox(selectscobj, Config.YELLOW);
                        }

                    } else {
                        // A new rectangle is drawn only in the view where the drag happens,
                        // between the snapped start and current world points.
                        if (k == (int)surfmouse) {
                            // These points are already in view axes, so isnotchange makes
                            // GetDrawVector swap the origin instead of the point.
                            DX.VECTOR ws = GetDrawVector(vselect2d, surfmouse, false, true);
                            DX.VECTOR ws2 = GetDrawVector(vselect2dstart, surfmouse, false, true);
                            DX.SetDrawScreen(schandle[(int)surfmouse]);
                            Common.SetAlpha(200);
                            Draw2DBox(ws, ws2, Config.YELLOW);
                            Common.ResetAlpha();
                        }
                    }
                }
                // Draws a title tab for every view, last, so it sits above the content.
                Common.SetAlpha(200);
                DX.DrawBox(0, 0, 150, 25, sccolors[k], 1);
                Common.ResetAlpha();
                DX.DrawString(5, 5, sctitles[k], Config.WHITE);
            }
        }
        /// <summary>
        /// Draws a fixed axis gizmo in the bottom-left of the 3D view: x to the right, y upward and
        /// z diagonally up-right, in the same colours as the 2D axis lines.
        /// </summary>
        private void DrawSpace() {
            DX.SetDrawScreen(schandle[0]);
            DX.VECTOR v1, v2;
            v1 = DX.VGet(30, mheight - 30, 0);
            v2 = DX.VAdd(v1, DX.VGet(30, 0, 0));
            DrawLineV(v1, v2, Config.RED, 2);
            DX.DrawStringF(v2.x, v2.y, "x", Config.RED);
            v2 = DX.VAdd(v1, DX.VGet(0, -30, 0));
            DrawLineV(v1, v2, Config.GREEN, 2);
            v2.x += 5;
            DX.DrawStringF(v2.x, v2.y, "y", Config.GREEN);
            v2 = DX.VAdd(v1, DX.VGet(30, -30, 0));
            DrawLineV(v1, v2, Config.BLUE, 2);
            DX.DrawStringF(v2.x, v2.y, "z", Config.BLUE);
        }
        /// <summary>
        /// Draws the mode bar on the back buffer, 60 px per entry, with the current mode on a
        /// filled box.
        /// </summary>
        private void DrawHelp() {
            if (!ishelp) {
                return;
            }
            DX.SetDrawScreen(DX.DX_SCREEN_BACK);
            uint cyan, white;
            cyan = Config.GREEN;
            white = Config.WHITE;
            for (int i = 0; i < commandtitles.Length; i++) {
                if (editmode == (objtype)i) {
                    DX.DrawFillBox(60 * i - 3, 8, 60 * i + 55, 30, cyan);
                    DX.DrawStringFToHandle(60 * i + 5, 10, commandtitles[i], white, Config.FONTSUBSUB2);
                } else {
                    DX.DrawStringFToHandle(60 * i + 5, 10, commandtitles[i], cyan, Config.FONTSUBSUB2);
                }
            }
        }
        /// <summary>
        /// Copies the four views onto the back buffer at scpos without transparency and frames
        /// them. When the cursor is over a 2D view, it prints the snapped world coordinates at the
        /// position DrawSelects prepared.
        /// </summary>
        private void Draw() {
            DX.SetDrawScreen(DX.DX_SCREEN_BACK);
            for (int k = 0; k < schandle.Length; k++) {
                DX.DrawGraphF(scpos[k].x, scpos[k].y, schandle[k], 0);
            }
            DX.DrawBox(0, 0, Config.WIDTH, Config.HEIGHT, Config.WHITE, 0);
            DX.DrawLine((int)mwidth, 0, mwidth, Config.HEIGHT, Config.WHITE);
            DX.DrawLine(0, mheight, Config.WIDTH, mheight, Config.WHITE);


            if (surfmouse != edsurface.space) {
                DX.DrawStringFToHandle(mousex, mousey, string.Format("{0}, {1}", vselect2d.x, vselect2d.y), Config.WHITE, Config.FONT);
            }
        }
        /// <summary>
        /// One editor frame, and the call order matters. RunPre samples the mouse that everything
        /// else reads, RunInput clears the views before anything draws on them, DrawSelects
        /// prepares the label position that Draw uses, and Draw composes everything before RunAfter
        /// flips.
        /// </summary>
        public bool Run() {
            RunPre();
            RunInput();
            DrawObjects();
            DrawCells();
            DrawSelects();
            DrawSpace();
            DrawHelp();
            Draw();
            // Q or E ends the editor.
            return RunAfter();
        }

        ///// Draw /////
        private void DrawLineV(DX.VECTOR v1, DX.VECTOR v2, uint color, float thickness) {
            DX.DrawLineAA(v1.x, v1.y, v2.x, v2.y, color, thickness);
        }
        /// <summary>
        /// Draws the object's corners as edges: corners 0-3 form one face, 4-7 form the opposite
        /// face, and four edges join them. For a Plane, only the first face is read.
        /// </summary>
        private void Draw3DBox(SCobject sobj, uint color) {
            var vpos = sobj.obj.positions;
            DX.DrawLine3D(vpos[0], vpos[1], color);
            DX.DrawLine3D(vpos[1], vpos[2], color);
            DX.DrawLine3D(vpos[2], vpos[3], color);
            DX.DrawLine3D(vpos[3], vpos[0], color);
            if (sobj.obj is Plane) {
                return;
            }
            DX.DrawLine3D(vpos[4], vpos[5], color);
            DX.DrawLine3D(vpos[5], vpos[6], color);
            DX.DrawLine3D(vpos[6], vpos[7], color);
            DX.DrawLine3D(vpos[7], vpos[4], color);
            DX.DrawLine3D(vpos[0], vpos[4], color);
            DX.DrawLine3D(vpos[1], vpos[5], color);
            DX.DrawLine3D(vpos[2], vpos[6], color);
            DX.DrawLine3D(vpos[3], vpos[7], color);
        }
        /// <summary>
        /// Orders the two corners so the filled box runs from the smaller to the larger coordinate,
        /// whichever way the drag went.
        /// </summary>
        private void Draw2DBox(DX.VECTOR v1, DX.VECTOR v2, uint color) {
            if(v1.x > v2.x) {
                SetChangeValues(ref v1.x, ref v2.x);
            }
            if(v1.y > v2.y) {
                SetChangeValues(ref v1.y, ref v2.y);
            }
            DX.DrawBoxAA(v1.x, v1.y, v2.x, v2.y, color, 1);
        }
        /// <summary>
        /// Fills the quad as two triangles, 0-1-3 and 1-3-2, then outlines it in white. The corners
        /// are expected in order around the face.
        /// </summary>
        private void Draw2DBox(SCobject sobj, edsurface surf, uint color) {
            DX.VECTOR[] vs = GetDrawVectors(sobj, surf);
            DX.DrawTriangle((int)vs[0].x, (int)vs[0].y, (int)vs[1].x, (int)vs[1].y, (int)vs[3].x, (int)vs[3].y, color, 1);
            DX.DrawTriangle((int)vs[1].x, (int)vs[1].y, (int)vs[3].x, (int)vs[3].y, (int)vs[2].x, (int)vs[2].y, color, 1);
            DrawLineV(vs[0], vs[1], Config.WHITE, 2);
            DrawLineV(vs[1], vs[2], Config.WHITE, 2);
            DrawLineV(vs[2], vs[3], Config.WHITE, 2);
            DrawLineV(vs[0], vs[3], Config.WHITE, 2);
        }
        /// <summary>
        /// Picks the fill colour from the type's name. block and obs share a colour, as do deco and
        /// dbco, and so do both enemy kinds.
        /// </summary>
        private void Draw2DBox(SCobject sobj, edsurface surf) {
            uint color = 0;
            switch (sobj.type.ToString()) {
                case "block":
                    color = Config.GREEN;
                    break;
                case "obs":
                    color = Config.GREEN;
                    break;
                case "deco":
                case "dbco":
                    color = DX.GetColor(128, 128, 255);
                    break;
                case "Enemy": case "enemy":
                    color = Config.RED;
                    break;
                case "v":
                    color = DX.GetColor(230, 230, 180);
                    break;
                case "player":
                    color = DX.GetColor(0, 0, 255);
                    break;
            }
            Draw2DBox(sobj, surf, color);
        }
        /// <summary>
        /// Writes the object's name beside corner 3 in the view; unnamed objects get no label.
        /// </summary>
        private void DrawNameString(SCobject sobj, edsurface surf) {
            DX.VECTOR[] vs = GetDrawVectors(sobj, surf);
            if (sobj.obj.name != null) {
                DX.DrawStringF(vs[3].x + 5, vs[3].y, sobj.obj.name, Config.WHITE);
            }
        }

        ///// Detection /////
        private bool IsDetectSCobject(DX.VECTOR v, SCobject scobj, edsurface surf) {
            // Only objects of the current edit mode can be picked.
            if (scobj.type != editmode) {
                return false;
            }
            // A Plane can be picked from the front only if radian.x is 0, from the top only if
            // radian.x is not 0, and never from the side.
            if (scobj.obj is Plane) {
                switch (surf) {
                    case edsurface.front:
                        if(scobj.obj.radian.x != 0) {
                            return false;
                        }
                        break;
                    case edsurface.side:
                        return false;
                    case edsurface.top:
                        if(scobj.obj.radian.x == 0) {
                            return false;
                        }
                        break;
                }
            }

            // Point-in-box test in view pixels. Each edge direction is dotted with the cursor's
            // offset from a corner, and a non-negative result means the cursor is not past that
            // corner along that edge. For corners (0,0),(10,0),(10,10),(0,10) and cursor (5,5),
            // all four products are 50, a hit; for cursor (15,5) the third is -50, a miss. Points
            // on the border count as hits. With right-angled corners, passing all four tests
            // equals being inside the box.
            DX.VECTOR n1, n2, n3, n4;
            DX.VECTOR vinput = v;
            DX.VECTOR vecNP1, vecNP2;
            DX.VECTOR[] vss = GetDrawVectors(scobj, surf);
            n1 = DX.VSub(vss[1], vss[0]);
            n2 = DX.VSub(vss[1], vss[2]);
            n3 = DX.VSub(vss[3], vss[2]);
            n4 = DX.VSub(vss[3], vss[0]);
            vecNP1 = DX.VSub(vinput, vss[0]);
            vecNP2 = DX.VSub(vinput, vss[2]);

            float pd1, pd2, pd3, pd4;
            pd1 = DX.VDot(n1, vecNP1);
            pd2 = DX.VDot(n2, vecNP2);
            pd3 = DX.VDot(n3, vecNP2);
            pd4 = DX.VDot(n4, vecNP1);

            return pd1 >= 0 && pd2 >= 0 && pd3 >= 0 && pd4 >= 0;
        }

        ///// getter /////
        private void GetPaddingSurface(edsurface surf, out float addx, out float addy) {
            // Pixel offset of the grid from the view edge, taken as the remainder of the scaled
            // origin modulo mcell. An origin x of -3215 gives -(-3215) × 0.1 % 10 = 1.5, so
            // vertical lines sit 1.5 px right of multiples of 10. The vertical offsets use y or z
            // without negation because screen y is flipped. The 3D view gets no offset.
            switch (surf) {
                case edsurface.front:
                    addx = -vmstart[(int)surf].x * scale % mcell;
                    addy = vmstart[(int)surf].y * scale % mcell;
                    break;
                case edsurface.side:
                    addx = -vmstart[(int)surf].z * scale % mcell;
                    addy = vmstart[(int)surf].y * scale % mcell;
                    break;
                case edsurface.top:
                    addx = -vmstart[(int)surf].x * scale % mcell;
                    addy = vmstart[(int)surf].z * scale % mcell;
                    break;
                default:
                    addx = 0;
                    addy = 0;
                    break;
            }
        }
        /// <summary>
        /// Picks the quarter from the window mouse position: top-left is 3D, top-right is front,
        /// bottom-right is side and bottom-left is top. The local point is the remainder after
        /// dividing by the quarter size.
        /// </summary>
        private void GetCursorSurf(out DX.VECTOR vpos, out edsurface surf) {
            int mousex, mousey;
            DX.GetMousePoint(out mousex, out mousey);
            if (mousex < mwidth) {
                if (mousey < mheight) {
                    surf = edsurface.space;
                } else {
                    surf = edsurface.top;
                }
            } else {
                if (mousey < mheight) {
                    surf = edsurface.front;
                } else {
                    surf = edsurface.side;
                }
            }
            vpos = DX.VGet(mousex % mwidth, mousey % mheight, 0);
        }
        /// <summary>
        /// Converts a local pixel point to world units in the view's axes. It flips y so up is
        /// positive, divides by scale, and adds the origin with its components swapped into view
        /// order. With mheight 360, cursor (100, 310) in the front view gives (100, 50), then
        /// (1000, 500) plus vmstart[1].
        /// </summary>
        private DX.VECTOR GetDrawTo2DVector(DX.VECTOR v, edsurface surf) {
            DX.VECTOR vd = v;
            vd.y = mheight - vd.y;
            DX.VECTOR vstart = vmstart[(int)surf];
            switch (surf) {
                case edsurface.side:
                    SetChangeValues(ref vstart.x, ref vstart.z);
                    break;
                case edsurface.top:
                    SetChangeValues(ref vstart.y, ref vstart.z);
                    break;
            }
            vd = DX.VAdd(DX.VScale(vd, 1 / scale), vstart);
            vd.z = 0;
            return vd;
        }
        /// <summary>
        /// Turns a view-plane point back into world axes and puts z2d on the axis the view looks
        /// along. That axis is z for front; for side it is x, with view x going to z; for top it is
        /// y, with view y going to z.
        /// </summary>
        private DX.VECTOR Get2DVectorTo3DVector(DX.VECTOR v2d, float z2d, edsurface surf) {
            switch (surf) {
                case edsurface.front:
                    v2d.z = z2d;
                    break;
                case edsurface.side:
                    SetChangeValues(ref v2d.x, ref v2d.z);
                    v2d.x = z2d;
                    break;
                case edsurface.top:
                    SetChangeValues(ref v2d.y, ref v2d.z);
                    v2d.y = z2d;
                    break;
            }
            return v2d;
        }
        /// <summary>
        /// Normalises the rectangle so v1 is its lower corner. It then returns the world position
        /// from v1 and the size from the corner difference, with depth as the size along the
        /// viewing axis.
        /// </summary>
        private void Get2DVectorTo3DVector(DX.VECTOR v1, DX.VECTOR v2, float z2d, float depth, edsurface surf, out DX.VECTOR vp, out DX.VECTOR vs) {
            if (v1.x > v2.x) {
                SetChangeValues(ref v1.x, ref v2.x);
            }
            if (v1.y > v2.y) {
                SetChangeValues(ref v1.y, ref v2.y);
            }
            vp = Get2DVectorTo3DVector(v1, z2d, surf);
            vs = DX.VSub(v2, v1);
            vs = Get2DVectorTo3DVector(vs, depth, surf);
        }
        private void GetMap2DToID (DX.VECTOR v, out int idx, out int idy) {
            idx = (int)(v.x / cell);
            idy = (int)(v.y / cell);
        }
        /// <summary>
        /// Grid column and row under a local pixel point after removing the padding; the int cast
        /// truncates toward zero.
        /// </summary>
        private void GetMapDrawToID(DX.VECTOR v, out int idx, out int idy, edsurface surf) {
            float addx, addy;
            GetPaddingSurface(surf, out addx, out addy);
            idx = (int)((v.x - addx) / mcell);
            idy = (int)((v.y - addy) / mcell);
        }
        /// <summary>
        /// Works on a clone so the screen conversion does not overwrite the stored corners.
        /// </summary>
        private DX.VECTOR[] GetDrawVectors(SCobject sobj, edsurface surf) {
            DX.VECTOR[] vs = (DX.VECTOR[])sobj.vscreens[(int)surf].Clone();
            for(int i = 0; i < vs.Length; i++) {
                vs[i] = GetDrawVector(vs[i], surf, true);
            }
            return vs;
        }
        /// <summary>
        /// Face corners for the view, scaled to pixels but not yet offset by the origin;
        /// SetRefreshObject stores these.
        /// </summary>
        private DX.VECTOR[] Get2DVectors(GameObject3D obj, edsurface surf) {
            DX.VECTOR[] vs = GetSurfacePositions(obj, surf);
            for (int i = 0; i < vs.Length; i++) {
                vs[i] = Get2DVector(vs[i]);
            }
            return vs;
        }
        private DX.VECTOR GetDrawVector(DX.VECTOR v, edsurface surf, bool isarg2d) {
            return GetDrawVector(v, surf, isarg2d, false);
        }
        /// <summary>
        /// Turns a point into pixels within the view's quarter. isarg2d means the point is already
        /// scaled. When isnotchange is false, the point is in world axes, so the scaled origin is
        /// subtracted first and the components are swapped into view order afterwards. When it is
        /// true, the point is already in view order, so the origin is swapped before subtracting.
        /// Finally y is flipped. With mheight 360 and origin (-3200, -1530), world (500, 300) in
        /// the front view gives (50, 30) - (-320, -153) = (370, 183), drawn at y 177.
        /// </summary>
        private DX.VECTOR GetDrawVector(DX.VECTOR v, edsurface surf, bool isarg2d, bool isnotchange) {
            DX.VECTOR vd;
            if (isarg2d) {
                vd = v;
            } else {
                vd = Get2DVector(v);
            }
            if (!isnotchange) {
                vd = DX.VSub(vd, DX.VScale(vmstart[(int)surf], scale));
                switch (surf) {
                    case edsurface.front:
                        break;
                    case edsurface.side:
                        SetChangeValues(ref vd.x, ref vd.z);
                        break;
                    case edsurface.top:
                        SetChangeValues(ref vd.y, ref vd.z);
                        break;
                }
            } else {
                DX.VECTOR d = vmstart[(int)surf];
                switch (surf) {
                    case edsurface.side:
                        SetChangeValues(ref d.x, ref d.z);
                        break;
                    case edsurface.top:
                        SetChangeValues(ref d.y, ref d.z);
                        break;
                }
                vd = DX.VSub(vd, DX.VScale(d, scale));
            }
            vd.y = mheight - vd.y;
            return vd;
        }
        /// <summary>
        /// Scales world units to pixels by scale, so 500 becomes 50.
        /// </summary>
        private DX.VECTOR Get2DVector(DX.VECTOR v) {
            DX.VECTOR vd = DX.VScale(v, scale);
            return vd;
        }
        private DX.VECTOR Get2DVector(float x, float y) {
            DX.VECTOR vt = Get2DVector(DX.VGet(x, y, 0));
            return vt;
        }
        /// <summary>
        /// Chooses the four corners of the face each view shows, in order around the face.
        /// Characters with isright false use a different corner set in every view. Planes use
        /// corners 3, 2, 6, 7 in the top view when radian.y is not 0 and corners 0-3 otherwise, and
        /// corners 0-3 in the side view. For the space view, the array stays all zero vectors.
        /// </summary>
        private DX.VECTOR[] GetSurfacePositions(GameObject3D obj, edsurface surf) {
            DX.VECTOR[] vs = new DX.VECTOR[4];
            switch (surf) {
                case edsurface.front:
                    if (obj.isright || !obj.ischara) {
                        vs[0] = obj.pos0;
                        vs[1] = obj.pos1;
                        vs[2] = obj.pos2;
                        vs[3] = obj.pos3;
                    } else {
                        vs[0] = obj.pos5;
                        vs[1] = obj.pos4;
                        vs[2] = obj.pos7;
                        vs[3] = obj.pos6;
                    }
                    break;
                case edsurface.top:
                    if (obj.isright || !obj.ischara) {
                        if (obj is Cube) {
                            vs[0] = obj.pos3;
                            vs[1] = obj.pos2;
                            vs[2] = obj.pos6;
                            vs[3] = obj.pos7;
                        } else {
                            if (obj.radian.y != 0) {
                                vs[0] = obj.pos3;
                                vs[1] = obj.pos2;
                                vs[2] = obj.pos6;
                                vs[3] = obj.pos7;
                            } else {
                                vs[0] = obj.pos0;
                                vs[1] = obj.pos1;
                                vs[2] = obj.pos2;
                                vs[3] = obj.pos3;
                            }
                        }
                    } else {
                        vs[0] = obj.pos6;
                        vs[1] = obj.pos7;
                        vs[2] = obj.pos3;
                        vs[3] = obj.pos2;
                    }
                    break;
                case edsurface.side:
                    if (obj.isright || !obj.ischara) {
                        if (obj is Cube) {
                            vs[0] = obj.pos4;
                            vs[1] = obj.pos0;
                            vs[2] = obj.pos3;
                            vs[3] = obj.pos7;
                        } else {
                            vs[0] = obj.pos0;
                            vs[1] = obj.pos1;
                            vs[2] = obj.pos2;
                            vs[3] = obj.pos3;
                        }
                    } else {
                        vs[0] = obj.pos1;
                        vs[1] = obj.pos5;
                        vs[2] = obj.pos6;
                        vs[3] = obj.pos2;
                    }
                    break;
            }
            return vs;
        }
        /// <summary>
        /// Swaps two floats. It is used to move components between world order and view order.
        /// </summary>
        private void SetChangeValues(ref float a, ref float b) {
            float t = a;
            a = b;
            b = t;
        }
        /// <summary>
        /// Takes the scene lists by reference and wraps every object in an SCobject, with the type
        /// string picking the kind: decos that are not Planes become dbco, and Model enemies become
        /// Enemy. The player is registered last. This must run before Run, which draws from these
        /// lists.
        /// </summary>
        public void SetObjects(GameObject3D player, List<GameObject3D> blocks, List<GameObject3D> decos, List<GameObject3D> enemies, List<GameObject3D> events) {
            this.player = player;
            this.blocks = blocks;
            this.decos = decos;
            this.enemies = enemies;
            this.events = events;

            foreach (var deco in decos) {
                if(deco is Plane) {
                    SetObject(deco, "deco");
                } else {
                    SetObject(deco, "dbco");
                }
            }
            foreach (var block in blocks) {
                SetObject(block, "block");
            }
            foreach (var ev in events) {
                SetObject(ev, "v");
            }
            foreach (var enemy in enemies) {
                SetObject(enemy, enemy is Model ? "Enemy" : "enemy");
            }
            SetObject(player, "player");
        }
        /// <summary>
        /// Builds the wrapper, computes its corners for all four views and appends it. blockj also
        /// maps to block, and an unknown string leaves type at its default value, block.
        /// </summary>
        private void SetObject(GameObject3D obj, string type) {
            SCobject s = new SCobject();
            switch (type) {
                case "block": case "blockj":
                    s.type = objtype.block;
                    break;
                case "enemy":
                    s.type = objtype.enemy;
                    break;
                case "Enemy":
                    s.type = objtype.Enemy;
                    break;
                case "v":
                    s.type = objtype.v;
                    break;
                case "deco":
                    s.type = objtype.deco;
                    break;
                case "dbco":
                    s.type = objtype.dbco;
                    break;
                case "obs":
                    s.type = objtype.obs;
                    break;
                case "player":
                    s.type = objtype.player;
                    break;
            }
            s.obj = obj;
            s.vscreens = new DX.VECTOR[4][];
            SetRefreshObject(s);
            scobjects.Add(s);
        }
        /// <summary>
        /// Creates the object for the dragged rectangle. Its position is the rectangle's lower
        /// corner, placed at selectstart2Dz on the viewing axis, and its size is the rectangle with
        /// selectdepth as depth. A 3 × 2 cell drag in the front view therefore gives a 300 × 200 ×
        /// 200 box starting at z -100. A click without dragging yields a zero-length side and is
        /// ignored.
        /// </summary>
        private void SetAdd3DObject() {
            GameObject3D obj = null;
            DX.VECTOR vp, vs;
            Get2DVectorTo3DVector(vselect2dstart, vselect2d, selectstart2Dz, selectdepth, surfmouse, out vp, out vs);
            DX.VECTOR vr = Common.VEmpty;
            if (vs.x < cell || vs.y < cell || vs.z < cell) {
                return;
            }
            // Each mode builds a default object with a preset graphic id and adds it to its list.
            // The player mode has no case, so nothing is created. The new object is then
            // registered under editmode's name, which matches the strings in SetObject.
            switch (editmode) {
                case objtype.Enemy:
                    obj = new Model(vp.x, vp.y, vp.z, DataSet.GetModel(1));
                    enemies.Add(obj);
                    break;
                case objtype.enemy:
                    string str = "i371";
                    obj = new Cube(vp, vs, vr, true, DataSet.GetGraphCubeImage(str), true);
                    obj.idgraphdata = str;
                    ((Cube)obj).idenemydata = 1;
                    enemies.Add(obj);
                    break;
                case objtype.v:
                    str = "i67";
                    obj = new Cube(vp, vs, vr, DataSet.GetGraphCubeImage(str), false, false);
                    obj.idpatterns = 1;
                    obj.idgraphdata = str;
                    events.Add(obj);
                    break;
                case objtype.block:
                    str = "1";
                    obj = new Cube(vp, vs, vr, DataSet.GetGraphCube(int.Parse(str)), true, true);
                    obj.idpatterns = 1;
                    obj.idgraphdata = str;
                    blocks.Add(obj);
                    break;
                case objtype.obs:
                    str = "1";
                    obj = new Cube(vp, vs, vr, DataSet.GetGraphCube(int.Parse(str)), false, false);
                    obj.idpatterns = 1;
                    obj.idgraphdata = str;
                    obstacles.Add(obj);
                    break;
                case objtype.deco:
                    str = "450";
                    obj = new Plane(vp, vs, vr, DataSet.GetGraph(int.Parse(str)), true, true);
                    obj.idpatterns = 1;
                    obj.idgraphdata = str;
                    decos.Add(obj);
                    break;
                case objtype.dbco:
                    str = "41";
                    obj = new Cube(vp, vs, vr, DataSet.GetGraphCube(int.Parse(str)), true, true);
                    obj.idpatterns = 1;
                    obj.idgraphdata = str;
                    decos.Add(obj);
                    break;
            }
            if (obj != null) {
                SetObject(obj, editmode.ToString());
            }
        }
        /// <summary>
        /// Removes the object from its scene list and from scobjects. For the player type, only the
        /// scobjects entry is removed.
        /// </summary>
        private void SetDelete3DObject (SCobject sobj) {
            switch (sobj.type) {
                case objtype.enemy:
                case objtype.Enemy:
                    enemies.Remove(sobj.obj);
                    break;
                case objtype.v:
                    events.Remove(sobj.obj);
                    break;
                case objtype.block:
                    blocks.Remove(sobj.obj);
                    break;
                case objtype.obs:
                    obstacles.Remove(sobj.obj);
                    break;
                case objtype.deco: case objtype.dbco:
                    decos.Remove(sobj.obj);
                    break;
            }
            scobjects.Remove(sobj);
        }
        /// <summary>
        /// Recomputes the corners for all four views. Index 0 gets zero vectors because
        /// GetSurfacePositions has no case for the space view.
        /// </summary>
        private void SetRefreshObject(SCobject sobj) {
            for (int i = 0; i < sobj.vscreens.Length; i++) {
                sobj.vscreens[i] = Get2DVectors(sobj.obj, (edsurface)i);
            }
        }
        /// <summary>
        /// Rewrites the map file. The file is first copied to a .bak file, replacing any older one;
        /// then rows for which Common.IsIncludeOT returns false are kept in order, and one row per
        /// SCobject is appended. Each row starts with the type name, with blocks that have
        /// isblockjump written as blockj so SetObject reads them back as blocks. The position and
        /// type-specific fields follow, and every row ends with 1.
        /// </summary>
        private void SaveData() {
            string dir = Config.DIRMAP + DataSet.mapfilename;
            File.Copy(dir, dir + ".bak", true);
            List<string[]> ot = Common.GetFileStrings(dir);
            List<string[]> ost = new List<string[]>();
            foreach (var o in ot) {
                if (!Common.IsIncludeOT(o[0])) {
                    ost.Add(o);
                }
            }
            foreach(var scobj in scobjects) {
                GameObject3D obj = scobj.obj;
                List<string> ls = new List<string>();
                if(scobj.type == objtype.block) {
                    if (obj.isblockjump) {
                        ls.Add("blockj");
                    } else {
                        ls.Add(scobj.type.ToString());
                    }
                } else {
                    ls.Add(scobj.type.ToString());
                }
                // Event rows take x and z from X and Z but y from pos0; all other rows use pos0.
                if(scobj.type == objtype.v) {
                    ls.Add(obj.X.ToString());
                    ls.Add(obj.pos0.y.ToString());
                    ls.Add(obj.Z.ToString());
                } else {
                    ls.Add(obj.pos0.x.ToString());
                    ls.Add(obj.pos0.y.ToString());
                    ls.Add(obj.pos0.z.ToString());
                }
                switch (scobj.type) {
                    case objtype.player:
                        ls.Add("n");
                        break;
                    case objtype.Enemy:
                        ls.Add(obj.idgraphdata);
                        ls.Add("n");
                        ls.Add(obj.idpatterns.ToString());
                        ls.Add(obj.lifemax.ToString());
                        ls.Add(obj.name);
                        break;
                    case objtype.enemy:
                        ls.Add(((Cube)obj).idenemydata.ToString());
                        ls.Add("n");
                        ls.Add("n");
                        ls.Add(obj.ishide ? "t" : "f");
                        ls.Add(obj.name);
                        break;
                    case objtype.v:
                        ls.Add(obj.Width.ToString());
                        ls.Add(obj.Height.ToString());
                        ls.Add(obj.Depth.ToString());
                        ls.Add(obj.idgraphdata);
                        ls.Add("n");
                        ls.Add(obj.idpatterns.ToString());
                        ls.Add(obj.eventvalue);
                        ls.Add(obj.ishide ? "t" : "f");
                        ls.Add(obj.isnotevent ? "t" : "f");
                        ls.Add(obj.name);
                        break;
                    // Shared layout for blocks and scenery: the size, the three rotations prefixed
                    // with r, the graphic id, the texture loop flags, fixed n, f and f fields, the
                    // pattern id, then lifemax for obs only, and finally the name.
                    case objtype.block: case objtype.deco: case objtype.dbco: case objtype.obs:
                        ls.Add(obj.Width.ToString());
                        ls.Add(obj.Height.ToString());
                        ls.Add(obj.Depth.ToString());
                        ls.Add("r" + obj.radian.x.ToString());
                        ls.Add("r" + obj.radian.y.ToString());
                        ls.Add("r" + obj.radian.z.ToString());
                        ls.Add(obj.idgraphdata);
                        ls.Add(obj.IsTexLoopU ? "t" : "f");
                        ls.Add(obj.IsTexLoopV ? "t" : "f");
                        ls.Add("n");
                        ls.Add("f");
                        ls.Add("f");
                        ls.Add(obj.idpatterns.ToString());
                        if(scobj.type == objtype.obs) {
                            ls.Add(obj.lifemax.ToString());
                        }
                        ls.Add(obj.name);
                        break;
                }
                ls.Add("1");
                ost.Add(ls.ToArray());
            }
            Common.SetFileStrings(dir, ost);
        }
        /// <summary>
        /// Restores the window size stored at construction and deletes the four view screens. Call
        /// it once, after the last Run.
        /// </summary>
        public void Dispose() {
            Config.WIDTH = widthpre;
            Config.HEIGHT = heightpre;
            DX.SetWindowSize(Config.WIDTH, Config.HEIGHT);
            for(int i = 0; i < schandle.Length; i++) {
                DX.DeleteGraph(schandle[i]);
            }
        }
    }
}

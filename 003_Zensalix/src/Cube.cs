/*
 * Draws a box whose six faces each carry an animated image, or, for characters, one sprite that
 * either faces the camera or lies on a face quad. The constructor fills a missing size from the
 * first usable image and runs Init. Init builds a quad per face from VERTEXBASE, scales its UVs,
 * lays out and turns the corners, and moves them to position. Each pos0 to pos7 setter writes its
 * corner into every face vertex that shares it as well as into positions, and RefreshVertex
 * re-runs those setters when positions has moved on without them. Run moves the box by velocity,
 * following any object it rides, and Draw renders it, blinking while damaged.
 */
using System;
using DxLibDLL;
using static DxLibDLL.DX;
using static Zensalix.Config;

namespace Zensalix
{
    /// <summary>
    /// 面ごとに画像を貼る直方体のゲームオブジェクト。
    /// </summary>
    public class Cube : Box
    {
        #region フィールド

        /// <summary>
        /// 画像のハンドルたち。添え字は面と何枚目か。
        /// </summary>
        private int[][] grahandles;

        /// <summary>
        /// 画像の大きさの倍率。キャラクターなら前方画像。
        /// </summary>
        private float scale;

        /// <summary>
        /// この箱の面の頂点たち。
        /// </summary>
        private VERTEX3D[][] vertexes;

        /// <summary>
        /// 座標。
        /// </summary>
        private VECTOR pos;

        /// <summary>
        /// Drives a squash and stretch bounce that runs while anime2type is above zero. The
        /// anime2add values are added to the position and scale of the camera-facing sprite in
        /// Draw, and isanime2loop restarts the timer when it reaches zero.
        /// </summary>
        public Timer anime2timer = new Timer(16);

        public int anime2type;
        public float anime2addscalex;
        public float anime2addscaley;
        public float anime2addx;
        public float anime2addy;
        public bool isanime2loop = true;
        #endregion

        #region プロパティ

        public override VECTOR position
        {
            get
            {
                return pos;
            }
            set
            {
                pos = value;
            }
        }

        /// <summary>
        /// Corner 0 is written into faces 0, 2 and 5, and each corner setter below does the same
        /// for its own faces. Each face's two triangles share one diagonal, so corners 0 and 6
        /// appear three times and the other six corners five times, filling all 36 vertex slots.
        /// </summary>
        public override VECTOR pos0
        {
            get { return positions[0]; }
            set
            {
                vertexes[0][0].pos = value;
                vertexes[2][0].pos = value;
                vertexes[5][0].pos = value;
                positions[0] = value;
            }
        }

        public override VECTOR pos1
        {
            get { return positions[1]; }
            set
            {
                vertexes[0][1].pos = value;
                vertexes[0][3].pos = value;
                vertexes[3][0].pos = value;
                vertexes[5][1].pos = value;
                vertexes[5][3].pos = value;
                positions[1] = value;
            }
        }

        public override VECTOR pos2
        {
            get { return positions[2]; }
            set
            {
                vertexes[0][5].pos = value;
                vertexes[3][2].pos = value;
                vertexes[3][4].pos = value;
                vertexes[4][1].pos = value;
                vertexes[4][3].pos = value;
                positions[2] = value;
            }
        }

        public override VECTOR pos3
        {
            get { return positions[3]; }
            set
            {
                vertexes[0][2].pos = value;
                vertexes[0][4].pos = value;
                vertexes[2][2].pos = value;
                vertexes[2][4].pos = value;
                vertexes[4][0].pos = value;
                positions[3] = value;
            }
        }

        public override VECTOR pos4
        {
            get { return positions[4]; }
            set
            {
                vertexes[1][0].pos = value;
                vertexes[2][1].pos = value;
                vertexes[2][3].pos = value;
                vertexes[5][2].pos = value;
                vertexes[5][4].pos = value;
                positions[4] = value;
            }
        }

        public override VECTOR pos5
        {
            get { return positions[5]; }
            set
            {
                vertexes[1][1].pos = value;
                vertexes[1][3].pos = value;
                vertexes[3][1].pos = value;
                vertexes[3][3].pos = value;
                vertexes[5][5].pos = value;
                positions[5] = value;
            }
        }

        public override VECTOR pos6
        {
            get { return positions[6]; }
            set
            {
                vertexes[1][5].pos = value;
                vertexes[3][5].pos = value;
                vertexes[4][5].pos = value;
                positions[6] = value;
            }
        }

        public override VECTOR pos7
        {
            get { return positions[7]; }
            set
            {
                vertexes[1][2].pos = value;
                vertexes[1][4].pos = value;
                vertexes[2][5].pos = value;
                vertexes[4][2].pos = value;
                vertexes[4][4].pos = value;
                positions[7] = value;
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Each shorter constructor passes false for the options it lacks (looping, character mode
        /// or camera facing) and ends in the eight-argument one.
        /// </summary>
        public Cube(VECTOR vp, VECTOR vs, VECTOR vr, int[][] grahandles, bool ischara)
            : this(vp, vs, vr, grahandles, false, false, ischara)
        {
        }

        public Cube(VECTOR vp, VECTOR vs, VECTOR vr, bool isimagecamerafront, int[][] grahandles, bool ischara)
            : this(vp, vs, vr, grahandles, false, false, ischara, isimagecamerafront)
        {
        }

        public Cube(VECTOR vp, VECTOR vs, VECTOR vr, int[][] grahandles, bool isloopx, bool isloopy)
            : this(vp, vs, vr, grahandles, isloopx, isloopy, false)
        {
        }

        public Cube(VECTOR vp, VECTOR vs, VECTOR vr, int[][] grahandles, bool isloopx, bool isloopy, bool ischara)
            : this(vp, vs, vr, grahandles, isloopx, isloopy, ischara, false)
        {
        }

        public Cube(VECTOR vp, VECTOR vs, VECTOR vr, int[][] grahandles, bool isloopx, bool isloopy, bool ischara,
            bool isimagecamerafront)
        {
            // Each cube takes the next serial number from the shared counter.
            idserial = idserialtotal++;
            position = vp;
            radian = vr;
            this.ischara = ischara;
            this.isimagecamerafront = isimagecamerafront;
            SetGraphs(grahandles);
            size = vs;
            // A zero width or height is filled from the first face whose first handle is not -5,
            // the marker Draw skips. If no face qualifies, w and h stay 1.
            if (Width == 0 || Height == 0)
            {
                float w, h;
                w = h = 1;
                for (int i = 0; i < grahandles.Length; i++)
                {
                    if (grahandles[i][0] != -5)
                    {
                        DX.GetGraphSizeF(grahandles[i][0], out w, out h);
                        break;
                    }
                }
                // A nonzero Width acts here as a scale on the image size: vs.x 2 with a 64 by 32
                // image gives Height 64 and Width 128. Height is set first because it needs the
                // unscaled Width. Otherwise both come straight from the image, replacing any
                // nonzero Height.
                if (Width != 0)
                {
                    Height = h * Width;
                    Width = w * Width;
                }
                else
                {
                    Width = w;
                    Height = h;
                }
            }
            if (Depth == 0)
            {
                // Depth falls back to 50 when given as zero.
                Depth = 50;
            }
            IsTexLoopU = isloopx;
            IsTexLoopV = isloopy;
            Init();
            // Init has moved position to the box centre, so positionzero records that centre
            // rather than vp.
            positionzero = position;
        }

        #endregion

        #region メソッド（public）

        public override void Init()
        {
            base.Init();
            vertexes = new VERTEX3D[6][];
            for (int i = 0; i < vertexes.Length; i++)
            {
                float w, h, rw, rh;
                // grahandles needs an entry for each of the six faces, indexed by Surface, and
                // only frame 0 is measured.
                DX.GetGraphSizeF(grahandles[i][0], out w, out h);
                // rw and rh are how many image widths and heights fit across the face: front and
                // back use Width by Height, left and right Depth by Height, and top and bottom
                // Width by Depth. For example, Width 200 over a 50-pixel image gives rw 4.
                switch ((Surface)i)
                {
                    case Surface.front:
                    case Surface.back:
                        rw = Width / w;
                        rh = Height / h;
                        if (w > 0)
                        {
                            // scale, used for the camera-facing sprite in Draw, is Width over the
                            // width of the front or back image, so that sprite is sized to Width.
                            scale = rw;
                        }
                        break;
                    case Surface.left:
                    case Surface.right:
                        rw = Depth / w;
                        rh = Height / h;
                        break;
                    case Surface.top:
                    case Surface.bottom:
                        rw = Width / w;
                        rh = Depth / h;
                        break;
                    default:
                        rw = rh = 1;
                        break;
                }
                // Each face gets its own copy of VERTEXBASE, so the UV changes and corner writes
                // that follow leave the template untouched.
                vertexes[i] = (VERTEX3D[])VERTEXBASE.Clone();

                // Character faces drawn on quads mirror u as 1 - u and scale it by rw. Other faces
                // scale u, v or both only when looping is on, so with rw 4 a base u of 1 becomes 4
                // and the image tiles.
                if (ischara && !isimagecamerafront)
                {
                    for (int j = 0; j < vertexes[i].Length; j++)
                    {
                        vertexes[i][j].u = (1 - vertexes[i][j].u) * rw;
                    }
                }
                else
                {
                    if (IsTexLoopU || IsTexLoopV)
                    {
                        for (int j = 0; j < vertexes[i].Length; j++)
                        {
                            if (IsTexLoopU)
                            {
                                vertexes[i][j].u *= rw;
                            }
                            if (IsTexLoopV)
                            {
                                vertexes[i][j].v *= rh;
                            }
                        }
                    }
                }
            }
            
            if (ischara)
            {
                // Characters recentre and turn their base points here, before those points are
                // copied into the corners.
                InitCharaBasePositions();
            }

            //頂点の初期値たち。
            pos0 = basepositions[0];
            pos1 = basepositions[1];
            pos2 = basepositions[2];
            pos3 = basepositions[3];
            pos4 = basepositions[4];
            pos5 = basepositions[5];
            pos6 = basepositions[6];
            pos7 = basepositions[7];
            pos8 = basepositions[8];
            pos9 = basepositions[9];

            //回転
            if (radian.y != 0)
            {
                MATRIX mat;
                // The Y turn acts on origin-based points, so a plain box pivots round its local
                // origin and a character round its centre, before either is moved to position.
                mat = DX.MGetRotY(radian.y);
                pos0 = DX.VTransform(pos0, mat);
                pos1 = DX.VTransform(pos1, mat);
                pos2 = DX.VTransform(pos2, mat);
                pos3 = DX.VTransform(pos3, mat);
                pos4 = DX.VTransform(pos4, mat);
                pos5 = DX.VTransform(pos5, mat);
                pos6 = DX.VTransform(pos6, mat);
                pos7 = DX.VTransform(pos7, mat);
                pos8 = DX.VTransform(pos8, mat);
                pos9 = DX.VTransform(pos9, mat);
            }
            if (radian.z != 0)
            {
                MATRIX mat;
                VECTOR v;
                // The Z tilt turns about the depth edge from corner 0 to corner 4, after any Y
                // turn. Afterwards bottom corners 0, 1, 4 and 5 take the x and z of corners 3, 2,
                // 7 and 6 but keep their own y, so the side edges stay upright and the block
                // becomes a sheared slope.
                v = DX.VNorm(DX.VSub(pos4, pos0));
                mat = DX.MGetRotAxis(v, radian.z);
                pos0 = DX.VTransform(pos0, mat);
                pos1 = DX.VTransform(pos1, mat);
                pos2 = DX.VTransform(pos2, mat);
                pos3 = DX.VTransform(pos3, mat);
                pos4 = DX.VTransform(pos4, mat);
                pos5 = DX.VTransform(pos5, mat);
                pos6 = DX.VTransform(pos6, mat);
                pos7 = DX.VTransform(pos7, mat);
                pos8 = DX.VTransform(pos8, mat);
                pos9 = DX.VTransform(pos9, mat);
                //補正
                pos0 = DX.VGet(pos3.x, pos0.y, pos3.z);
                pos1 = DX.VGet(pos2.x, pos1.y, pos2.z);
                pos4 = DX.VGet(pos7.x, pos4.y, pos7.z);
                pos5 = DX.VGet(pos6.x, pos5.y, pos6.z);
            }

            //--現座標のオフセット--
            pos0 = DX.VAdd(pos0, position);
            pos1 = DX.VAdd(pos1, position);
            pos2 = DX.VAdd(pos2, position);
            pos3 = DX.VAdd(pos3, position);
            pos4 = DX.VAdd(pos4, position);
            pos5 = DX.VAdd(pos5, position);
            pos6 = DX.VAdd(pos6, position);
            pos7 = DX.VAdd(pos7, position);
            pos8 = DX.VAdd(pos8, position);
            pos9 = DX.VAdd(pos9, position);
            // Taking off basepositions[0] again puts corner 0 exactly on position when there is no
            // rotation, since it was basepositions[0] plus position.
            if (ischara)
            {
                pos0 = DX.VSub(pos0, basepositions[0]);
                pos1 = DX.VSub(pos1, basepositions[0]);
                pos2 = DX.VSub(pos2, basepositions[0]);
                pos3 = DX.VSub(pos3, basepositions[0]);
                pos4 = DX.VSub(pos4, basepositions[0]);
                pos5 = DX.VSub(pos5, basepositions[0]);
                pos6 = DX.VSub(pos6, basepositions[0]);
                pos7 = DX.VSub(pos7, basepositions[0]);
                pos8 = DX.VSub(pos8, basepositions[0]);
                pos9 = DX.VSub(pos9, basepositions[0]);
            }

            RefreshPositionsChecker();

            // The centre is the midpoint of opposite corners 0 and 6, and it becomes position,
            // posc, the first history entry and the reference for RefreshDirection.
            position = DX.VAdd(DX.VScale(DX.VSub(pos6, pos0), 0.5f), pos0);

            posc = position;
            positionpres.Add(position);
            radianpre = radian;
            RefreshDirection();
        }

        /// <summary>
        /// このクラスが管理してるリソースを解放します。
        /// </summary>
        public void Dispose()
        {
            // The release is guarded by disposed, but base.Dispose runs on every call.
            if (!disposed)
            {
                for (int i = 0; i < grahandles.Length; i++)
                {
                    grahandles[i] = null;
                }
                grahandles = null;
                for (int i = 0; i < vertexes.Length; i++)
                {
                    vertexes[i] = null;
                }
                vertexes = null;
                shadow.Dispose();
            }
            base.Dispose();
        }

        public override void SetLinkBox(GameObject3D linkbox, Surface surface, bool istop, bool isright, bool iswfull, bool ishfull, bool isdfull)
        {
            // Adds linkbox's rotation to this one and rebuilds the corners, then moves this box so
            // matching corners meet. For right and left, istop chooses whether top corners or
            // bottom corners are joined. For example, on the right with istop, corner 3 of this
            // box moves onto corner 2 of linkbox.
            VECTOR vmove;

            //反対の面につられて回転
            radian = DX.VAdd(linkbox.radian, radian);
            RefreshPositions();

            //高さ調整
            switch (surface)
            {
                case Surface.right:
                case Surface.left:
                    if (istop)
                    {
                        if (surface == Surface.right)
                        {
                            vmove = DX.VSub(linkbox.pos2, pos3);
                        }
                        else
                        {
                            vmove = DX.VSub(linkbox.pos3, pos2);
                        }
                    }
                    else
                    {
                        if (surface == Surface.right)
                        {
                            vmove = DX.VSub(linkbox.pos1, pos0);
                        }
                        else
                        {
                            vmove = DX.VSub(linkbox.pos0, pos1);
                        }
                    }
                    RefreshPosX(vmove);
                    // After the shift, the corners on the joined edge are overwritten with
                    // linkbox's corners, so both boxes share exact points even when their shapes
                    // differ. With istop, the lower joined corners keep their own y and take only
                    // linkbox's x and z.
                    if (istop)
                    {
                        if (surface == Surface.right)
                        {
                            pos0 = DX.VGet(linkbox.pos1.x, pos0.y, linkbox.pos1.z);
                            pos4 = DX.VGet(linkbox.pos5.x, pos4.y, linkbox.pos5.z);
                            pos7 = linkbox.pos6;
                        }
                        else
                        {
                            pos1 = DX.VGet(linkbox.pos0.x, pos1.y, linkbox.pos0.z);
                            pos5 = DX.VGet(linkbox.pos4.x, pos5.y, linkbox.pos4.z);
                            pos6 = linkbox.pos7;
                        }
                    }
                    else
                    {
                        if (surface == Surface.right)
                        {
                            pos4 = linkbox.pos5;
                            pos0 = linkbox.pos1;
                        }
                        else
                        {
                            pos5 = linkbox.pos4;
                            pos1 = linkbox.pos0;
                        }
                    }
                    break;
                case Surface.front:
                case Surface.back:
                case Surface.top:
                    // Front, back and top make linkbox the object this box rides, which Run then
                    // follows. They shift the box by linkbox's pos11 and return early without
                    // updating positionzero. Any other surface returns with only the added
                    // rotation applied.
                    overobject = linkbox;
                    vmove = linkbox.pos11;
                    RefreshPosX(vmove);
                    RefreshPositionsChecker();
                    radianpre = radian;
                    return;
                default:
                    return;
            }
            RefreshPositionsChecker();
            radianpre = radian;
            positionzero = position;
        }

        private void RefreshPosX(VECTOR vmove)
        {
            // Moves the ten laid-out points through their setters, so the face vertices follow,
            // then recomputes the centre. Slots 11 to 16 are not moved.
            pos0 = DX.VAdd(pos0, vmove);
            pos1 = DX.VAdd(pos1, vmove);
            pos2 = DX.VAdd(pos2, vmove);
            pos3 = DX.VAdd(pos3, vmove);
            pos4 = DX.VAdd(pos4, vmove);
            pos5 = DX.VAdd(pos5, vmove);
            pos6 = DX.VAdd(pos6, vmove);
            pos7 = DX.VAdd(pos7, vmove);
            pos8 = DX.VAdd(pos8, vmove);
            pos9 = DX.VAdd(pos9, vmove);
            position = DX.VAdd(DX.VScale(DX.VSub(pos6, pos0), 0.5f), pos0);
            posc = position;
        }

        public void RefreshVertex()
        {
            // When positions changes without the setters, the face vertices fall behind. Comparing
            // only corner 0 with its first vertex detects that, and re-assigning every slot copies
            // corners 0 to 7 back into the vertices; slots 8 to 16 just write themselves back.
            if (!pos0.Equals(vertexes[0][0].pos))
            {
                pos0 = positions[0];
                pos1 = positions[1];
                pos2 = positions[2];
                pos3 = positions[3];
                pos4 = positions[4];
                pos5 = positions[5];
                pos6 = positions[6];
                pos7 = positions[7];
                pos8 = positions[8];
                pos9 = positions[9];
                posc = positions[10];
                pos11 = positions[11];
                pos12 = positions[12];
                pos13 = positions[13];
                pos14 = positions[14];
                pos15 = positions[15];
                pos16 = positions[16];
            }
        }

        public override void Run()
        {
            base.Run();
            // Boxes outside the view skip movement and animation unless IsInitAction is set.
            if (!iscamera && !IsInitAction)
            {
                return;
            }

            // b means moving or facing toward negative x. With no overobject it is !isright, so
            // the facing update below leaves isright unchanged.
            bool b = !isright;
            // While riding an object, horizontal speed is redirected along that object's flattened
            // direction, with the sign taken from x. For example, velocity (-3, y, 4) has size 5,
            // which becomes -5, and x and z become -5 times the direction's x and z; y is kept.
            if (overobject != null)
            {
                VECTOR od = overobject.direction;
                od.y = 0;
                VECTOR v = velocity;
                v.y = 0;
                b = v.x < 0;
                float size = VSize(v);
                if (b)
                {
                    size = -size;
                }
                v = DX.VScale(od, size);
                velocity.x = v.x;
                velocity.z = v.z;
                if (ischara)
                {
                    //キャラクターの場合、追従を回転に反映
                    if (isright)
                    {
                        // The character's yaw is set a quarter turn off the ridden object's yaw,
                        // one way for each facing.
                        radian.y = overobject.radian.y - DX.DX_PI_F / 2;
                    }
                    else
                    {
                        radian.y = overobject.radian.y + DX.DX_PI_F / 2;
                    }
                }
            }
            //反映
            if (!IsNotChangeVelocity)
            {
                if (velocity.x != 0 || velocity.z != 0)
                {
                    // Unless facing is forced, yaw is derived from horizontal velocity and shifted
                    // by a quarter turn. It is then wrapped to stay above -π, so -3π/2 becomes
                    // π/2.
                    if (!isrightforce)
                    {
                        isright = !b;
                        float sita = -Common.GetAtan2(velocity.z, velocity.x);
                        sita -= DX.DX_PI_F / 2;
                        if (sita <= -DX.DX_PI_F)
                        {
                            sita += DX.DX_PI_F * 2;
                        }
                        radian.y = sita;
                    }
                }
            }
            //位置だけ
            position = DX.VAdd(position, velocity);
            SetObjParentPosition();
            RefreshPositions();
            RefreshVertex();
            Refresh();
            damagetimer.Run();
            if (anime2type > 0)
            {
                // The bounce advances only while animetimer is zero. Above two thirds of timermax
                // the y offset drops by 6, width grows by 0.02 and height shrinks by 0.05; above
                // one third the steps reverse; otherwise all offsets are reset to 0.
                if (animetimer.IsZero)
                {
                    anime2timer.Run();
                    if (anime2timer.timer > anime2timer.timermax / 3 * 2)
                    {
                        anime2addx = 0;
                        anime2addy -= 12 * 0.5f;
                        anime2addscalex += 0.02f;
                        anime2addscaley -= 0.05f;
                    }
                    else if (anime2timer.timer > anime2timer.timermax / 3)
                    {
                        anime2addx = 0;
                        anime2addy += 12 * 0.5f;
                        anime2addscalex -= 0.02f;
                        anime2addscaley += 0.05f;
                    }
                    else
                    {
                        anime2addx = 0;
                        anime2addy = 0;
                        anime2addscalex = 0;
                        anime2addscaley = 0;
                    }
                    if (anime2timer.IsZero)
                    {
                        if (isanime2loop)
                        {
                            anime2timer.Start();
                        }
                    }
                }
            }
        }

        public override void RunOut()
        {
            base.RunOut();
            // Brings the face vertices back in line with positions after base.RunOut.
            RefreshVertex();
        }

        public override void Draw()
        {
            if (!iscamera)
            {
                return;
            }
            DX.SetTextureAddressModeUV(texturemodeu, texturemodev);
            // While damagetimer runs, steps with an even count draw at alpha 100, so the box
            // blinks; ResetAlpha below restores the alpha.
            if (!damagetimer.IsZero)
            {
                if ((damagetimer.timer % 2) == 0)
                {
                    SetAlpha(100);
                }
            }
            // Characters draw one image only. Camera-facing ones use a sprite centred at Width/2,
            // Height/2 with the bounce offsets, turned over horizontally when isright. The others
            // put the front image on the back quad when facing right and on the front quad when
            // facing left, using the u values mirrored in Init.
            if (ischara)
            {
                if (isright)
                {
                    if (isimagecamerafront)
                    {
                        DX.DrawRota2Graph3D(
                            X + anime2addx, //横
                            Y + anime2addy, //縦
                            Z, //奥
                            Width / 2,
                            Height / 2,
                            (float)(scale + anime2addscalex),
                            (float)(scale + anime2addscaley), 0,
                            grahandles[0][idanime], 1/*TRUE*/, 1/*TRUE*/);
                    }
                    else
                    {
                        DX.DrawPolygon3D(vertexes[(int)Surface.back], 2, grahandles[(int)Surface.front][idanime], 1/*TRUE*/);
                    }
                }
                else
                {
                    if (isimagecamerafront)
                    {
                        DX.DrawRota2Graph3D(
                            X + anime2addx, //横
                            Y + anime2addy, //縦
                            Z, //奥
                            Width / 2,
                            Height / 2,
                            (float)(scale + anime2addscalex),
                            (float)(scale + anime2addscaley), 0,
                            grahandles[0][idanime], 1/*TRUE*/, 0/*FALSE*/);
                    }
                    else
                    {
                        DX.DrawPolygon3D(vertexes[(int)Surface.front], 2, grahandles[(int)Surface.front][idanime], 1/*TRUE*/);
                    }
                }
            }
            else
            {
                // Non-character boxes draw each face whose current frame handle is not -5, two
                // triangles per face. idanimemax comes from face 0, so every face needs at least
                // that many frames.
                for (int i = 0; i < vertexes.Length; i++)
                {
                    if (grahandles[i][idanime] == -5)
                        continue;
                    DX.DrawPolygon3D(vertexes[i], 2, grahandles[i][idanime], 1/*TRUE*/);
                }
            }
            ResetAlpha();
            shadow.Draw();
            DrawDebug();
        }

        public override void SetAlpha(int alpha)
        {
            Common.SetAlpha(alpha);
        }

        public override void ResetAlpha()
        {
            Common.ResetAlpha();
        }

        public override void DrawHistory()
        {
        }

        public override void AddUV(float u, float v)
        {
            // Scrolls the texture on every face by offsetting each vertex's UV. The offsets add up
            // until Init rebuilds the vertices from VERTEXBASE.
            for (int i = 0; i < vertexes.Length; i++)
            {
                for (int j = 0; j < vertexes[i].Length; j++)
                {
                    vertexes[i][j].u += u;
                    vertexes[i][j].v += v;
                }
            }
        }

        public override void SetIdAnime(int idanime)
        {
            this.idanime = idanime;
            animetimer.timer = 1;
        }

        public override void SetGraphs(int[][] grahandles)
        {
            // idanimemax is taken from face 0's frame count, and the frame is reset to 0.
            this.grahandles = grahandles;
            idanimemax = grahandles[0].Length;
            SetIdAnime(0);
        }

        public override void SetTexture(int grahandle, int idtexture)
        {
            ;
        }

        /// <summary>
        /// ３Ｄモデルのメッシュのみを可視や不可視にする。
        /// </summary>
        /// <param name="isvisible">可視化か不可視化</param>
        /// <param name="idmesh">メッシュのインデックス</param>
        public override void SetMeshVisible(bool isvisible, int idmesh)
        {

        }

        public override void RunOutObs()
        {
            // Lowers the box by the absolute vertical speed and brings the vertices in line. It
            // then stretches the box: corners 6 and 7 become corners 2 and 3 plus the full
            // velocity, and eight face vertices belonging to corners 2 to 5 are pushed by velocity
            // directly, so those vertices no longer match their stored corners.
            RefreshCamera();
            VECTOR velocityx = velocity;
            velocityx.x = velocityx.z = 0;
            // Using the negative absolute value means this step never raises y, whatever the sign
            // of velocity.y.
            velocityx.y = -Common.GetAbs(velocityx.y);
            position = DX.VAdd(position, velocityx);
            RefreshVertex();
            velocityx = velocity;
            pos6 = DX.VAdd(pos2, velocityx);
            pos7 = DX.VAdd(pos3, velocityx);
            vertexes[4][0].pos = DX.VAdd(vertexes[4][0].pos, velocityx);
            vertexes[4][1].pos = DX.VAdd(vertexes[4][1].pos, velocityx);
            vertexes[1][0].pos = DX.VAdd(vertexes[1][0].pos, velocityx);
            vertexes[1][1].pos = DX.VAdd(vertexes[1][1].pos, velocityx);
            vertexes[2][3].pos = DX.VAdd(vertexes[2][3].pos, velocityx);
            vertexes[2][4].pos = DX.VAdd(vertexes[2][4].pos, velocityx);
            vertexes[3][3].pos = DX.VAdd(vertexes[3][3].pos, velocityx);
            vertexes[3][4].pos = DX.VAdd(vertexes[3][4].pos, velocityx);
            RefreshPositions();
            outtimer.Run();
        }
        #endregion
    }
}

/*
 * Extends the base entity with a box shape: corner points pos0–pos9, a centre point posc, and
 * helper points pos11–pos16 derived from the corners. Refresh records position and rotation
 * history and steers auto-moving objects. RefreshPositions then shifts the corners or rebuilds
 * them from basepositions, and RefreshPositionsChecker derives edge midpoints, edge vectors and
 * direction. The box collision helpers test this object's vertical edges against a target's faces
 * and resolve landings, side pushes and head bumps by moving position and stopping vertical
 * motion. Run clears the contact flags those helpers set, while SetOut and RunOut drive knock-away
 * motion until the out timer expires.
 */
using System;
using DxLibDLL;


namespace Zensalix
{
    /// <summary>
    /// オブジェクト基底クラス
    /// </summary>
    public abstract class GameObject3D : GameObject, IDisposable
    {
        /// <summary>
        /// length follows the six faces, so its value, 6, is the face count.
        /// </summary>
        public enum Surface
        {
            front,
            back,
            left,
            right,
            top,
            bottom,
            length
        }
        /// <summary>
        /// POLYGONNUM is derived from it: 6 - 4 = 2.
        /// </summary>
        public const int POLYGONPOINTNUM = 6;
        public const int POLYGONNUM = POLYGONPOINTNUM - 4;
        /// <summary>
        /// RefreshPositions updates every entry of a positions array shorter than POSPLANENUM, but
        /// only the first POSBOXNUM entries of a longer one.
        /// </summary>
        public const int POSPLANENUM = 5;
        public const int POSBOXNUM = 10;
        public static int idserialtotal = 0;
        public string name;
        public bool isnodetect;
        public bool isdetectnodamage;
        //識別子
        public string idgraphdata = "0";
        public bool ishide;
        public string eventvalue;
        public bool ischara;
        public bool isimagecamerafront;
        public bool isblockjump;
        public bool isnotevent;
        public bool isevented;
        public bool islinkparent;
        public bool isanime;
        public bool isstand;
        public bool isstandpre;
        public bool isright;
        public bool isrightpre;
        public bool isblockbottom;
        public bool isobstop;
        public bool isobs;
        public int texturemodeu;
        public int texturemodev;
        public GameObject3D topobject;

        /// <summary>
        /// ポジションに変化がないか
        /// </summary>
        public abstract bool IsNotChangePosition { get; }

        /// <summary>
        /// Damage is allowed only once nodamagetimer, ticked in Run, has run down to zero.
        /// </summary>
        public bool IsAllowDamage
        {
            get {
                return nodamagetimer.IsZero;
            }
        }

        /// <summary>
        /// 0
        /// </summary>
        public abstract DX.VECTOR pos0 { get; set; }
        /// <summary>
        /// 1
        /// </summary>
        public abstract DX.VECTOR pos1 { get; set; }
        /// <summary>
        /// 2
        /// </summary>
        public abstract DX.VECTOR pos2 { get; set; }
        /// <summary>
        /// 3
        /// </summary>
        public abstract DX.VECTOR pos3 { get; set; }
        /// <summary>
        /// 4
        /// </summary>
        public abstract DX.VECTOR pos4 { get; set; }
        /// <summary>
        /// 5
        /// </summary>
        public abstract DX.VECTOR pos5 { get; set; }
        /// <summary>
        /// 6
        /// </summary>
        public abstract DX.VECTOR pos6 { get; set; }
        /// <summary>
        /// 7
        /// </summary>
        public abstract DX.VECTOR pos7 { get; set; }
        /// <summary>
        /// 8
        /// </summary>
        public abstract DX.VECTOR pos8 { get; set; }
        /// <summary>
        /// 9
        /// </summary>
        public abstract DX.VECTOR pos9 { get; set; }
        /// <summary>
        /// 中点
        /// </summary>
        public abstract DX.VECTOR posc { get; set; }
        /// <summary>
        /// 11左
        /// </summary>
        public abstract DX.VECTOR pos11 { get; set; }
        /// <summary>
        /// 12右
        /// </summary>
        public abstract DX.VECTOR pos12 { get; set; }
        /// <summary>
        /// 13角2-3
        /// </summary>
        public abstract DX.VECTOR pos13 { get; set; }
        /// <summary>
        /// 14角7-6
        /// </summary>
        public abstract DX.VECTOR pos14 { get; set; }
        /// <summary>
        /// 15角7-3
        /// </summary>
        public abstract DX.VECTOR pos15 { get; set; }
        /// <summary>
        /// 16角2-6
        /// </summary>
        public abstract DX.VECTOR pos16 { get; set; }
        /// <summary>
        /// u方向をループ
        /// </summary>
        public bool IsTexLoopU
        {
            get { return texturemodeu == 1; }
            // True stores mode 1 and false stores mode 3; the getter reports true only for 1, so
            // any other stored mode reads as false.
            set {
                if (value) {
                    texturemodeu = 1;
                } else {
                    texturemodeu = 3;
                }
            }
        }
        /// <summary>
        /// v方向をループ
        /// </summary>
        public bool IsTexLoopV
        {
            get { return texturemodev == 1; }
            // Same 1 and 3 mapping as IsTexLoopU, for the v direction.
            set {
                if (value) {
                    texturemodev = 1;
                } else {
                    texturemodev = 3;
                }
            }
        }

        /// <summary>
        /// Bottom-centre point: position plus the y of basepositions[8] lowered by radius, with x
        /// and z zeroed. With basepositions[8].y at -50, radius 10 and Y 100, posbc.y is 40. The
        /// setter subtracts the same offset, so position moves until posbc equals the given value.
        /// basepositions needs at least nine entries.
        /// </summary>
        public DX.VECTOR posbc
        {
            get {
                DX.VECTOR v = basepositions[8];
                v.x = 0;
                v.y -= radius;
                v.z = 0;
                v = DX.VAdd(position, v);
                return v;
            }
            set {
                DX.VECTOR v = basepositions[8];
                v.x = 0;
                v.y -= radius;
                v.z = 0;
                v = DX.VSub(value, v);
                position = v;
            }
        }

        public abstract void SetTexture(int grahandle, int idtexture);
        public abstract void SetMeshVisible(bool isvisible, int idmesh);
        public abstract void SetAlpha(int alpha);
        public abstract void ResetAlpha();
        public abstract void SetLinkBox(GameObject3D linkbox, Surface surface, bool istop, bool isright,
            bool iswfull, bool ishfull, bool isdfull);
        public abstract void RunOutObs();
        public abstract void AddUV(float u, float v);
        public abstract void SetIdAnime(int idanime);
        public abstract void SetGraphs(int[][] grahandles);

        #region GameProcess メンバ

        public override void Init()
        {
            base.Init();
        }

        #endregion

        #region GameObjectbase メンバ

        /// <summary>
        /// Same four-plane footprint test as GameObject.IsOverBox, but for any point against this
        /// object's own corners.
        /// </summary>
        public bool IsOverBox(DX.VECTOR target)
        {
            DX.VECTOR pos, vef12 = new DX.VECTOR(), vef14 = new DX.VECTOR();
            pos = pos3;
            DX.VECTOR s1 = DX.VSub(target, pos);
            pos = pos13;
            float r1 = DX.VDot(pos, s1);

            pos = pos6;
            DX.VECTOR s2 = DX.VSub(target, pos);
            pos = pos14;
            float r2 = DX.VDot(pos, s2);

            pos = pos3;
            vef12 = DX.VSub(target, pos);
            pos = pos15;
            float r3 = DX.VDot(pos, vef12);

            pos = pos6;
            vef14 = DX.VSub(target, pos);
            pos = pos16;
            float r4 = DX.VDot(pos, vef14);

            return r1 >= 0 && r2 >= 0 && r3 >= 0 && r4 >= 0;
        }

        /// <summary>
        /// ポインタへの当たり判定
        /// </summary>
        /// <param name="target"></param>
        /// <returns>-1:場を通貨,0:左に移動済みなので当たらない,1:下,2:上,3:サイド</returns>
        public int SetBoxDetect(GameObject3D target)
        {
            // Actual results: 5 after landing through SetBoxDetectBottom, 3 after a side push, 4
            // after a head bump, and -1 for no contact or when the target is outside camera range.
            int isdetect = -1;
            if (!target.iscamera)
            {
                return isdetect;
            }
            // isoverbox holds SetOverDetect's result, which is true when this object is outside
            // the target's footprint; isnoover forces the inside branch.
            Boolean isoverbox;
            if (isnoover)
            {
                isoverbox = false;
            }
            else
            {
                isoverbox = SetOverDetect(target);
                // Inside a jump-through block while velocitypre.y is positive, no contact is
                // reported, so the object passes up through it.
                if ((!isoverbox) && target.isblockjump)
                {
                    if (this.velocitypre.y > 0)
                    {
                        return isdetect;
                    }
                }
            }
            DX.HITRESULT_LINE hitresult1, hitresult2;
            // Both vertical edges, pos1–pos7 and pos0–pos6, are tried against the two triangles of
            // the target's face pos2/pos3/pos6/pos7; the first hit that SetBoxDetectBottom accepts
            // ends the method.
            if (!isoverbox)
            {
                hitresult1 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos2, target.pos3, target.pos7);
                hitresult2 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos2, target.pos6, target.pos7);
                if (hitresult1.HitFlag == 1)
                {
                    isdetect = SetBoxDetectBottom(hitresult1, target);
                    if (isdetect != -1) { return isdetect; }
                }
                if (hitresult2.HitFlag == 1)
                {
                    isdetect = SetBoxDetectBottom(hitresult2, target);
                    if (isdetect != -1) { return isdetect; }
                }
                hitresult1 = DX.HitCheck_Line_Triangle(pos0, pos6, target.pos2, target.pos3, target.pos7);
                hitresult2 = DX.HitCheck_Line_Triangle(pos0, pos6, target.pos2, target.pos6, target.pos7);
                if (hitresult1.HitFlag == 1)
                {
                    isdetect = SetBoxDetectBottom(hitresult1, target);
                    if (isdetect != -1) { return isdetect; }
                }
                if (hitresult2.HitFlag == 1)
                {
                    isdetect = SetBoxDetectBottom(hitresult2, target);
                    if (isdetect != -1) { return isdetect; }
                }
                // A jump-through block only supports from above, so its sides and underside are
                // not tested.
                if (target.isblockjump)
                {
                    return isdetect;
                }
            }
            // Side faces: a hit on the pos0/pos3/pos4/pos7 triangles pushes with isblockright
            // false, and a hit on pos1/pos2/pos5/pos6 pushes with true. Only the pos1–pos7 edge is
            // tested here.
            hitresult1 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos0, target.pos3, target.pos4);
            hitresult2 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos4, target.pos7, target.pos3);
            if (hitresult1.HitFlag == 1)
            {
                SetBoxDetectSide(hitresult1, pos1, false);
                isdetect = 3;
            }
            else if (hitresult2.HitFlag == 1)
            {
                SetBoxDetectSide(hitresult2, pos1, false);
                isdetect = 3;
            }
            else
            {
                hitresult1 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos1, target.pos2, target.pos5);
                hitresult2 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos5, target.pos6, target.pos2);
                if (hitresult1.HitFlag == 1)
                {
                    SetBoxDetectSide(hitresult1, pos1, true);
                    isdetect = 3;
                }
                else if (hitresult2.HitFlag == 1)
                {
                    SetBoxDetectSide(hitresult2, pos1, true);
                    isdetect = 3;
                }
                else
                {
                    // Head bumps are checked only when isstand is false and the object is inside
                    // the footprint.
                    if (isstand || isoverbox)
                    {
                        return isdetect;
                    }
                    hitresult1 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos0, target.pos1, target.pos4);
                    hitresult2 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos1, target.pos4, target.pos5);
                    if (hitresult1.HitFlag == 1)
                    {
                        SetBoxDetectTop(hitresult1, target);
                        isdetect = 4;
                    }
                    else if (hitresult2.HitFlag == 1)
                    {
                        SetBoxDetectTop(hitresult2, target);
                        isdetect = 4;
                    }
                }
            }

            return isdetect;
        }

        /// <summary>
        /// Snaps X and Z to whichever of the target's pos11 and pos12 is nearer, with ties going to
        /// pos11, keeps Y, and then rebuilds the corners.
        /// </summary>
        public void SetBoxDetectSide(GameObject3D target)
        {
            float l1 = DX.VSize(DX.VSub(position, target.pos11));
            float l2 = DX.VSize(DX.VSub(position, target.pos12));
            if (l1 <= l2)
            {
                X = target.pos11.x;
                Z = target.pos11.z;
            }
            else
            {
                X = target.pos12.x;
                Z = target.pos12.z;
            }
            RefreshPositions();
        }

        /// <summary>
        /// Landing-only variant of SetBoxDetect with no camera, footprint or jump-through checks;
        /// it returns 5 on a landing and -1 otherwise.
        /// </summary>
        public int SetBoxDetectObs(GameObject3D target)
        {
            int isdetect = -1;
            DX.HITRESULT_LINE hitresult1, hitresult2;
            hitresult1 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos2, target.pos3, target.pos7);
            hitresult2 = DX.HitCheck_Line_Triangle(pos1, pos7, target.pos2, target.pos6, target.pos7);
            if (hitresult1.HitFlag == 1)
            {
                isdetect = SetBoxDetectBottom(hitresult1, target);
                if (isdetect != -1) { return isdetect; }
            }
            if (hitresult2.HitFlag == 1)
            {
                isdetect = SetBoxDetectBottom(hitresult2, target);
                if (isdetect != -1) { return isdetect; }
            }
            hitresult1 = DX.HitCheck_Line_Triangle(pos0, pos6, target.pos2, target.pos3, target.pos7);
            hitresult2 = DX.HitCheck_Line_Triangle(pos0, pos6, target.pos2, target.pos6, target.pos7);
            if (hitresult1.HitFlag == 1)
            {
                isdetect = SetBoxDetectBottom(hitresult1, target);
                if (isdetect != -1) { return isdetect; }
            }
            if (hitresult2.HitFlag == 1)
            {
                isdetect = SetBoxDetectBottom(hitresult2, target);
                if (isdetect != -1) { return isdetect; }
            }

            return isdetect;
        }

        /// <summary>
        /// Accepts the hit only if it lies within half this object's height of pos0 in y. With
        /// Height 100 and pos0.y 0, a hit at y 30 lifts the object by 30, while one at y 60 is
        /// rejected with -1. On acceptance the object moves with the target's previous horizontal
        /// velocity, stands on it and loses its vertical speed.
        /// </summary>
        private int SetBoxDetectBottom(DX.HITRESULT_LINE hitline, GameObject3D target)
        {
            if (Common.GetAbs(hitline.Position.y - pos0.y) > (this.Height / 2))
            {
                return -1;
            }
            DX.VECTOR a = DX.VSub(hitline.Position, pos0);
            overobject = target;
            isstand = true;
            X += target.velocitypre.x;
            Z += target.velocitypre.z;
            Y += a.y;
            velocity.y = 0;
            RefreshPositions();
            // isblockbottom is set only for targets without isobs; Run clears it.
            if (!target.isobs)
            {
                isblockbottom = true;
            }
            return 5;
        }

        /// <summary>
        /// サイドの当たり判定
        /// </summary>
        /// <param name="hitline"></param>
        /// <param name="hitpos"></param>
        /// <param name="isblockright"></param>
        private void SetBoxDetectSide(DX.HITRESULT_LINE hitline, DX.VECTOR hitpos, bool isblockright)
        {
            // a is the horizontal offset from the tested edge point to the hit, and lv is its
            // length. l3 averages a with direction scaled to that length, and twice the angle from
            // Common.GetAtan(lcd, lv) gives theta for the push length lrv = lv · cos(theta).
            DX.VECTOR a, l3;
            a = DX.VSub(hitline.Position, hitpos);
            a.y = 0;
            float lv, lcd;
            lv = DX.VSize(a);
            l3 = DX.VScale(direction, lv);
            l3.y = 0;
            l3 = DX.VAdd(a, l3);
            l3 = DX.VScale(l3, 0.5f);
            lcd = DX.VSize(l3);
            float theta, lrv;
            theta = Common.GetAtan(lcd, lv) * 2;
            lrv = lv * Common.GetCos(theta);
            // The push is clamped to 50 units either way and keeps its sign: -80 becomes -50.
            if (Common.GetAbs(lrv) > 50)
            {
                lrv = 50 * lrv / Common.GetAbs(lrv);
            }
            // The push goes along direction when isright matches isblockright and against it
            // otherwise; y is zeroed, so only the horizontal position changes.
            if (isright == isblockright)
            {
                a = DX.VScale(direction, lrv);
            }
            else
            {
                a = DX.VScale(direction, -lrv);
            }
            a.y = 0;
            position = DX.VAdd(position, a);
            RefreshPositions();
        }

        /// <summary>
        /// Moves the object so its pos2 meets the hit point and stops vertical motion. Hitting an
        /// isobs target also records it as topobject with isobstop, and Run clears both.
        /// </summary>
        private void SetBoxDetectTop(DX.HITRESULT_LINE hitline, GameObject3D target)
        {
            DX.VECTOR a = DX.VSub(hitline.Position, pos2);
            Y += a.y;
            velocity.y = 0;
            RefreshPositions();
            if (target.isobs)
            {
                isobstop = true;
                topobject = target;
            }
        }

        /// <summary>
        /// Keeps a character on its overobject's centre line. The horizontal offset from pos11 is
        /// measured and signed by whether it points along pos11→pos12, and posbc is placed that far
        /// from pos11 along the line at its current height.
        /// </summary>
        public void SetPositionOverLine()
        {
            if (overobject == null)
            {
                return;
            }
            if (isnoover)
            {
                return;
            }
            DX.VECTOR v1 = DX.VSub(this.position, overobject.pos11);
            v1.y = 0;
            DX.VECTOR v2 = DX.VSub(overobject.pos12, overobject.pos11);
            v2.y = 0;
            float s = DX.VDot(v1, v2);
            float lv = 0;
            DX.VECTOR v3;
            // A zero dot product, from standing exactly on pos11 or lying perpendicular to the
            // line, leaves the position unchanged.
            if (s == 0)
            {
                return;
            }
            else if (s >= 0)
            {
                lv = DX.VSize(v1);
            }
            else
            {
                lv = -DX.VSize(v1);
            }
            // The signed distance is also stored as vpower, which becomes the new default speed
            // when isautovelocity is set.
            if (lv != 0)
            {
                this.vpower = lv;
            }
            float y = this.posbc.y;
            // Example: pos11 at the origin, pos12 at (100, 0, 0) and an offset of (30, 0, 40) give
            // s = 3000 and lv = 50, so posbc moves to x 50, z 0.
            v2 = DX.VScale(DX.VNorm(v2), lv);
            v3 = DX.VAdd(overobject.pos11, v2);
            v3.y = y;
            this.posbc = v3;
        }

        /// <summary>
        /// 外に押し出す処理
        /// </summary>
        public override void SetOut(GameObject target)
        {
            // Starts the knock-out: isout, together with outtimer reaching zero, makes isdelete
            // true, and the timer is started and ticked once. A sword hit launches at speed 10
            // straight away from the sword, plus 20 upward with gravity. Any other hit passes on
            // 30% of the hitter's velocity, so (20, 0, 0) becomes (6, 0, 0), plus 30 upward with
            // gravity.
            this.isout = true;
            this.outtimer.Start();
            this.outtimer.Run();
            this.direction = target.direction;
            if (target.issword) {
                this.velocity = DX.VScale(DX.VNorm(DX.VSub(position, target.position)), 10);
                if (this.isgravity) {
                    this.velocity.y += 20;
                }
                return;
            }
            this.velocity = DX.VScale(target.velocity, 0.3f);
            if (this.isgravity)
            {
                velocity.y += 30;
            }
        }

        /// <summary>
        /// Clears the contact flags set by the box collision helpers, so afterwards they describe
        /// only contacts found after this call.
        /// </summary>
        public override void Run()
        {
            RefreshCamera();
            isblockbottom = false;
            isobstop = false;
            topobject = null;
            nodamagetimer.Run();
        }

        /// <summary>
        /// Motion while knocked out: each call adds velocity, the corners follow, and outtimer is
        /// ticked toward the zero that makes isdelete true.
        /// </summary>
        public override void RunOut()
        {
            RefreshCamera();
            this.position = DX.VAdd(this.position, this.velocity);
            this.RefreshPositions();
            outtimer.Run();
        }

        /// <summary>
        /// Records the position in the history when it changed and trims the oldest entry beyond
        /// TIMESTOPSAVENUM. It then stores rotation and standing state as previous values. Because
        /// radianpre is updated here, a rotation changed afterwards triggers a full rebuild in the
        /// next RefreshPositions, and clearing isstand means the next collision pass must set it
        /// again.
        /// </summary>
        public void Refresh()
        {
            RefreshAnime();
            // positionpre reads the newest entry, so the history must already hold one entry here.
            if (!this.position.Equals(positionpre))
            {
                this.positionpres.Add(this.position);
            }
            if (this.positionpres.Count > TIMESTOPSAVENUM)
            {
                this.positionpres.RemoveAt(0);
            }
            this.radianpre = radian;
            isstandpre = isstand;
            isstand = false;
            if (isautovelocity)
            {
                // The loop drops targets that are already out until either a live target remains
                // or none is left.
                while (true)
                {
                    if (this.objtarget == null)
                    {
                        // Without a target, a zero velocity is rebuilt from direction and vpower.
                        // If it is still zero, the previous velocity is reused; otherwise it is
                        // recorded as velocitypre.
                        if (this.velocity.Equals(Common.VEmpty))
                        {
                            this.velocity = DX.VScale(this.direction, this.vpower);
                        }
                        if (this.velocity.Equals(Common.VEmpty))
                        {
                            this.velocity = this.velocitypre;
                        }
                        else
                        {
                            this.velocitypre = this.velocity;
                        }
                        return;
                    }
                    else if (this.objtarget.isout)
                    {
                        this.objtarget = null;
                    }
                    else
                    {
                        break;
                    }
                }
                // With a live target the speed stays the same and only the heading turns: a
                // velocity of length 8 is re-aimed straight at the target with length 8, unless
                // the target has isnotautolockon.
                this.velocitypre = this.velocity;
                if (objtarget.isnotautolockon) { return; }
                float lv = DX.VSize(this.velocity);
                //角度修正
                this.velocity = DX.VScale(DX.VNorm(DX.VSub(this.objtarget.position, this.position)), lv);
                //角度修正終了
            }
            else
            {
                // Objects without isautovelocity lose their horizontal velocity here; only y
                // carries over.
                this.velocitypre = this.velocity;
                velocity.x = 0;
                velocity.z = 0;
            }
        }

        public override void RefreshPositions()
        {
            // Characters are first snapped onto their overobject's centre line.
            if (ischara)
            {
                SetPositionOverLine();
            }
            // When neither the Y nor the Z rotation has changed, all points are shifted by the
            // movement since the last refresh, measured from posc; otherwise they are rebuilt from
            // basepositions and rotated around Y and then Z.
            if (radian.y == radianpre.y && radian.z == radianpre.z)
            {
                // Translation path: each tracked point moves by the offset from posc, the position
                // at the last refresh. With posc at (0, 0, 0) and position at (5, 0, 0), each
                // point shifts 5 in x.
                if (this.IsNotChangePosition)
                {
                    return;
                }
                DX.VECTOR a = DX.VSub(position, posc);
                if (this.positions.Length < POSPLANENUM)
                {
                    for (int i = 0; i < positions.Length; i++)
                    {
                        positions[i] = DX.VAdd(positions[i], a);
                    }
                }
                else
                {
                    //処理負荷削減のためにpos10はいじらない
                    for (int i = 0; i < POSBOXNUM; i++)
                    {
                        positions[i] = DX.VAdd(positions[i], a);
                    }
                }
                RefreshPositionsChecker();
                // posc is updated last, so the next call measures movement from here.
                posc = position;
            }
            else
            {
                // Rotation path: points are rebuilt from basepositions (which must be at least as
                // long as the count updated), rotated about Y and then about Z, and placed
                // relative to position.
                DX.MATRIX m1;
                m1 = DX.MGetRotY(radian.y);
                DX.MATRIX m2;
                DX.VECTOR[] temppositions = new DX.VECTOR[basepositions.Length];
                if (positions.Length < POSPLANENUM)
                {
                    m2 = DX.MGetRotZ(radian.z);
                    for (int i = 0; i < positions.Length; i++)
                    {
                        temppositions[i] = DX.VTransform(basepositions[i], m1);
                        temppositions[i] = DX.VTransform(temppositions[i], m2);
                        positions[i] = DX.VAdd(position, temppositions[i]);
                    }
                }
                else
                {
                    //処理負荷削減のためにpos10はいじらない
                    if (this.type == objtype.bullet)
                    {
                        m2 = DX.MGetRotZ(radian.z);
                    }
                    else
                    {
                        m2 = DX.MGetRotAxis(DX.VTransform(DX.VGet(0, 0, 1), m1), radian.z);
                    }
                    for (int i = 0; i < POSBOXNUM; i++)
                    {
                        temppositions[i] = DX.VTransform(basepositions[i], m1);
                        temppositions[i] = DX.VTransform(temppositions[i], m2);
                        positions[i] = DX.VAdd(position, temppositions[i]);
                    }
                }
                RefreshPositionsChecker();
                posc = position;
            }
        }

        /// <summary>
        /// pos11 and pos12 are the midpoints of edges pos3–pos7 and pos2–pos6, pos13–pos16 are the
        /// edge vectors that IsOverBox dots against, and direction is refreshed from the new
        /// corners. overobject is dropped once this object leaves its footprint; otherwise the
        /// distance to it is recomputed.
        /// </summary>
        public void RefreshPositionsChecker()
        {
            pos11 = DX.VAdd(DX.VScale(DX.VSub(pos7, pos3), 0.5f), pos3);
            pos12 = DX.VAdd(DX.VScale(DX.VSub(pos6, pos2), 0.5f), pos2);
            pos13 = DX.VSub(pos2, pos3);
            pos14 = DX.VSub(pos7, pos6);
            pos15 = DX.VSub(pos7, pos3);
            pos16 = DX.VSub(pos2, pos6);
            RefreshDirection();
            if (overobject != null)
            {
                if (!base.IsOverBox(overobject))
                {
                    overobject = null;
                    overobjectlength = float.MaxValue;
                }
                else
                {
                    overobjectlength = base.GetLengthOverLine(overobject);
                }
            }
        }

        /// <summary>
        /// Unit vector from pos3 to pos2, used for side pushes and for auto-velocity.
        /// </summary>
        public void RefreshDirection()
        {
            direction = DX.VNorm(DX.VSub(pos2, pos3));
        }

        /// <summary>
        /// カメラの距離を算出して、
        /// 遠ければ表示しない
        /// </summary>
        protected void RefreshCameraLength()
        {
            // Applies only to characters currently marked visible, so this method can only turn
            // iscamera off: at 8000 units it becomes false.
            if (ischara)
            {
                if (iscamera)
                {
                    DX.VECTOR camerapos = DX.GetCameraPosition();
                    float lc = DX.VSize(DX.VSub(position, camerapos));
                    iscamera = lc <= 7500;
                }
            }
        }

        /// <summary>
        /// 親OBJの設定
        /// </summary>
        /// <param name="objparent"></param>
        public void SetObjParent(GameObject3D objparent)
        {
            // position is taken as an offset from the parent's pos1. The parent's history cap
            // rises to 15, giving SetObjParentPosition older entries to read, and the parent's
            // objchildren list must already exist.
            this.objparent = objparent;
            objparent.TIMESTOPSAVENUM = 15;
            this.position = DX.VAdd(objparent.pos1, this.position);
            RefreshPositions();
            objparent.objchildren.Add(this);
        }

        protected void SetObjParentPosition()
        {
            // Linked children jump to the oldest stored parent position once the parent's history
            // holds at least this object's TIMESTOPSAVENUM entries, so they trail behind. Unlinked
            // children move by the parent's current position minus its second-newest history
            // entry.
            if (objparent != null)
            {
                if (this.islinkparent)
                {
                    if (objparent.positionpres.Count >= TIMESTOPSAVENUM)
                    {
                        this.position = objparent.positionpres[0];
                    }
                }
                else
                {
                    if (objparent.positionpres.Count >= 2)
                    {
                        DX.VECTOR r = DX.VSub(objparent.position, objparent.positionpres[objparent.positionpres.Count - 2]);
                        this.position = DX.VAdd(this.position, r);
                    }
                }
            }
        }

        /// <summary>
        /// Segment test against this object's face pos0/pos1/pos4/pos5 only, split into two
        /// triangles.
        /// </summary>
        public bool IsHitLine(DX.VECTOR v1, DX.VECTOR v2)
        {
            DX.HITRESULT_LINE hitresult1, hitresult2;
            hitresult1 = DX.HitCheck_Line_Triangle(v1, v2, pos0, pos1, pos4);
            hitresult2 = DX.HitCheck_Line_Triangle(v1, v2, pos1, pos4, pos5);
            return hitresult1.HitFlag == 1 || hitresult2.HitFlag == 1;
        }

        #endregion

        #region IDisposable メンバ

        /// <summary>
        /// Clears the string and topobject references and then runs the base teardown; the disposed
        /// check makes repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                //==== 
                // オブジェクトの後片付け 
                //==== 
                eventvalue = null;
                name = null;
                idgraphdata = null;
                topobject = null;
                base.Dispose();
            }
        }

        #endregion
    }
}

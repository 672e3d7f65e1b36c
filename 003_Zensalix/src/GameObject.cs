/*
 * Holds the shared state of a movable entity: size, velocity and rotation with previous copies, a
 * short position history, life, timers and animation counters, on top of the GameProcess hooks.
 * Position storage and shape rebuilding are left to subclasses, and the X, Y and Z helpers read
 * that abstract position and write a whole changed vector back. Init must run first, because
 * Refresh, SetLineDetect and positionpre index into the position history it creates. The collision
 * helpers compare this object with a GameObject3D's corner points using sphere and capsule
 * distances, a four-plane footprint test and segment-to-triangle hits. Dispose tears everything
 * down once.
 */
using System;
using System.Collections.Generic;
using DxLibDLL;

namespace Zensalix
{
    /// <summary>
    /// Implements IDisposable through Dispose(bool), where the disposed flag makes teardown run
    /// only once.
    /// </summary>
    public abstract class GameObject : GameProcess, IDisposable
    {
        /// <summary>
        /// Separates bullets from other objects: bullets skip isnodetect targets in SetLineDetect
        /// and use a plain Z rotation in RefreshPositions.
        /// </summary>
        public enum objtype
        {
            obj,
            bullet,
        }
        protected bool disposed = false;
        public objtype type = objtype.obj;
        public Timer hidetimer;
        public Timer animetimer = new Timer(0);
        public int idserial;
        public int idanime;
        public int idanimemax;
        public DX.VECTOR size;
        public DX.VECTOR velocity;
        public DX.VECTOR velocitypre;
        public DX.VECTOR radian;
        public DX.VECTOR radianpre;
        public DX.VECTOR direction;
        public DX.VECTOR positionzero;
        public DX.VECTOR[] positions;
        public GameObject poslink;
        public float radius;
        public int soundhandle = -1;
        public int galpha = 150;
        public bool isnoover = false;
        public bool isnotautolockon = false;
        public Timer outtimer = new Timer(15);
        public bool isanimestart;
        public bool isforceeventing;
        public bool isgravity;
        public List<string[]> patterns;
        public int idpatterns;
        public int idpattern;
        public int patterntimer;
        public int patterntimermax;
        /// <summary>
        /// True only after the object is knocked out (isout) and outtimer, built with 15, has
        /// counted down to zero.
        /// </summary>
        public bool isdelete
        {
            get {
                return isout && outtimer.IsZero;
            }
        }
        public bool isout;
        public bool isrightforce;
        public int exp = 1;
        public GameObject objtarget;
        public int idserialobjtarget = -1;
        public DX.VECTOR[] basepositions;
        public List<DX.VECTOR> positionpres;
        /// <summary>
        /// Cap on the positionpres length, enforced by Refresh; SetObjParent raises a parent's cap
        /// to 15.
        /// </summary>
        public int TIMESTOPSAVENUM = 5;
        public bool iscamera;
        public bool isnocamera;
        public bool isautovelocity;
        //追加開始
        public GameObject3D objparent;
        public List<GameObject3D> objchildren;
        public bool issword = false;
        public bool istargetenemy;
        //追加終了
        public bool IsAnimeNextMax
        {
            get {
                return idanime == idanimemax - 1 && isanimestart;
            }
        }
        public int attack = 1;
        /// <summary>
        /// Subclasses decide how the position is stored.
        /// </summary>
        public abstract DX.VECTOR position { get; set; }
        /// <summary>
        /// DX.VECTOR is a struct, so one component cannot be set through the property; each setter
        /// copies the vector, changes one field and assigns the whole vector back, which runs the
        /// subclass setter.
        /// </summary>
        public float X
        {
            get { return position.x; }
            set {
                DX.VECTOR zahyou = position;
                zahyou.x = value;
                position = zahyou;
            }
        }
        public float Y
        {
            get { return position.y; }
            set {
                DX.VECTOR zahyou = position;
                zahyou.y = value;
                position = zahyou;
            }
        }
        public float Z
        {
            get { return position.z; }
            set {
                DX.VECTOR zahyou = position;
                zahyou.z = value;
                position = zahyou;
            }
        }
        public float Width
        {
            get { return size.x; }
            set { size.x = value; }
        }
        public float Height
        {
            get { return size.y; }
            set { size.y = value; }
        }
        public float Depth
        {
            get { return size.z; }
            set { size.z = value; }
        }
        public int lifevalue = 1;
        public int lifemax = 1;
        /// <summary>
        /// Only the upper bound is enforced: with lifemax 10, assigning 12 stores 10, while zero or
        /// negative values are kept as given.
        /// </summary>
        public int life
        {
            get { return lifevalue; }
            set {
                lifevalue = value;
                if (lifevalue > lifemax) {
                    lifevalue = lifemax;
                }
            }
        }
        public Timer damagetimer = new Timer(5);
        public Timer nodamagetimer = new Timer(12);
        public float vpowervalue;
        public float vpowervalueinit = 1;
        /// <summary>
        /// With isautovelocity set, a non-zero assignment also becomes the remembered default, and
        /// assigning 0 restores that default: setting 5 and then 0 leaves vpower at 5. Without it,
        /// any value is stored as given.
        /// </summary>
        public float vpower
        {
            get {
                return vpowervalue;
            }
            set {
                if (isautovelocity) {
                    if (value == 0) {
                        vpowervalue = vpowervalueinit;
                        return;
                    } else {
                        vpowervalueinit = value;
                    }
                }
                vpowervalue = value;
            }
        }
        public bool IsNotChangeVelocity
        {
            get { return velocity.Equals(velocitypre); }
        }
        public bool IsNotChangeRadian
        {
            get { return radian.Equals(radianpre); }
        }
        /// <summary>
        /// Current row of patterns chosen by idpattern; patterns must be set and idpattern must be
        /// in range.
        /// </summary>
        public string[] pattern
        {
            get { return patterns[idpattern]; }
        }
        public abstract void RefreshCamera();
        public abstract void RunOut();
        public abstract void SetOut(GameObject target);
        public abstract void RefreshPositions();
        public abstract void DrawHistory();
        /// <summary>
        /// Newest history entry; positionpres must hold at least one entry, since an empty list
        /// gives index -1.
        /// </summary>
        public DX.VECTOR positionpre
        {
            get { return positionpres[positionpres.Count - 1]; }
        }
        /// <summary>
        /// True once the history has reached its cap; Refresh keeps it from growing past
        /// TIMESTOPSAVENUM.
        /// </summary>
        public bool IsPosPreMAX
        {
            get { return positionpres.Count >= TIMESTOPSAVENUM; }
        }

        #region IDisposable メンバ

        /// <summary>
        /// Marks disposed first, so a later call does nothing. It then disposes the timers, empties
        /// and drops the history and child lists without disposing the children, and clears the
        /// held references. GC.SuppressFinalize runs only when disposing is true.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // マネージ リソースを解放します。
                this.disposed = true;
                if (hidetimer != null) hidetimer.Dispose();
                animetimer.Dispose();
                if (poslink != null) poslink = null;
                if (this.hidetimer != null)
                    hidetimer.Dispose();
                if (this.animetimer != null)
                    animetimer.Dispose();
                if (this.patterns != null)
                    this.patterns = null;
                outtimer.Dispose();
                //追加開始
                if (this.objtarget != null)
                    this.objtarget = null;
                if (this.basepositions != null)
                    this.basepositions = null;
                if (this.positionpres != null) {
                    while (0 < positionpres.Count) {
                        positionpres.RemoveAt(0);
                    }
                    positionpres = null;
                }
                if (this.objparent != null)
                    this.objparent = null;
                if (this.objchildren != null) {
                    while (0 < objchildren.Count) {
                        objchildren[0] = null;
                        objchildren.RemoveAt(0);
                    }
                    objchildren = null;
                }
                damagetimer.Dispose();
                nodamagetimer.Dispose();
                //追加終了
                overobject = null;
                overobjectpre = null;

                if(disposing) GC.SuppressFinalize(this);
            }
        }

        #endregion

        #region IDisposable メンバ

        /// <summary>
        /// Public entry point; it passes true, so finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion

        #region GameProcess メンバ

        /// <summary>
        /// Creates the empty history and child lists that Refresh, SetLineDetect, SetObjParent and
        /// positionpre read or add to.
        /// </summary>
        public override void Init()
        {
            //追加開始
            positionpres = new List<DX.VECTOR>();
            objchildren = new List<GameObject3D>();
            //追加終了
        }

        #endregion

        /// <summary>
        /// Advances one frame each time animetimer reaches zero, restarting the timer and wrapping
        /// at idanimemax: with idanimemax 4 the frames run 0, 1, 2, 3, 0.
        /// </summary>
        public void RefreshAnime()
        {
            this.animetimer.Run();
            if (this.animetimer.IsZero)
            {
                this.animetimer.Start();
                this.idanime++;
                if (this.idanime >= this.idanimemax)
                {
                    this.idanime = 0;
                }
            }
        }

        /// <summary>
        /// Absolute change of the Y rotation since Refresh last stored radianpre.
        /// </summary>
        public float GetRadianYDiff()
        {
            float radian = Common.GetAbs(this.radian.y - this.radianpre.y);
            return radian;
        }

        /// <summary>
        /// Sphere overlap: a hit when the centre distance is at most the sum of both radii. Radii
        /// 10 and 5 hit at distance 15 but not at 15.1.
        /// </summary>
        public bool IsDetectSphere(DX.VECTOR target, float radius)
        {
            float l = radius + this.radius;
            DX.VECTOR temp = DX.VSub(target, position);
            float l2 = DX.VSize(temp);
            Boolean isdetect = l2 <= l;
            return isdetect;
        }

        protected void DrawEnd()
        {
            this.isanimestart = true;
        }

        /// <summary>
        /// Sets iscamera from distance alone, treating anything within 7500 units of the camera as
        /// visible; unlike RefreshCameraLength it can switch iscamera back on.
        /// </summary>
        public void RefreshCameraLengthB()
        {
            DX.VECTOR camerapos = DX.GetCameraPosition();
            float lc = DX.VSize(DX.VSub(position, camerapos));
            iscamera = lc <= 7500;
        }

        /// <summary>
        /// Shortest distance from this position to the target's segment pos11–pos12, which joins
        /// the edge midpoints that RefreshPositionsChecker computes.
        /// </summary>
        public float GetLengthOverLine(GameObject3D target)
        {
            float l = DX.Segment_Point_MinLength(target.pos11, target.pos12, position);
            return l;
        }

        /// <summary>
        /// Distance to the current overobject; RefreshPositionsChecker resets it to float.MaxValue
        /// when overobject is dropped, so any later candidate counts as nearer.
        /// </summary>
        public float overobjectlength;
        public GameObject3D overobject;
        public GameObject3D overobjectpre;

        /// <summary>
        /// Returns true when this object is outside the target's footprint. When it is inside,
        /// higher than the target and nearer to the target's centre line than the current
        /// overobject, the target becomes overobject and its distance is stored.
        /// </summary>
        public bool SetOverDetect(GameObject3D target)
        {
            Boolean isdetect = !IsOverBox(target);
            float l = GetLengthOverLine(target);
            if (l < overobjectlength)
            {
                if (this.Y > target.Y)
                {
                    if (!isdetect)
                    {
                        overobject = target;
                        overobjectlength = l;
                    }
                }
            }
            return isdetect;
        }

        /// <summary>
        /// Point-in-footprint test: offsets from corners pos3 and pos6 are dotted with the edge
        /// vectors pos13–pos16 stored by RefreshPositionsChecker. All four being non-negative means
        /// the position is bounded on both sides along each of the two edge directions, bounds
        /// included.
        /// </summary>
        public bool IsOverBox(GameObject3D target)
        {
            DX.VECTOR pos, vef12, vef14;
            pos = target.pos3;
            DX.VECTOR s1 = DX.VSub(position, pos);
            pos = target.pos13;
            float r1 = DX.VDot(pos, s1);

            pos = target.pos6;
            DX.VECTOR s2 = DX.VSub(position, pos);
            pos = target.pos14;
            float r2 = DX.VDot(pos, s2);

            pos = target.pos3;
            vef12 = DX.VSub(position, pos);
            pos = target.pos15;
            float r3 = DX.VDot(pos, vef12);

            pos = target.pos6;
            vef14 = DX.VSub(position, pos);
            pos = target.pos16;
            float r4 = DX.VDot(pos, vef14);

            return r1 >= 0 && r2 >= 0 && r3 >= 0 && r4 >= 0;
        }

        /// <summary>
        /// Segment test for fast movers, using the segment from the current position back to the
        /// second-newest history entry (or the newest when only one exists). It is checked against
        /// four faces, each split into two triangles, and returns 1 on any hit, else -1. A bullet
        /// also gets -1 from a target marked isnodetect.
        /// </summary>
        public int SetLineDetect(GameObject3D target)
        {
            int isdetect;
            Boolean isoverbox = !IsOverBox(target);
            isdetect = -1;
            if (this.type == objtype.bullet)
            {
                if (target.isnodetect)
                {
                    return isdetect;
                }
            }
            DX.HITRESULT_LINE hitresult1, hitresult2;
            DX.VECTOR pos = this.position, apos;
            if (this.positionpres.Count >= 2)
            {
                apos = this.positionpres[this.positionpres.Count - 2];
            }
            else
            {
                apos = this.positionpres[this.positionpres.Count - 1];
            }

            hitresult1 = DX.HitCheck_Line_Triangle(pos, apos, target.pos0, target.pos3, target.pos4);
            hitresult2 = DX.HitCheck_Line_Triangle(pos, apos, target.pos4, target.pos7, target.pos3);
            if (hitresult1.HitFlag == 1)
            {
                isdetect = 1;
            }
            else if (hitresult2.HitFlag == 1)
            {
                isdetect = 1;
            }
            else
            {
                hitresult1 = DX.HitCheck_Line_Triangle(pos, apos, target.pos1, target.pos2, target.pos5);
                hitresult2 = DX.HitCheck_Line_Triangle(pos, apos, target.pos5, target.pos6, target.pos2);
                if (hitresult1.HitFlag == 1)
                {
                    isdetect = 1;
                }
                else if (hitresult2.HitFlag == 1)
                {
                    isdetect = 1;
                }
                else
                {
                    hitresult1 = DX.HitCheck_Line_Triangle(pos, apos, target.pos2, target.pos3, target.pos7);
                    hitresult2 = DX.HitCheck_Line_Triangle(pos, apos, target.pos2, target.pos6, target.pos7);
                    if (hitresult1.HitFlag == 1)
                    {
                        isdetect = 1;
                    }
                    else if (hitresult2.HitFlag == 1)
                    {
                        isdetect = 1;
                    }
                    else
                    {
                        hitresult1 = DX.HitCheck_Line_Triangle(pos, apos, target.pos0, target.pos1, target.pos4);
                        hitresult2 = DX.HitCheck_Line_Triangle(pos, apos, target.pos1, target.pos4, target.pos5);
                        if (hitresult1.HitFlag == 1)
                        {
                            isdetect = 1;
                        }
                        else if (hitresult2.HitFlag == 1)
                        {
                            isdetect = 1;
                        }
                    }
                }
            }

            return isdetect;
        }

        /// <summary>
        /// Distance check scaled up from the radius sum: with radii 10 and 20 the limit is 45 when
        /// Config.IsImokon is set and 39 otherwise.
        /// </summary>
        public bool IsDetectCapsule(GameObject target)
        {
            float l;
            if (Config.IsImokon)
            {
                l = (radius + target.radius) * 1.5f;
            }
            else
            {
                l = (radius + target.radius) * 1.3f;

            }
            float l2 = DX.VSize(DX.VSub(target.position, position));

            bool isdetect = l >= l2;
            return isdetect;
        }

    }
}

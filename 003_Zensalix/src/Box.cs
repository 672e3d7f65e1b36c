/*
 * Lays out and culls the box geometry that its subclasses draw. Init sets the radius and fills
 * seventeen local base points: the eight corners of a Width by Height by Depth box starting at the
 * origin, two points set in by radius from each end of the longer side, and seven zeroed slots. It
 * also creates the shadow. InitCharaBasePositions then recentres and turns the first ten points
 * for characters. The pos8 to pos16 properties read and write slots of the positions array
 * directly, and RefreshCamera decides visibility from two opposite corners.
 */
using System;
using DxLibDLL;
using static DxLibDLL.DX;
using static Zensalix.Config;

namespace Zensalix
{
    /// <summary>
    /// ゲームにおける一つのオブジェクト。
    /// </summary>
    public abstract class Box : GameObject3D
    {
        #region フィールド

        /// <summary>
        /// 敵キャラのデータのID。
        /// </summary>
        public int idenemydata = -1;

        /// <summary>
        /// 局所層での座標の最大値。
        /// </summary>
        protected VECTOR localposmax;

        /// <summary>
        /// 局所層での座標の最小値。
        /// </summary>
        protected VECTOR localposmin;

        /// <summary>
        /// 画像が大きすぎるので、内部で管理する画像に対する比率。
        /// </summary>
        protected VECTOR a;

        /// <summary>
        /// 影。
        /// </summary>
        protected Shadow shadow;

        #endregion

        #region プロパティ

        /// <summary>
        /// 前回の座標と比べて、座標が変わっていないか。
        /// </summary>
        public override bool IsNotChangePosition
        {
            get
            {
                // posc is slot 10 of positions, which Cube sets to the box centre after layout and
                // after each shift, so this compares the current position against that stored
                // centre.
                return position.Equals(posc);
            }
        }

        /// <summary>
        /// Slots 8 to 16 have no side effects beyond the array; 8 and 9 hold the two radius-inset
        /// points and 10 holds the centre.
        /// </summary>
        public override VECTOR pos8 {
            get { return positions[8]; }
            set { positions[8] = value; }
        }

        public override VECTOR pos9 {
            get { return positions[9]; }
            set { positions[9] = value; }
        }

        public override VECTOR posc {
            get { return positions[10]; }
            set { positions[10] = value; }
        }

        public override VECTOR pos11 {
            get { return positions[11]; }
            set { positions[11] = value; }
        }

        public override VECTOR pos12 {
            get { return positions[12]; }
            set { positions[12] = value; }
        }

        public override VECTOR pos13 {
            get { return positions[13]; }
            set { positions[13] = value; }
        }

        public override VECTOR pos14 {
            get { return positions[14]; }
            set { positions[14] = value; }
        }

        public override VECTOR pos15 {
            get { return positions[15]; }
            set { positions[15] = value; }
        }

        public override VECTOR pos16 {
            get { return positions[16]; }
            set { positions[16] = value; }
        }

        #endregion

        #region メソッド（public）

        public override void Init()
        {
            base.Init();

            VECTOR p, pos;
            p = new VECTOR();
            pos = new VECTOR();
            // radius is half the shorter of Width and Height. p sits radius in from the origin on
            // every axis, and pos sits radius in from the far end of the longer axis. For example,
            // Width 100 and Height 40 give radius 20, p = (20,20,20) and pos = (80,20,20). When
            // Width equals Height the else branch runs and pos equals p.
            if (Width > Height)
            {
                radius = Height / 2;
                pos.x = Width - radius;
                pos.y = radius;
                pos.z = radius;
                p.x = radius;
                p.y = radius;
                p.z = radius;
            }
            else
            {
                radius = Width / 2;
                pos.y = Height - radius;
                pos.x = radius;
                pos.z = radius;
                p.y = radius;
                p.x = radius;
                p.z = radius;
            }

            // Corners 0 to 3 run (0,0,0), (W,0,0), (W,H,0), (0,H,0), and corner i+4 is corner i
            // pushed back by Depth. Slot 8 is p, slot 9 is pos, and slots 10 to 16 start at zero.
            positions = new VECTOR[17];
            basepositions = new VECTOR[]
            {
                DX.VGet(0, 0, 0),
                DX.VGet(Width, 0, 0),
                DX.VGet(Width, Height, 0),
                DX.VGet(0, Height, 0),
                DX.VGet(0, 0, Depth),
                DX.VGet(Width, 0, Depth),
                DX.VGet(Width, Height, Depth),
                DX.VGet(0, Height, Depth),

                p,
                pos,

                DX.VGet(0, 0, 0),
                DX.VGet(0, 0, 0),
                DX.VGet(0, 0, 0),
                DX.VGet(0, 0, 0),
                DX.VGet(0, 0, 0),
                DX.VGet(0, 0, 0),
                DX.VGet(0, 0, 0)
            };
            shadow = new Shadow(this);
        }

        /// <summary>
        /// モデルやキャラクター森羅万象なゲームオブジェクトは初期位置を調整する。
        /// </summary>
        public void InitCharaBasePositions()
        {
            // The first ten base points are shifted by half of size so the box centre sits at the
            // origin, then turned a quarter turn about Y; slots 10 to 16 are left as they are. For
            // example, size (100,40,50) shifts every point by (50,20,25).
            VECTOR size0, v;
            MATRIX mat0;
            mat0 = DX.MGetRotY((float)(Math.PI / 2));
            size0 = DX.VScale(size, 0.5f);
            // For a Model, half the difference between the absolute local maximum and minimum on
            // each axis, scaled by a.x, is taken off that centring shift.
            if (this is Model)
            {
                v.x = Common.GetAbs(localposmax.x) - Common.GetAbs(localposmin.x);
                v.y = Common.GetAbs(localposmax.y) - Common.GetAbs(localposmin.y);
                v.z = Common.GetAbs(localposmax.z) - Common.GetAbs(localposmin.z);
                v = DX.VScale(v, 0.5f);
                v = DX.VScale(v, a.x);
                size0 = DX.VSub(size0, v);
            }
            for (int i = 0; i < 10; i++)
            {
                basepositions[i] = DX.VSub(basepositions[i], size0);
                basepositions[i] = DX.VTransform(basepositions[i], mat0);
            }
        }

        public override void RefreshCamera()
        {
            // CheckCameraViewClip_Box returns TRUE when the box spanned by the two corners lies
            // outside the view, so iscamera is true when the box is in view or isnocamera forces
            // it. Corners 1 and 7 are diagonally opposite in the layout.
            iscamera = DX.CheckCameraViewClip_Box(positions[1], positions[7])
                == DX.FALSE || isnocamera;
            RefreshCameraLength();
        }

        public void DrawDebug()
        {
        }

        #endregion
    }
}

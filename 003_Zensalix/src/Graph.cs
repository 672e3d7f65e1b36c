/*
 * Draws a sprite with animation frames as a game object, either as a billboard in 3D or flat on
 * screen. Its position can be held relative to another object through poslink. Each Run records
 * moved positions into a capped history and moves the sprite by velocity, optionally steering it
 * toward objtarget at constant speed. It then steps the frame index round the handle array. The
 * constructor sizes the object from the first frame and sizes the hide timer by the frame count,
 * so it needs a non-empty handle array.
 */
using System;
using DxLibDLL;

namespace Zensalix
{
    /// <summary>
    /// グラフィックの制御
    /// </summary>
    public class Graph : GameObject
    {
        /// <summary>
        /// Animation frames, indexed by idanime; grahandle returns the current one.
        /// </summary>
        public int[] grahandles;

        /// <summary>
        /// グラフィック
        /// </summary>
        public int grahandle
        {
            get { return grahandles[idanime]; }
        }
        /// <summary>
        /// 溜めない位置
        /// </summary>
        private DX.VECTOR pos = new DX.VECTOR();
        /// <summary>
        /// 位置
        /// </summary>
        public override DX.VECTOR position
        {
            get 
            {
                // With a link, the stored value is an offset: pos (2,0,0) under a linked object at
                // (10,5,0) reads back as (12,5,0). The setter always stores the raw value, so
                // assigning a value read from the getter folds the linked object's position into
                // the offset.
                if (poslink == null)
                {
                    return pos;
                }
                else
                {
                    return DX.VAdd(pos,poslink.position);
                }
            }
            set 
            {
                pos = value;
            }
        }
        /// <summary>
        /// 拡大
        /// </summary>
        private float scale = 1.0f;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="position">位置</param>
        /// <param name="grahandles">グラフィック群</param>
        public Graph(DX.VECTOR position, int[] grahandles)
        {
            this.position = position;
            this.grahandles = grahandles;
            idanimemax = grahandles.Length;
            int gw, gh;
            // Size and radius come from frame 0 only, at scale 1.
            DX.GetGraphSize(grahandles[0], out gw, out gh);
            Width = gw;
            Height = gh;
            radius = gw/2;//半分
            Init();
            positionpres.Add(position);
            // The hide timer lasts as many ticks as there are frames; Run advances it once per
            // call.
            hidetimer = new Timer(idanimemax);
            hidetimer.Start();
            positionzero = position;
        }
        /// <summary>
        /// 解放
        /// </summary>
        public void Dispose()
        {
            if(!disposed)
            {
                grahandles = null;
                base.Dispose();
            }
        }
        ~Graph()
        {
            Dispose(false);
        }
        /// <summary>
        /// 範囲外に行く処理
        /// </summary>
        public override void RunOut()
        {
        }
        /// <summary>
        /// 大きさを設定
        /// </summary>
        /// <param name="scale">大きさ</param>
        public void SetScale(float scale)
        {
            // Width and Height are taken back to the frame size before the new scale is applied,
            // so calling with 2 and then 3 gives three times the frame width, drawn at scale 3.
            Width = Width / this.scale * scale;
            Height = Height / this.scale * scale;
            radius = Width / 2;
            this.scale = scale;
        }
        /// <summary>
        /// 実行
        /// </summary>
        public override void Run()
        {
            // A position is recorded only when it differs from positionpre, and the oldest entry
            // is dropped once the list exceeds TIMESTOPSAVENUM.
            if (!position.Equals(positionpre))
            {
                positionpres.Add(position);
            }
            if (positionpres.Count > TIMESTOPSAVENUM)
            {
                positionpres.RemoveAt(0);
            }
            radianpre = radian;
            // Linked graphs are not moved here; their position follows the linked object through
            // the getter.
            if (poslink == null)
            {
                position = DX.VAdd(position, velocity);
                if (isautovelocity)//オートパイロット
                {
                    // The loop drops targets that have gone out of range. With no target left, a
                    // zero velocity is rebuilt from direction times vpower and the method returns,
                    // which also skips the hide timer and frame step below for that call.
                    while (true)//オートパイロットの対象
                    {
                        if (objtarget == null)
                        {
                            if (velocity.Equals(Common.VEmpty))//velocity=0のとき
                            {
                                velocity = DX.VScale(direction, vpower);//方向とパワーから
                            }
                            return;//何もなければリターン
                        }
                        else
                        {
                            if (objtarget.isout)//対象が表示範囲外なら
                            {
                                objtarget = null;//対象をなくす
                            }
                            else//対象があれば
                            {
                                break;//ループ脱出
                            }
                        }
                    }
                    // A zero velocity borrows the last stored one, so steering still has a speed
                    // to keep.
                    if (velocity.Equals(Common.VEmpty))//velocity=0のとき
                    {
                        velocity = velocitypre;//前回速度入れる
                    }
                    else
                    {
                        velocitypre = velocity;//前回速度入れる
                    }
                    // Keeps the speed and turns toward the target: velocity (3,4,0) has speed 5,
                    // and a target straight along +x gives (5,0,0).
                    float v = DX.VSize(velocity);//大きさ取得
                    //方向＊大きさ
                    velocity = DX.VScale(DX.VNorm(DX.VSub(objtarget.position, position)), v);
                }
                else
                {
                    // Without autopilot, a velocity moves the graph for one Run only and is then
                    // cleared, with the old value kept in velocitypre.
                    velocitypre = velocity;//前回速度入れる
                    velocity = Common.VEmpty;
                }
            }
            hidetimer.Run();
            idanime++;
            // Frames wrap: with 4 handles idanime runs 0,1,2,3,0.
            if (idanime >= idanimemax)
            {
                idanime = 0;
            }
        }
        /// <summary>
        /// 描画
        /// </summary>
        public override void Draw()
        {
            // Uses scale and the z rotation; DrawS below ignores both.
            DX.DrawRotaGraph3D(X, Y, Z, scale, radian.z, grahandle, DX.TRUE, 0, 0);
            DrawEnd();
        }
        /// <summary>
        /// 単純描画
        /// </summary>
        public void DrawS()
        {
            DX.DrawGraphF(X, Y, grahandle, DX.TRUE);
        }
        /// <summary>
        /// 範囲外にする
        /// </summary>
        /// <param name="target">範囲外にしたオブジェクト</param>
        public override void SetOut(GameObject target)
        {
            isout = true;
            outtimer.timer = 0;
        }

        public override void DrawHistory()
        {
            Draw();
        }
        public override void RefreshPositions()
        {
        }

        public override void RefreshCamera()
        {
            // The clip check returns FALSE for a point inside the view; isnocamera forces the
            // graph to count as visible.
            iscamera = DX.CheckCameraViewClip_Dir(position) == DX.FALSE || isnocamera;
        }
    }
}

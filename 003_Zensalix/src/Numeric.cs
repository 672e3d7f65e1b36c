/*
 * Shows a floating text, such as a damage number, at a world point. Run bobs it up and then down
 * depending on how far its hide timer has counted, and Draw projects the point to the screen each
 * frame. IsHide reports hidetimer.IsZero, which the owner can check to drop it.
 */
using System;
using DxLibDLL;

namespace Zensalix
{
    /// <summary>
    /// ダメージ表示
    /// </summary>
    public class Numeric : IDisposable
    {
        /// <summary>
        /// 文字列
        /// </summary>
        private string text;
        /// <summary>
        /// 表示座標
        /// </summary>
        private DX.VECTOR pos;
        /// <summary>
        /// 加算位置
        /// </summary>
        private DX.VECTOR addposition;
        /// <summary>
        /// Reading gives the base point plus the bob offset; writing sets only the base point.
        /// </summary>
        private DX.VECTOR position
        {
            get { return DX.VAdd(pos, addposition); }
            set { pos = value; }
        }
        /// <summary>
        /// 位置
        /// </summary>
        private DX.VECTOR posscreen
        {
            get { return DX.ConvWorldPosToScreenPos(position); }
        }
        /// <summary>
        /// 色
        /// </summary>
        private uint color;
        /// <summary>
        /// 非表示タイマー
        /// </summary>
        private Timer hidetimer;
        /// <summary>
        /// 非表示か
        /// </summary>
        public bool IsHide
        {
            get { return hidetimer.IsZero; }
        }
        /// <summary>
        /// 解放したか
        /// </summary>
        private bool disposed = false;

        public Numeric(string text, DX.VECTOR position, uint color, int timer)
        {
            this.text = text;
            this.position = position;
            this.color = color;
            hidetimer = new Timer(timer);
            hidetimer.Start();
            // Overrides the value Start left, so the first Run sees 1.
            hidetimer.timer = 1;
        }
        /// <summary>
        /// 実行
        /// </summary>
        public void Run()
        {
            // Phases by timer: with timermax 30, values below 10 add 2 to y each call, 10 to 19
            // take 2 away, and from 20 on the offset is reset to zero. The bounds use integer
            // division, so timermax 31 gives the same bounds.
            if(hidetimer.timer<hidetimer.timermax/3)
            {
                addposition.y += 2;
            }
            else if(hidetimer.timer < hidetimer.timermax / 3*2)
            {
                addposition.y -= 2;
            }
            else
            {
                addposition = Common.VEmpty;
            }
            hidetimer.Run();
        }
        /// <summary>
        /// 描画
        /// </summary>
        public void Draw()
        {
            // The world point is projected on every draw, so the text follows camera moves.
            DX.VECTOR pos = posscreen;
            DX.DrawStringFToHandle(pos.x, pos.y, text, color, Config.FONTSUBSUB2);
        }
        /// <summary>
        /// 解放
        /// </summary>
        /// <param name="disposing">解放許可するか</param>
        public virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                hidetimer.Dispose();
                if (disposing)
                {
                    // Only an explicit Dispose call cancels finalization; the finalizer passes
                    // false.
                    GC.SuppressFinalize(this);
                }
            }
        }
        /// <summary>
        /// 解放
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        ~Numeric()
        {
            Dispose(false);
        }
    }
}

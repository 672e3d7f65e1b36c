using System;
using DxLibDLL;

namespace Zensalix
{
    public class FireWork : IDisposable
    {
        DX.VECTOR position;
        DX.VECTOR velocity;
        int graphhandle;
        Timer hidetimer;
        float scale;
        int width;
        int alpha;
        /// <summary>
        /// 消えたかどうか
        /// </summary>
        public bool ishide { get { return hidetimer.IsZero; } }
        //DisposeのCallは一度
        private bool disposed = false;
        public FireWork(DX.VECTOR v, int g,int scalemin,int scalemax)
        {
            position = DX.VAdd(v, DX.VGet(Common.GetRandom(-10,10), Common.GetRandom(-10, 10), Common.GetRandom(-10, 10)));
            graphhandle = g;
            hidetimer = new Timer(Common.GetRandom(10, 20));
            hidetimer.Start();
            velocity= DX.VGet(Common.GetRandom(-10, 10), Common.GetRandom(-10, 10), Common.GetRandom(-10, 10));
            // The scale bounds are percentages, so a random 120 becomes a scale of 1.2.
            scale = (float)Common.GetRandom(scalemin,scalemax)/100f;
            int a;
            // Only the image width is kept; the height goes into a discarded variable, and the
            // billboard size comes from the width alone.
            DX.GetGraphSize(g, out width,out a);
            // For example, a 64-pixel-wide image at scale 1.2 is drawn 76 wide.
            width = (int)(width * scale);
            alpha = 255;
        }
        public virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                //DisposeのCallは一度
                disposed = true;

                //Timerクラスの後始末
                hidetimer.Dispose();

                if (disposing)
                {
                    // This runs only on the explicit Dispose() path, so the finalizer does not
                    // repeat the cleanup afterwards.
                    GC.SuppressFinalize(this);
                }
            }
        }
        public void Dispose()
        {
            //ここの引数がtrueならManaged,Unmanaged両方の後始末をする
            Dispose(true);
        }
        ~FireWork()
        {
            //ここの引数がfalseならUnmanagedオブジェクトのみの後始末をし、Managedオブジェクトは触らない
            Dispose(false);
        }
        public void Run()
        {
            position = DX.VAdd(position, velocity);
            hidetimer.Run();
            // The alpha drops to 150 once the timer is within 5 of its maximum, for example from
            // 10 when the maximum is 15, and it never returns to 255.
            if (!(hidetimer.timer < hidetimer.timermax - 5))
            {
                alpha = 150;
            }
        }
        public void Draw()
        {
            Common.SetAlpha(alpha);
            // A centre of 0.5, 0.5 places the billboard's middle at the position.
            DX.DrawBillboard3D(position, 0.5f, 0.5f, width, 0, graphhandle, DX.TRUE);
            Common.ResetAlpha();
        }
    }
}

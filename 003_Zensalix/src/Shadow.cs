using System;
using DxLibDLL;
using VECTOR = DxLibDLL.DX.VECTOR;
using VERTEX3D = DxLibDLL.DX.VERTEX3D;
namespace Zensalix
{
    /// <summary>
    /// 影クラス
    /// </summary>
    public class Shadow:IDisposable
    {
        /// <summary>
        /// 当たり判定対象
        /// </summary>
        private GameObject3D host;
        /// <summary>
        /// 4頂点のうち上面描画対象
        /// 6頂点
        /// </summary>
        private VERTEX3D[] vertexes;
        /// <summary>
        /// グラフィック
        /// </summary>
        private int grahandle;
        /// <summary>
        /// 解放したか
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="target">影を付ける対象</param>
        public Shadow(GameObject3D target)
        {
            host = target;
            // The graphic comes from DataSet, and the vertices are a copy of VERTEXBASE, so edits
            // stay per shadow.
            grahandle = DataSet.GetGHShadow();
            vertexes = (VERTEX3D[])Config.VERTEXBASE.Clone();
        }
        /// <summary>
        /// 座標をリフレッシュ
        /// </summary>
        private void RefreshPositions()
        {
            // The lift distance is host.Width along the overobject's direction, and only its y
            // part is used.
            float height = host.Width;
            //法線ベクトルにかけた値がリフレッシュ上面高さ
            VECTOR pos = DX.VScale(host.overobject.direction, height);
            //UV値は不変
            vertexes[0].pos = host.pos0;
            vertexes[1].pos = host.pos1;
            vertexes[2].pos = host.pos4;
            vertexes[3].pos = host.pos1;
            vertexes[4].pos = host.pos4;
            vertexes[5].pos = host.pos5;
            // All four corners are raised by the same height, so the shadow lies flat at the top.
            // The triangles are pos0-pos1-pos4 and pos1-pos4-pos5, in VERTEXBASE order, so its UVs
            // still apply.
            vertexes[0].pos.y += pos.y;
            vertexes[1].pos.y += pos.y;
            vertexes[2].pos.y += pos.y;
            vertexes[3].pos.y += pos.y;
            vertexes[4].pos.y += pos.y;
            vertexes[5].pos.y += pos.y;
        }
        /// <summary>
        /// 描画
        /// </summary>
        public void Draw()
        {
            // A shadow is drawn only for a gravity object standing on something. The overobject
            // check also keeps RefreshPositions from reading a null.
            if (!host.isgravity) { return; }//重力判定なしなら描画もなし
            if (!host.isstand) { return; }//着地判定がなかったら描画もなし
            if (host.overobject == null) { return; }//乗っているものがないなら描画もなし
            RefreshPositions();
            DX.DrawPolygon3D(vertexes, 2, grahandle, DX.TRUE);
        }

        public virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                vertexes = null;
                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        ~Shadow()
        {
            Dispose(false);
        }
    }
}

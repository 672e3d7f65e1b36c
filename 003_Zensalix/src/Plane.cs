/*
 * Draws a textured flat rectangle in 3D as two triangles built from six vertices cloned from
 * Config.VERTEXBASE. The corner properties pos0 to pos3 write both the vertex buffer and the
 * positions array, duplicating the two corners the triangles share. pos4 to pos7 always read zero,
 * and pos8 onward are held only in positions. Init lays the rectangle out from its size, rotates
 * it about x, y and z in that order, and moves it to position. Run moves it by velocity and copies
 * positions back into the vertices, SetLinkBox fits it to a face of another box, and textures can
 * tile by scaled UVs and scroll through AddUV.
 */
using System;
using DxLibDLL;

namespace Zensalix
{
    public class Plane : GameObject3D
    {
        private int[] grahandles;
        /// <summary>
        /// Six vertices for two triangles; pos1 and pos3 each appear twice.
        /// </summary>
        private DX.VERTEX3D[] vertexes = null;

        private DX.VECTOR pos = new DX.VECTOR();
        public override DX.VECTOR position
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

        public int grahandle
        {
            get { return grahandles[idanime]; }
        }

        /// <summary>
        /// Corner getters read the vertex buffer; setters write the vertex and the same slot of
        /// positions.
        /// </summary>
        public override DX.VECTOR pos0
        {
            get
            {
                return vertexes[0].pos;
            }
            set
            {
                vertexes[0].pos = value;
                positions[0] = value;
            }
        }

        public override DX.VECTOR pos1
        {
            get
            {
                return vertexes[1].pos;
            }
            set
            {
                vertexes[1].pos = value;
                // Shared corner: vertices 1 and 3 are the same point in the two triangles.
                vertexes[3].pos = value;
                positions[1] = value;
            }
        }

        public override DX.VECTOR pos2
        {
            get
            {
                return vertexes[5].pos;
            }
            set
            {
                vertexes[5].pos = value;
                positions[2] = value;
            }
        }

        public override DX.VECTOR pos3
        {
            get
            {
                return vertexes[2].pos;
            }
            set
            {
                vertexes[2].pos = value;
                vertexes[4].pos = value;
                positions[3] = value;
            }
        }

        /// <summary>
        /// A plane has no back corners; these read as zero and ignore writes.
        /// </summary>
        public override DX.VECTOR pos4
        {
            get
            {
                return Common.VEmpty;
            }
            set
            {
            }
        }

        public override DX.VECTOR pos5
        {
            get
            {
                return Common.VEmpty;
            }
            set
            {
            }
        }

        public override DX.VECTOR pos6
        {
            get
            {
                return Common.VEmpty;
            }
            set
            {
            }
        }

        public override DX.VECTOR pos7
        {
            get
            {
                return Common.VEmpty;
            }
            set
            {
            }
        }

        public override DX.VECTOR pos8
        {
            get
            {
                return positions[8];
            }
            set
            {
                positions[8] = value;
            }
        }

        public override DX.VECTOR pos9
        {
            get
            {
                return positions[9];
            }
            set
            {
                positions[9] = value;
            }
        }

        public override DX.VECTOR posc
        {
            get
            {
                return positions[10];
            }
            set
            {
                positions[10] = value;
            }
        }

        public override DX.VECTOR pos11
        {
            get
            {
                return positions[11];
            }
            set
            {
                positions[11] = value;
            }
        }

        public override DX.VECTOR pos12
        {
            get
            {
                return positions[12];
            }
            set
            {
                positions[12] = value;
            }
        }

        public override DX.VECTOR pos13
        {
            get
            {
                return positions[13];
            }
            set
            {
                positions[13] = value;
            }
        }

        public override DX.VECTOR pos14
        {
            get
            {
                return positions[14];
            }
            set
            {
                positions[14] = value;
            }
        }

        public override DX.VECTOR pos15
        {
            get
            {
                return positions[15];
            }
            set
            {
                positions[15] = value;
            }
        }

        public override DX.VECTOR pos16
        {
            get
            {
                return positions[16];
            }
            set
            {
                positions[16] = value;
            }
        }

        public override bool IsNotChangePosition
        {
            get
            {
                // True while position still equals posc, the value recorded at Init or SetLinkBox.
                return position.Equals(posc);
            }
        }

        public bool isalpha = false;

        public Plane(DX.VECTOR vp, DX.VECTOR vs, DX.VECTOR vr, int[] grahandles, bool isloopx, bool isloopy)
        {
            position = vp;
            radian = vr;
            this.grahandles = grahandles;
            size = vs;
            // A size axis at or below 0 takes the texture size, and if one axis is at or below 0,
            // a positive other axis becomes a multiple of the texture size. For a 64 by 32
            // texture, size (0, 2) becomes (64, 64), while (100, 50) stays in world units.
            if (size.x <= 0 || size.y <= 0)
            {
                float w, h;
                DX.GetGraphSizeF(grahandle, out w, out h);
                if (size.x <= 0)
                {
                    size.x = w;
                }
                else
                {
                    size.x = size.x * w;
                }

                if (size.y <= 0)
                {
                    size.y = h;
                }
                else
                {
                    size.y = size.y * h;
                }
            }
            // One animation frame per handle; grahandle reads the current one.
            idanimemax = grahandles.Length;
            IsTexLoopU = isloopx;
            IsTexLoopV = isloopy;
            Init();
            positionzero = position;
        }
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Init()
        {
            base.Init();
            // 17 slots, one per corner property: indexes 0-9 for pos0-pos9, 10 for posc, and 11-16
            // for pos11-pos16.
            positions = new DX.VECTOR[17];

            // Cloned, so UV changes and corner writes leave the shared template as it was.
            vertexes = (DX.VERTEX3D[])Config.VERTEXBASE.Clone();
            RefreshUV();

            // Corners start in the x-y plane from the origin, with Width along x and Height along
            // y, before rotation and the move to position.
            pos0 = DX.VGet(0f, 0f, 0f);
            pos1 = DX.VGet(Width, 0f, 0f);
            pos2 = DX.VGet(Width, Height, 0f);
            pos3 = DX.VGet(0f, Height, 0f);

            // Rotations are applied x, then y, then z; each is skipped when its angle is 0.
            if (radian.x != 0)
            {
                DX.MATRIX mat = DX.MGetRotX(radian.x);
                pos0 = DX.VTransform(pos0, mat);
                pos1 = DX.VTransform(pos1, mat);
                pos2 = DX.VTransform(pos2, mat);
                pos3 = DX.VTransform(pos3, mat);
            }
            if (radian.y != 0)
            {
                DX.MATRIX mat = DX.MGetRotY(radian.y);
                pos0 = DX.VTransform(pos0, mat);
                pos1 = DX.VTransform(pos1, mat);
                pos2 = DX.VTransform(pos2, mat);
                pos3 = DX.VTransform(pos3, mat);
            }
            if (radian.z != 0)
            {
                DX.MATRIX mat = DX.MGetRotZ(radian.z);
                pos0 = DX.VTransform(pos0, mat);
                pos1 = DX.VTransform(pos1, mat);
                pos2 = DX.VTransform(pos2, mat);
                pos3 = DX.VTransform(pos3, mat);
            }
            pos0 = DX.VAdd(pos0, position);
            pos1 = DX.VAdd(pos1, position);
            pos2 = DX.VAdd(pos2, position);
            pos3 = DX.VAdd(pos3, position);
            //真ん中を戻すために操作
            position = DX.VAdd(DX.VSub(pos2, pos0), pos0);
            posc = position;
            positionpres.Add(position);
            radianpre = radian;
            RefreshDirection();
        }
        public void Dispose()
        {
            if (!disposed)
            {
                grahandles = null;
                vertexes = null;
                base.Dispose();
            }
        }
        ~Plane()
        {
            Dispose(false);
        }
        /// <summary>
        /// カメラ内確認更新
        /// </summary>
        public override void RefreshCamera()
        {
            // During a message the plane can be turned on but not off: once on camera, it stays so
            // until messages end.
            if (Config.IsMessage)//メッセージ中なら
            {
                bool isw = DX.CheckCameraViewClip_Box(pos0, pos2) == DX.FALSE || isnocamera;
                if (iscamera && !isw)
                {
                    iscamera = true;
                }
                else
                {
                    iscamera = isw;
                }
            }
            else
            {
                // The box check uses corners pos0 and pos2; isnocamera forces the plane visible.
                iscamera = DX.CheckCameraViewClip_Box(pos0, pos2) == DX.FALSE || isnocamera;
            }
        }
        /// <summary>
        /// 全て4つの頂点をリフレッシュ
        /// </summary>
        public void RefreshVertex()
        {
            // Skips when position equals positionpre. Otherwise each corner is written from its
            // positions slot, which pushes positions into the vertex buffer.
            if (position.Equals(positionpre)) return;
            pos0 = positions[0];
            pos1 = positions[1];
            pos2 = positions[2];
            pos3 = positions[3];
            posc = positions[10];
        }
        /// <summary>
        /// テクスチャのUVを更新
        /// </summary>
        private void RefreshUV()
        {
            // Tiled axes take the template UVs times size over texture size: a width of 256 on a
            // 64-wide texture gives 4 repeats, however often this runs.
            if (IsTexLoopU || IsTexLoopV)
            {
                float tw, th;//テクスチャ自体のサイズ
                DX.GetGraphSizeF(grahandle, out tw, out th);
                //今板ポリが見えてるテクスチャの割合
                float valueu = Width / tw;
                float valuev = Height / th;
                for (int i = 0; i < vertexes.Length; i++)
                {
                    if (IsTexLoopU)
                    {
                        vertexes[i].u = Config.VERTEXBASE[i].u * valueu;
                    }
                    if (IsTexLoopV)
                    {
                        vertexes[i].v = Config.VERTEXBASE[i].v * valuev;
                    }
                }
            }
        }

        /// <summary>
        ///実行 
        /// </summary>
		public override void Run()
        {
            base.Run();
            // Off camera, the plane is neither moved nor refreshed.
            if (!iscamera)
            {
                return;
            }

            // RefreshVertex must follow RefreshPositions, since it copies positions into the
            // vertices.
            position = DX.VAdd(position, velocity);//位置を変化
            RefreshPositions();//頂点の更新
            RefreshVertex();
            Refresh();
        }
        /// <summary>
        /// 範囲リンクボックスを設定
        /// </summary>
        /// <param name="linkbox">範囲リンクボックス</param>
        /// <param name="surface">どの面か</param>
        /// <param name="istop">上面描画か</param>
        public override void SetLinkBox
            (GameObject3D linkbox, Surface surface,bool istop,
            bool isright, bool iswfull, bool ishfull, bool isdfull)
        {
            // The old first corner is added to every new corner, so the plane's earlier pos0
            // becomes an offset from the link box face.
            DX.VECTOR dpos = pos0;//1点目のズレを防ぐ
            //状況により設定分岐
            switch (surface)
            {
                // Front and back use link box corners pos3 and pos2, or pos7 and pos6, as the
                // plane's lower corners and place the upper ones Height above; any other surface
                // leaves the plane unchanged.
                case (Surface.front):
                    pos0 = linkbox.pos3;
                    pos3 = DX.VGet(pos0.x, pos0.y + Height, pos0.z);
                    pos1 = linkbox.pos2;
                    pos2 = DX.VGet(pos1.x, pos1.y + Height, pos1.z);
                    break;
                case (Surface.back):
                    pos0 = linkbox.pos7;
                    pos3 = DX.VGet(pos0.x, pos0.y + Height, pos0.z);
                    pos1 = linkbox.pos6;
                    pos2 = DX.VGet(pos1.x, pos1.y + Height, pos1.z);
                    break;
                default:
                    return;
            }
            //上記修正による真ん中の修正
            position = DX.VAdd(DX.VSub(pos2, pos0), pos0);
            //ベクトルデータのズレ調整
            pos0 = DX.VAdd(pos0, dpos);
            pos1 = DX.VAdd(pos1, dpos);
            pos2 = DX.VAdd(pos2, dpos);
            pos3 = DX.VAdd(pos3, dpos);
            position = DX.VAdd(position, dpos);//vpの調整もする
            posc = position;
            //リンクボックスの大きさ完成と違うならリンクボックスに合わせる
            if (IsTexLoopU)
            {
                // Tiled axes take the fitted edge lengths so RefreshUV repeats the texture across
                // the new face. Example: the front face with link pos3 (0,0,0), pos2 (8,0,0),
                // Height 4 and old pos0 (1,0,0) gives corners (1,0,0), (9,0,0), (9,4,0) and
                // (1,4,0), and a tiled U then sets Width to 8.
                Width = DX.VSize(DX.VSub(pos1, pos0));
            }
            if (IsTexLoopV)
            {
                Height = DX.VSize(DX.VSub(pos3, pos0));
            }
            RefreshUV();
            // The fitted spot becomes the new positionzero.
            positionzero = position;
        }
		public override void Draw()
        {
            //isalphaが一致しないならば通さない
            if (Config.IsDecoAlpha)
            {
                // Each plane draws in only one of two passes: with Config.IsDecoAlpha set, only
                // planes with isalpha draw; otherwise only those without.
                if (!isalpha)
                {
                    return;
                }
            }
            else
            {
                if (isalpha)
                {
                    return;
                }
            }
            // Off-camera planes are skipped. The texture address mode is set on every draw because
            // it is shared drawing state that other drawing can change.
            if (!iscamera)
            {
                return;
            }
            //UVの端の処理を設定
            DX.SetTextureAddressModeUV(texturemodeu, texturemodev);
            if (isalpha)
            {
                // galpha applies only to alpha planes and is reset after the draw.
                SetAlpha(galpha);
            }
            //4頂点、2ポリゴン、テクスチャあり
            DX.DrawPolygon3D(vertexes, 2, grahandle, DX.TRUE);

            if (isalpha)
            {
                ResetAlpha();
            }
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
            // Scrolls the texture by shifting all UVs; once vertex 1 passes 1 or vertex 0 passes
            // -1 on an axis, every UV on that axis moves back by one whole unit. Example: a u of
            // 0.98 at vertex 1 plus 0.05 is 1.03, so all u values drop by 1 and it reads 0.03.
            for (int i = 0; i < vertexes.Length; i++)
            {
                vertexes[i].u += u;
                vertexes[i].v += v;
            }
            if (vertexes[1].u > 1.0f)
            {
                for (int i = 0; i < vertexes.Length; i++)
                {
                    vertexes[i].u--;
                }
            }
            if (vertexes[0].u < -1.0f)
            {
                for (int i = 0; i < vertexes.Length; i++)
                {
                    vertexes[i].u++;
                }
            }

            if (vertexes[1].v > 1.0f)
            {
                for (int i = 0; i < vertexes.Length; i++)
                {
                    vertexes[i].v--;
                }
            }
            if (vertexes[0].v < -1.0f)
            {
                for (int i = 0; i < vertexes.Length; i++)
                {
                    vertexes[i].v++;
                }
            }
        }
        /// <summary>
        /// Animation, graph sets, textures and mesh visibility have no effect on a plane; these
        /// overrides do nothing.
        /// </summary>
        public override void SetIdAnime(int idanime) { 
        }
        public override void SetGraphs(int[][] grahandles) { 
        }

        public override void SetTexture(int grahandle, int idtexture)
        {
        }

        public override void SetMeshVisible(bool isvisible, int idmesh)
        {
        }

        public override void RunOutObs()
        {
            RunOut();
        }
	}
}

/*
 * Drives a loaded 3D model as a box-shaped game object, keeping its world position in the model
 * handle itself and its corner points in positions. The constructor copies scale, bounds and mesh
 * flags from a ModelSet and calls Init. Init scales the model, attaches animation 0, lifts it so
 * its lowest local point rests on the given y, and builds the corner points. Each Run, while on
 * camera, aligns velocity with any object the model stands on, turns it to face its horizontal
 * movement, moves it, and sets the animation time and rotation. Draw can render in two passes, so
 * that marked meshes face a target while the rest keep the model's own heading.
 */
using DxLibDLL;

namespace Zensalix
{
    /// <summary>
    /// モデルの制御
    /// </summary>
    public class Model : Box
    {
        /// <summary>
        /// 表示メッシュ判定項目
        /// </summary>
        private bool[] ismeshtops;
        /// <summary>
        /// 非表示メッシュ判定項目
        /// </summary>
        private bool[] isnotmesh;
        /// <summary>
        /// モデルのハンドル
        /// </summary>
        private int modelhandle;
        /// <summary>
        /// 現在のアニメーションID
        /// </summary>
        private int idattachindex = -1;
        /// <summary>
        /// アタッチのアニメーションインデックス
        /// </summary>
        private int attachindex;

        /// <summary>
        /// Position is read from and written to the model handle, so moving the object and moving
        /// the drawn model are the same step.
        /// </summary>
        public override DX.VECTOR position
        {
            get
            {
                return DX.MV1GetPosition(modelhandle);
            }
            set
            {
                DX.MV1SetPosition(modelhandle, value);
            }
        }

        /// <summary>
        /// pos0 to pos7 live in positions; pos8, pos9 and posc are not overridden here.
        /// </summary>
        public override DX.VECTOR pos0
        {
            get
            {
                return positions[0];
            }
            set
            {
                positions[0] = value;
            }
        }

        public override DX.VECTOR pos1
        {
            get
            {
                return positions[1];
            }
            set
            {
                positions[1] = value;
            }
        }

        public override DX.VECTOR pos2
        {
            get
            {
                return positions[2];
            }
            set
            {
                positions[2] = value;
            }
        }

        public override DX.VECTOR pos3
        {
            get
            {
                return positions[3];
            }
            set
            {
                positions[3] = value;
            }
        }

        public override DX.VECTOR pos4
        {
            get
            {
                return positions[4];
            }
            set
            {
                positions[4] = value;
            }
        }

        public override DX.VECTOR pos5
        {
            get
            {
                return positions[5];
            }
            set
            {
                positions[5] = value;
            }
        }

        public override DX.VECTOR pos6
        {
            get
            {
                return positions[6];
            }
            set
            {
                positions[6] = value;
            }
        }

        public override DX.VECTOR pos7
        {
            get
            {
                return positions[7];
            }
            set
            {
                positions[7] = value;
            }
        }
        /// <summary>
        /// 方角を対象に向ける空間を発動しているか
        /// </summary>
        private bool ismodeltargetmode = false;
        /// <summary>
        /// モデルを対象に向ける
        /// </summary>
        private float modeltargetradiany;

        public Model(float x, float y, float z, ModelSet modelset)
        {
            // Each instance takes the next value of the shared idserialtotal counter.
            idserial = idserialtotal++;
            modelhandle = modelset.modelhandle;
            position = DX.VGet(x, y, z);
            // One uniform scale on all three axes. Size is the unscaled bounding extent times that
            // scale, so bounds -1..3 on x at scale 2 give a width of 8.
            a = DX.VGet(modelset.scalevalue,
                modelset.scalevalue, modelset.scalevalue);
            size = DX.VSub(modelset.localposmax, modelset.localposmin);
            size = DX.VScale(size, modelset.scalevalue);
            localposmax = modelset.localposmax;
            localposmin = modelset.localposmin;
            idanime = -1;
            // The map file holds the 1-based id that DataSet.GetModel takes.
            idgraphdata = (modelset.idmodel + 1).ToString();
            // One flag per mesh, set for meshes hidden through SetMeshVisible; all start false.
            isnotmesh = new bool[DX.MV1GetMeshNum(modelhandle)];
            if (modelset.ismeshtops == null)//ローカル描画がないなら
            {
                // Without a ModelSet list, every mesh counts as drawn in the first pass of
                // DrawModel's two-pass mode.
                ismeshtops = new bool[isnotmesh.Length];
                for (int i = 0; i < ismeshtops.Length; i++)
                {
                    ismeshtops[i] = true;//全表示
                }
            }
            else
            {
                // Cloned, so this instance's array is separate from the ModelSet's.
                ismeshtops = (bool[])modelset.ismeshtops.Clone();
            }
            isright = true;//右を見ているとして初期化。向きの変更は進行方向に依存
            Init();
        }
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Init()
        {
            base.Init();
            DX.MV1SetScale(modelhandle, a);
            // The first call always attaches, since idattachindex starts at -1.
            SetIdAnime(0);
            InitCharaBasePositions();
            // Raises the model so its lowest local point sits at the given y: localposmin.y of -10
            // at scale 2 adds 20 to Y.
            Y -= localposmin.y * a.y;
            // Corner points are base offsets from the lifted position, so they must follow the Y
            // change above.
            pos0 = DX.VAdd(position, basepositions[0]);
            pos1 = DX.VAdd(position, basepositions[1]);
            pos2 = DX.VAdd(position, basepositions[2]);
            pos3 = DX.VAdd(position, basepositions[3]);
            pos4 = DX.VAdd(position, basepositions[4]);
            pos5 = DX.VAdd(position, basepositions[5]);
            pos6 = DX.VAdd(position, basepositions[6]);
            pos7 = DX.VAdd(position, basepositions[7]);
            pos8 = DX.VAdd(position, basepositions[8]);
            pos9 = DX.VAdd(position, basepositions[9]);
            posc = position;
            positionpres.Add(position);
            // direction needs pos2 and pos3, so it comes after the corners.
            RefreshDirection();
            positionzero = position;
        }

        public override void SetIdAnime(int idattachindex)
        {
            // Asking again for the current animation keeps its playback time.
            if (idattachindex == this.idattachindex) return;
            this.idattachindex = idattachindex;
            DX.MV1DetachAnim(modelhandle, attachindex);
            attachindex = DX.MV1AttachAnim(modelhandle, idattachindex, -1, DX.FALSE);
            // The total time is truncated to a whole frame count, and idanime restarts at 0 for
            // the new clip.
            idanimemax = (int)DX.MV1GetAttachAnimTotalTime(modelhandle, attachindex);
            idanime = 0;
        }
        /// <summary>
        /// 解放
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                DX.MV1DetachAnim(modelhandle, attachindex);
                DX.MV1DeleteModel(modelhandle);
                ismeshtops = null;
                shadow.Dispose();
                base.Dispose();
            }
        }
        ~Model()
        {
            Dispose(false);
        }
        /// <summary>
        /// 実行
        /// </summary>
        public override void Run()
        {
            // base.Run runs every frame; the rest runs only while on camera or while
            // Config.IsInitAction is set.
            base.Run();
            if (iscamera || Config.IsInitAction)//カメラ内のみ
            {
                bool isleft = !isright;//左向き判定
                // Standing on an object, the horizontal speed is laid along that object's
                // flattened direction, signed by whether x velocity is negative. For example,
                // velocity (-3,0,4) has speed 5 and moves left, so a non-bullet gets -5 times the
                // direction, giving (-5,0,0) for direction (1,0,0). Bullets keep a positive size,
                // and vertical velocity is left as it was.
                if (overobject != null)//乗ってるオブジェクトがあるとき
                {
                    DX.VECTOR direction = overobject.direction;//方向
                    direction.y = 0;//高さは無視
                    DX.VECTOR v = velocity;//速度取得
                    v.y = 0;//高さは無視
                    isleft = v.x < 0;//左判定
                    float vsize = DX.VSize(v);//大きさ取得
                    if (isleft)
                    {
                        if (type != objtype.bullet)
                        {
                            vsize = -vsize;
                        }
                    }
                    v = DX.VScale(direction, vsize);//大きさを合わせる
                    velocity.x = v.x; velocity.z = v.z;//速度に代入
                }
                // Facing follows the velocity only when IsNotChangeVelocity is false and the model
                // is moving in x or z; a model that isn't moving keeps its last heading.
                if (!IsNotChangeVelocity)//移動方向変化を入れないなら
                {
                    if (velocity.x != 0 || velocity.z != 0)
                    {
                        if (!isrightforce)//右に屈折していないなら
                        {
                            isright = !isleft;//向きを合わせる
                            isrightforce = false;
                        }
                        // The yaw is the velocity's angle turned back a quarter turn, then one
                        // full turn is added if it is at or below -π; for example, -3.5 becomes
                        // about 2.78.
                        float radiany = -Common.GetAtan2(velocity.z, velocity.x);//yの回転角度
                        radiany -= 1.5707964f;//程度分直す
                        if (radiany <= -3.1415927f)//角度がマイナスなら
                        {
                            radiany += 6.2831855f;//PI2追加
                        }
                        radian.y = radiany;//回転角度代入
                    }
                }
                // Order matters: move, rebuild corners, set the animation time, rotate, then
                // Refresh.
                position = DX.VAdd(position, velocity);//位置を変化
                RefreshPositions();//頂点の変化
                DX.MV1SetAttachAnimTime(modelhandle, attachindex, idanime);//表示時間を設定
                if (!IsNotChangeRadian)//回転を許可してる
                {
                    SetRotation(radian);//回転
                }
                Refresh();
                damagetimer.Run();//ダメージタイマーの実行
            }
        }
        /// <summary>
        /// 方向のリフレッシュ
        /// </summary>
        public void RefreshDirection()
        {
            // Unit vector from pos3 to pos2; Run and SetLinkBox read this same member from the
            // object a model stands on.
            direction = DX.VNorm(DX.VSub(pos2, pos3));
        }
        /// <summary>
        /// 角度設定
        /// </summary>
        /// <param name="radian">角度</param>
        private void SetRotation(DX.VECTOR radian)
        {
            // The caller's vector is copied because a bullet recomputes y and z here; x rotation
            // is never applied.
            DX.VECTOR r = radian;//radianを壊さないように
            r.x = 0;//xを設定しない
            // Bullets ignore radian and point along velocity. Yaw is the angle of the horizontal
            // velocity from +x, negated when z is at or above 0. The z rotation is the angle of
            // the x-y velocity from +x, negated when y is negative.
            if (type == objtype.bullet)//弾ならば
            {
                DX.VECTOR v = DX.VGet(1, 0, 0);
                DX.VECTOR velo = velocity;//そのまま使うと書き換るので
                velo.y = 0;//1次元に変換、(z成分のみ)
                velo = DX.VNorm(velo);//正規化
                r.y = DX.VRad(velo, v);//角度取得
                if (velo.z >= 0)
                {
                    r.y *= -1;
                }

                velo = velocity;//そのまま使うと書き換るので
                velo.z = 0;//1次元に変換、(z成分のみ)
                velo = DX.VNorm(velo);//正規化
                r.z = DX.VRad(velo, v);//角度取得

                if (velo.y < 0)
                {
                    r.z *= -1;
                }

                //変な原因のため変換。右斜に正でも
                if (r.y >= 1.5707964f)
                {
                    // A yaw at or past a quarter turn either way mirrors the z angle about π.
                    if (r.z >= 0)
                    {
                        r.z = 3.1415927f - r.z;
                    }
                    else
                    {
                        r.z = 3.1415927f + r.z;
                    }
                }
                else if (r.y <= -1.5707964f)
                {
                    if (r.z >= 0)
                    {
                        // Example: velocity (-1,1,0) gives yaw -π and z angle 3π/4 here, so r.z
                        // becomes -π/4 and the final yaw is -3π/2.
                        r.z = -3.1415927f + r.z;
                    }
                    else
                    {
                        r.z = 3.1415927f + r.z;
                    }
                }
                // Same quarter-turn offset as the yaw built in Run.
                r.y -= 1.5707964f;
            }
            DX.MV1SetRotationXYZ(modelhandle, r);//回転セット
        }
        /// <summary>
        /// モデル表示
        /// </summary>
        private void DrawModel()
        {
            // Two passes: meshes flagged in ismeshtops are drawn turned toward the target, then
            // the others at the model's own rotation. SetMeshVisibleDraw keeps meshes hidden by
            // SetMeshVisible off in both passes.
            if (ismodeltargetmode)//方角を向けさせるなら
            {
                SetRotation(DX.VGet(0, modeltargetradiany, 0));//向けさせる
                for (int i = 0; i < ismeshtops.Length; i++)
                {
                    SetMeshVisibleDraw(ismeshtops[i], i);//表記非表記設定
                }
                DX.MV1DrawModel(modelhandle);//描画
                // The second pass's visibility stays in place after drawing;
                // SetIsModelTarget(false) shows the meshes again.
                SetRotation(radian);//元の方向
                for (int i = 0; i < ismeshtops.Length; i++)
                {
                    SetMeshVisibleDraw(!ismeshtops[i], i);//表記非表記逆設定
                }
                DX.MV1DrawModel(modelhandle);//描画
            }
            else
            {
                DX.MV1DrawModel(modelhandle);//描画
            }
        }
        /// <summary>
        /// 描画
        /// </summary>
        public override void Draw()
        {
            if (iscamera)
            {
                if (!damagetimer.IsZero)//ダメージ状態のときは
                {
                    // While damaged, the model is half transparent on even timer ticks and opaque
                    // on odd ones, so it blinks; opacity returns to 1 after drawing.
                    if (damagetimer.timer % 2 == 0)//半透過タイマー
                    {
                        DX.MV1SetOpacityRate(modelhandle, 0.5f);//半透過
                    }
                }
                DX.MV1SetAttachAnimTime(modelhandle, attachindex, idanime);
                DrawModel();
                DX.MV1SetOpacityRate(modelhandle, 1);
                shadow.Draw();
                DrawDebug();
            }
        }
        /// <summary>
        /// 範囲リンクボックスを設定
        /// </summary>
        /// <param name="linkbox">範囲リンクボックス</param>
        /// <param name="surface">どの面か</param>
        /// <param name="istop">上面描画か</param>
        public override void SetLinkBox
            (GameObject3D linkbox, Surface surface, bool istop,
            bool isright, bool iswfull, bool ishfull, bool isdfull)
        {
            // Places the model on the link box: its horizontal distance from the world origin is
            // laid along the box's direction from the box's pos11, and its own height is kept.
            // Position (3,5,4) gives length 5, so with direction (0,0,1) it lands at pos11 plus
            // (0,5,5).
            overobject = linkbox;//オブジェクトを設定
            DX.VECTOR pos11 = position;//もとの位置
            DX.VECTOR pos = pos11;
            pos.y = 0;//高さは無視して
            //自分+(リンクボックス方向＊自分の本来の大きさ(高さ無視))
            //高さは自分の位置
            pos = DX.VScale(overobject.direction, DX.VSize(pos));
            pos.y = pos11.y;//高さの設定
            position = DX.VAdd(overobject.pos11,pos);
            RefreshPositions();//座標のリフレッシュ
            // History restarts at the new spot, so DrawHistory draws no trail from the old one.
            positionpres.Clear();
            positionpres.Add(position);
        }

        public override void SetAlpha(int alpha)
        {
            // Alpha 0-255 maps to opacity 0-1, so 128 gives about 0.5.
            DX.MV1SetOpacityRate(modelhandle, alpha / 255f);
        }

        public override void ResetAlpha()
        {
            DX.MV1SetOpacityRate(modelhandle, 1);
        }

        public override void DrawHistory()
        {
            DX.VECTOR pos = position;
            // Older entries are fainter: with 4 stored positions the opacities are 0, 0.25, 0.5
            // and 0.75, so the oldest is invisible. The handle's real position and full opacity
            // are restored afterwards.
            float alpharate = 1f / positionpres.Count;//透過割合
            for (int i = 0; i < positionpres.Count; i++)
            {
                DX.VECTOR temppos = positionpres[i];//これまでの位置情報を順に見る
                DX.MV1SetPosition(modelhandle, temppos);//モデルの位置を対象に
                DX.MV1SetOpacityRate(modelhandle, alpharate * (i));//透過率
                DX.MV1DrawModel(modelhandle);
            }
            DX.MV1SetOpacityRate(modelhandle, 1);//透過率を元に戻す
            DX.MV1SetPosition(modelhandle, pos);//モデルの位置を戻す
        }

        public override void AddUV(float u, float v)
        {
        }

        public override void SetGraphs(int[][] grahandles)
        {
        }

        public override void SetTexture(int grahandle, int idtexture)
        {
            DX.MV1SetTextureGraphHandle(modelhandle, idtexture, grahandle, DX.FALSE);
        }

        public override void SetMeshVisible(bool isvisible, int idmesh)
        {
            DX.MV1SetMeshVisible(modelhandle, idmesh, isvisible ? DX.TRUE : DX.FALSE);
            // Recorded so the two-pass draw never shows a mesh hidden here.
            isnotmesh[idmesh] = !isvisible;
        }

        private void SetMeshVisibleDraw(bool isvisible, int idmesh)
        {
            // Meshes hidden through SetMeshVisible stay hidden.
            if (isnotmesh[idmesh]) return;
            DX.MV1SetMeshVisible(modelhandle, idmesh, isvisible ? DX.TRUE : DX.FALSE);
        }
        /// <summary>
        /// 対象に合わせる関数
        /// </summary>
        public void SetIsModelTarget(GameObject target, bool ismodeltargetmode)
        {
            // target is read only when turning the mode on, so turning it off may pass null.
            if (ismodeltargetmode)//対象に向けさせるなら
            {
                DX.VECTOR v = DX.VGet(1, 0, 0);//横右方向ベクトル
                DX.VECTOR target2target = DX.VSub(target.position, position);
                target2target.y = 0;
                target2target = DX.VNorm(target2target);
                //ベクトルから割り出したラジアンは裏表の区別をつけられないので変換
                if (target2target.z >= 0)
                {
                    // VRad gives an unsigned angle from +x, so the sign comes from z, and then a
                    // quarter turn is taken off as in SetRotation: a target straight along +z
                    // gives -π/2 - π/2 = -π.
                    modeltargetradiany = -DX.VRad(target2target, v) - 1.5707964f;
                }
                else
                {
                    modeltargetradiany = DX.VRad(target2target, v) - 1.5707964f;
                }
            }
            else
            {
                if (this.ismodeltargetmode)
                {
                    // Leaving target mode makes every mesh visible again except those hidden
                    // through SetMeshVisible.
                    for (int i = 0; i < ismeshtops.Length; i++)
                    {
                        SetMeshVisibleDraw(true, i);
                    }
                }
            }
            this.ismodeltargetmode = ismodeltargetmode;
        }

        public override void RunOutObs()
        {
            RunOut();
        }
    }
}

/*
 * Holds the game's text-file databases and loads DxLib image, sound, model and bullet-pattern
 * resources on demand by 1-based ID. Each loaded handle is cached in a list that shares its index
 * with a list of loaded zero-based IDs. InitSystemData runs first to read the key=value settings
 * and choose the file prefix. InitDataSet then reloads the other tables and frees every handle
 * from the previous scene before replacing the caches. Image handles are swept: each request flags
 * its entry, SetDeleteGraphs frees entries that were neither flagged nor required, and
 * SetDeleteIsNextOFFs clears all flags.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using DxLibDLL;


namespace Zensalix
{
	/// @brief システム設定やデータベースを管理するクラス(static)
	/// 汎匶的なデータベースの取得や、先行ロード機能が可能
	public static class DataSet
	{
		// システム用
		public static List<string> systemkeydb;			// システム設定用データベース
		/// <summary>
		/// Kept index-aligned with systemkeydb, so the value for systemkeydb[i] is
		/// systemvaluedb[i].
		/// </summary>
		public static List<string> systemvaluedb;		// システム設定用データベース
		public static List<string[]> imagedb;			// グラフィックデータベース
		public static List<string[]> imagecubedb;		// グラフィックデータベース
		public static List<string[]> modeldb;			// モデルデータベース
		public static List<string[]> enemydb;			// エネミーデータベース
		public static List<string[]> mapdatalist;		// マップデータリスト(動的に生成される)
		public static List<string[]> sounddb;			// 音楽系データベース
		public static List<string[]> patterndb;			// バレットパターン系データベース
		public static List<string[]> tipsdb;			// 案内系データベース

		/// <summary>
		/// graphhandlelist, isgraphhandlemusts, isgraphhandleloadnexts and idloadedimagelist are
		/// parallel: entry i in each describes the same loaded image, so every add or remove must
		/// touch all four at the same index. Each element is an array because an animation sheet is
		/// split into one handle per frame.
		/// </summary>
		public static List<int[]> graphhandlelist;		// グラフィックハンドルリスト
		public static List<bool> isgraphhandlemusts;	// 必須かどうか
		public static List<bool> isgraphhandleloadnexts;// 予約ロードを行うかどうか
		/// <summary>
		/// Holds master models loaded from file; GetModel hands out duplicates of these, and
		/// InitDataSet deletes the masters.
		/// </summary>
		public static List<int> modellist;				// モデルハンドルリスト
		public static List<int> soundhandlelist;		// サウンドハンドルリスト
		/// <summary>
		/// Parallel to soundhandlelist and idloadedsoundlist; each value comes from the second
		/// column of the sound record and defaults to 10000.
		/// </summary>
		public static List<int> soundwaitlist;			// サウンドウェイトリスト
		public static List<int> soundhandlestoplist;	// 停止予定サウンドハンドルリスト
		public static List<List<string[]>> patternlist;				// バレットパターンリスト(エネミーが保持する)

		/// <summary>
		/// Stores zero-based IDs (the requested ID minus one); the position of an ID here is the
		/// index into the matching handle list.
		/// </summary>
		public static List<int> idloadedimagelist;		// ロード済みグラフィックIDリスト
		public static List<int> idloadedimagefixedlist;	// ロード済み代替グラフィックIDリスト
		public static List<int> idloadedmodellist;		// ロード済みモデルIDリスト
		public static List<int> idloadedsoundlist;		// ロード済みサウンドIDリスト
		public static List<int> idloadedpatternlist;	// ロード済みパターンIDリスト

		public static List<string[]> messagedatalist;		// メッセージリスト

		/// <summary>
		/// Sound handles queued by the SetSE helpers; nothing in this class plays them.
		/// </summary>
		public static List<int> selist;						// 効果音リスト

		/// <summary>
		/// -1 means no music handle is set; SetMusic with an ID below 1 also stores -1, because
		/// GetSound returns -1 for such IDs.
		/// </summary>
		public static int musichandle = -1;				// 音楽ハンドル
		public static int musichandlepre = -1;			// 音楽ハンドル(前の楽曲)

		public static int musicvolume = 0;				// 楽曲ボリューム

		public static string mapfilename = "";			// マップファイル名
		public static string mapfilenamepre = "";		// マップファイル名(前)
		public static string mapname = "";				// マップ名
		public static string floorname = "";			// 階層名
		public static string mapcontext = "";			// マップ内容
		public static string playername = "";			// プレイヤー名


		/// <summary>
		/// True while mapfilenamepre still equals its initial value; this class never assigns it,
		/// so the value changes only through callers.
		/// </summary>
		public static bool IsStartGame {
			get {
				return mapfilenamepre == "";
			}
		}


		#region システム系


		/// @brief 初期化処理
		/// システム設定ファイルからデータベースを生成
		public static void InitSystemData()
		{
			systemkeydb = new List<string>();					// システム設定用データベース
			systemvaluedb = new List<string>();					// システム設定用データベース

			// Only the presence of _im.txt matters; its contents are never read. When it exists,
			// CODE becomes "im_", which prefixes the system database name here and the image names
			// that are requested with Config.CODE further down.
			Config.IsImokon = File.Exists(Config.DIRDB + "_im.txt");

			if (Config.IsImokon) {
				Config.CODE = "im_";
			}

			List<string[]> list = Common.GetFileStringsSP(Config.DIRDB + Config.CODE + "_systemdb.txt");

			foreach( string[] line in list ) {
				// Only the first field of each line is used; for example "volume=80" stores key
				// "volume" and value "80" at the same index in both lists.
				string[] keyvalues = line[0].Split('=');

				systemkeydb.Add( keyvalues[0] );
				systemvaluedb.Add( keyvalues[1] );
			}
		}

		/// @brief 初期化処理
		/// シーンが切り替わったときに初期化すればよいデータベース
		public static void InitDataSet()
		{
			// The tables are re-read from disk on every call, replacing the previous lists.
			imagedb = Common.GetFileStrings(Config.DIRDB + "_imagedb.txt");
			imagecubedb = Common.GetFileStrings(Config.DIRDB + "_imagecubedb.txt");
			modeldb = Common.GetFileStrings(Config.DIRDB + "_modeldb.txt");
			sounddb = Common.GetFileStrings(Config.DIRDB + "_sounddb.txt");
			enemydb = Common.GetFileStrings(Config.DIRDB + "_enemydb.txt");
			patterndb = Common.GetFileStrings(Config.DIRDB + "_patterndb.txt");
			tipsdb = Common.GetFileStrings(Config.DIRDB + "_tipsdb.txt");

			// Emptying the loaded-ID lists empties every cache, so the next GetGraph, GetSound,
			// GetModel or GetPattern call loads from disk again.
			idloadedimagelist = new List<int>();				// ロード済みグラフィックIDリスト
			idloadedimagefixedlist = new List<int>();			// ロード済み代替グラフィックIDリスト
			idloadedmodellist = new List<int>();				// ロード済みモデルIDリスト
			idloadedsoundlist = new List<int>();				// ロード済みサウンドIDリスト
			idloadedpatternlist = new List<int>();				// ロード済みパターンIDリスト
			
			patternlist = new List<List<string[]>>();			// バレットパターンリスト

			selist = new List<int>();							// 効果音リスト

			soundhandlestoplist = new List<int>();			// 停止予定サウンドハンドルリスト

			messagedatalist = new List<string[]>();				// メッセージリスト

			// メモリ解放予定データの破棄
			if (graphhandlelist != null) {
				// Old handles are released before their lists are replaced, because after
				// reassignment nothing refers to them any more. The null checks cover the first
				// call, when no list exists yet.
				foreach(int[] removeid in graphhandlelist)
				{
					foreach(int id in removeid)
						DX.DeleteGraph(id);	// グラフィックをメモリから削除
				}
			}

			// Recreated together so the parallel image lists start empty and stay aligned with
			// idloadedimagelist.
			graphhandlelist = new List<int[]>();				// グラフィックハンドルリスト
			isgraphhandlemusts = new List<bool>();				// 必須かどうか
			isgraphhandleloadnexts = new List<bool>();			// 予約ロードを行うかどうか
			
			if (modellist != null) {
				foreach(int removeid in modellist)
				{
					DX.MV1DeleteModel(removeid);
				}
			}
				
			modellist = new List<int>();						// モデルハンドルリスト
			
			if (soundhandlelist != null)
			{
				foreach(int removeid in soundhandlelist)
					DX.DeleteSoundMem(removeid);
			}
				
			soundhandlelist = new List<int>();					// サウンドハンドルリスト
			soundwaitlist = new List<int>();					// サウンドウェイトリスト
		}


		#endregion

		#region 検索系


		/// @brief システムキーと値の検索
		/// システム設定用データベースから検索
		public static string GetSystemValue(string key)
		{
			// IndexOf returns the first match, so for a duplicated key the earlier line wins; an
			// unknown key yields "".
			int i = systemkeydb.IndexOf(key);

			if (i < 0)	return "";

			return systemvaluedb[i];
		}

		/// @brief エネミーデータを取得する
		public static string[] GetEnemyData(int idenemy)
		{
			// IDs are 1-based: enemy 1 is enemydb[0].
			idenemy--;

			return enemydb[idenemy];
		}

		/// @brief パターンの取得
		public static List<string[]> GetPattern(int idpattern)
		{
			idpattern--;

			// Pattern IDs are 1-based as well; any ID below 1 returns null.
			if (idpattern < 0) return null;

			// Each pattern file is read once. Later calls return the same cached list instance, so
			// a caller that edits it changes it for every other holder.
			int i = idloadedpatternlist.IndexOf(idpattern);

			if (i == -1) {
				string filename = patterndb[idpattern][0];

				List<string[]> list = Common.GetFileStrings(Config.DIRPATTERN + filename);

				idloadedpatternlist.Add(idpattern);
				patternlist.Add(list);

				return list;
			} else {
				return patternlist[i];
			}
		}

		/// @brief サウンドハンドルの取得
		public static int GetSound(int idsound)
		{
			idsound--;

			// IDs below 1 return -1 without touching the caches.
			if (idsound < 0) return -1;
			
			int i = idloadedsoundlist.IndexOf(idsound);

			if (i == -1) {
				string filename = sounddb[idsound][0];

				int handle = DX.LoadSoundMem(Config.DIRSOUND + filename);
				
				int wait;
				
				// The optional second column sets the wait. A missing column or a negative value
				// gives 10000, while text that fails to parse leaves TryParse's 0, which is kept:
				// "-5" gives 10000, "abc" gives 0.
				if (sounddb[idsound].Length > 1){
					int.TryParse(sounddb[idsound][1], out wait);
					
					if (wait < 0) {
						wait = 10000;
					}
					
				}else{
					wait = 10000;
				}

				// Appended together so idloadedsoundlist, soundhandlelist and soundwaitlist stay
				// index-aligned.
				idloadedsoundlist.Add(idsound);
				soundhandlelist.Add(handle);
				soundwaitlist.Add(wait);

				return handle;
			} else {
				// A cached hit returns the same handle to every caller, so stopping or deleting it
				// affects all users.
				return soundhandlelist[i];
			}
		}

		/// @brief モデルハンドルの取得
		public static ModelSet GetModel(int idmodel)
		{
			// Both the cache and modeldb use the zero-based ID, which is also the value stored in
			// result.idmodel.
			idmodel--;	// IDを正規化
			
			ModelSet	result = new ModelSet();
			int			modelhandle;
			
			int i = idloadedmodellist.IndexOf(idmodel);

			if (i == -1) {
				string filename = modeldb[idmodel][0];

				// The file is loaded once as a master kept in modellist; the master itself is
				// never returned.
				modelhandle = DX.MV1LoadModel( Config.DIRMODEL + filename);

				idloadedmodellist.Add(idmodel);
				modellist.Add(modelhandle);

				// Every call, first or cached, returns a new duplicate, so each caller can set its
				// own position and materials without affecting the others.
				modelhandle = DX.MV1DuplicateModel(modelhandle);
			} else {
				modelhandle = DX.MV1DuplicateModel(modellist[i]);
			}
			
			// マテリアル数の取得
			int matnum = DX.MV1GetMaterialNum( modelhandle );
        
			// マテリアル数だけ繰り返し
			for( int mi = 0; mi < matnum; mi++ )
			{
				// Every material is set to no specular or ambient, full white emissive and
				// half-gray diffuse, replacing what the model file defined.
				DX.MV1SetMaterialSpcColor( modelhandle, mi, DX.GetColorF( 0.0f, 0.0f, 0.0f, 1.0f ) );
				DX.MV1SetMaterialEmiColor( modelhandle, mi, DX.GetColorF( 1.0f, 1.0f, 1.0f, 1.0f ) );
				DX.MV1SetMaterialAmbColor( modelhandle, mi, DX.GetColorF( 0.0f, 0.0f, 0.0f, 1.0f ) );
				DX.MV1SetMaterialDifColor( modelhandle, mi, DX.GetColorF( 0.5f, 0.5f, 0.5f, 1.0f ) );
				DX.MV1SetUseZBuffer( modelhandle, 1 );								// 深度テストの設定
			}
			
			float	scalevalue = float.Parse(modeldb[idmodel][1]);
			string[]	stringsmax = modeldb[idmodel][2].Split('|');	// POS4項目
			string[]	stringsmin = modeldb[idmodel][3].Split('|');	// POS4項目
			// VGet receives the first, third and second values in that order, swapping the last
			// two: a record "1|2|3" gives (1, 3, 2).
			DX.VECTOR	vmax = DX.VGet(float.Parse(stringsmax[0]), float.Parse(stringsmax[2]), float.Parse(stringsmax[1]));
			DX.VECTOR	vmin = DX.VGet(float.Parse(stringsmin[0]), float.Parse(stringsmin[2]), float.Parse(stringsmin[1]));
			
			string[]	stringsbool = modeldb[idmodel][4].Split('|');
			// The array is sized by the duplicate's mesh count. A flag of "1" means true and any
			// other text false; meshes without a listed flag stay false.
			bool[]	boolarray = new bool[DX.MV1GetMeshNum(modelhandle)];
			bool	b;
			
			for(int i2 = 0; i2 < stringsbool.Length; i2++) {
				
				b = (stringsbool[i2] == "1"); 
				
				boolarray[i2] = b;
			}
			
			
			result.modelhandle		= modelhandle;
			result.scalevalue		= scalevalue;
			result.localposmax		= vmax;
			result.localposmin		= vmin;
			result.idmodel			= idmodel;
			result.ismeshtops		= boolarray;
			
			return result;
		}

		/// @brief グラフィックハンドルを取得する
		/// 一度読み込んだグラフィックはメモリ上に残しておき、予約読み込みが
		/// 使用された場合は削除を行わない
		/// 次回読み込みが行われなかった場合は削除を行う
		/// 予約読み込みが行われなかったフレームで削除を行う。
		public static int[] GetGraph(int idgraph) {
			// Loads with no file-name prefix.
			return GetGraph(idgraph, "");
		}
		public static int[] GetGraph(int idgraph, string header)
		{
			
			// 0を指していたならエラー画像を返す
			if (idgraph <= 0){
				// IDs below 1 return a new one-element array holding -5 and add nothing to the
				// cache.
				return new int[]{-5};
			}
			
			idgraph--;			// IDを正規化
			
			// The cache is keyed by ID alone; header only shapes the file name on the first load.
			int			graphindex = idloadedimagelist.IndexOf(idgraph);
            int[]		result;
			
			// ロード済みグラフィックリストに見つからなかった場合は新規ロード
			if (graphindex == -1) {
				string	filename	= imagedb[idgraph][0];
                int		loadh;
				// A second column of exactly "true" marks an image that SetDeleteGraphs never
				// frees; any other text lets it be swept.
				bool	ismust		= imagedb[idgraph][1] == "true";
				filename			= header + filename;
				
				// ファイル名の読込
				loadh = DX.LoadGraph(Config.DIRIMAGE + filename);
				
				// アニメーションの切り分け
				int		imagecount;
				// The frame count comes from the first "_digits" run in the name, so "fire_4.png"
				// yields 4. With no match the parse fails and imagecount stays 0; both that case
				// and "_1" give a single handle.
				int.TryParse(Regex.Match(filename, "_\\d+").Value.Replace("_", ""), out imagecount);

				if (imagecount > 1) {
					result = new int[imagecount];
					
					int loadw;
					int loadh2;
					
					DX.GetGraphSize(loadh, out loadw, out loadh2);
				
					// グラフィックの大きさの取得
					loadw /= imagecount;
					
					// Frames are cut left to right from equal-width slices. A 256-pixel-wide sheet
					// with 4 frames gives 64-pixel frames, with frame i copied from x = 64 * i.
					// Each frame is its own drawable screen because the copy is made by drawing
					// into it.
					for(int i = 0; i < imagecount; i++) {
						result[i] = DX.MakeScreen(loadw, loadh2, 1);
                        DX.SetDrawScreen(result[i]);
                        DX.DrawRectGraph(0, 0, loadw * i, 0, loadw, loadh2, loadh, 1);
                    }

                    // Drawing is sent back to the back buffer so later drawing does not land in
                    // the last slice. The sheet is then freed, since only the slices are kept.
                    DX.SetDrawScreen(DX.DX_SCREEN_BACK);
                    DX.DeleteGraph(loadh);
                } else {
                    result = new int[] { loadh };
                }
				
				SetAddGraph(result, idgraph, ismust);
			
			} else {
                result = graphhandlelist[graphindex];

                // Flagging the entry keeps this image alive through the next SetDeleteGraphs
                // sweep.
                isgraphhandleloadnexts[graphindex] = true;			// 予約ロードONにすることで
			}
			
			return result;
		}
		/// <summary>
		/// New entries start flagged, so an image loaded now survives the next sweep even if it is
		/// not requested again.
		/// </summary>
		public static void SetAddGraph(int[] gs, int idgraph, bool ismust)
		{
			idloadedimagelist.Add(idgraph);
			graphhandlelist.Add(gs);
			isgraphhandlemusts.Add(ismust);
			isgraphhandleloadnexts.Add(true);
		}

		/// @brief グラフィックリソースの削除処理
		/// 使い捨てされた画像を削除する
		public static void SetDeleteResource()
		{
			SetDeleteGraphs();
		}

		public static void SetDeleteIsNextOFFs()
		{
			// After this, any non-required image that is not requested again before the next
			// SetDeleteGraphs call is freed.
			for(int i = 0; i < isgraphhandleloadnexts.Count; i++) {
				isgraphhandleloadnexts[i] = false;			// 予約ロードOFF
			}
		}
		/// @brief 画像の削除処理
		public static void SetDeleteGraphs()
		{
			// Survivors have their flag cleared, so each must be requested again before the
			// following sweep to stay loaded. Required images are kept no matter what.
			int i = 0;									// インデックス
			// グラフィックリソースの削除
			while(i < graphhandlelist.Count) {
				// ロードを予約された画像や必須フラグがONならスキップ
				if (isgraphhandleloadnexts[i] || isgraphhandlemusts[i]) {
                    // ロード予約・必須フラグの初期化
                    isgraphhandleloadnexts[i] = false;
				} else {
					// A dropped entry is removed at the same index from all four parallel lists,
					// and all of its frame handles are deleted.
					idloadedimagelist.RemoveAt(i);

					foreach(int removeid in graphhandlelist[i])
					{
						DX.DeleteGraph(removeid);				// グラフィックをメモリから削除
					}

					graphhandlelist.RemoveAt(i);
					
					// ロード予約・必須フラグの初期化
					isgraphhandleloadnexts.RemoveAt(i);		// ロード予約OFF
					isgraphhandlemusts.RemoveAt(i);			// 必須フラグOFF
					
					// Removing shifts the next entry into slot i, so i is stepped back to
					// re-examine that slot. With A, B, C where only B is dropped, C moves to index
					// 1 and is checked next.
					i--;
				}
				
				i++;
			}
		}
		
		/// <summary>
		/// Every 'i' and 'n' character is stripped before parsing, so "i12" and "n12" both load
		/// image 12. The result starts as six error faces from GetGraphCube(0), and only face 0 is
		/// replaced; the other five stay {-5}.
		/// </summary>
		public static int[][] GetGraphCubeImage(string idgcube) {
			
			// 数値ではなかったら
			int idimage = int.Parse(idgcube.Replace("i", "").Replace("n", ""));
			
			int[][]	result = GetGraphCube(0);
			
			result[0] = GetGraph(idimage);
			
			return result;
		}
		/// <summary>
		/// Same as the string overload, for an ID that is already numeric.
		/// </summary>
		public static int[][] GetGraphCubeImage(int idgcube) {
			
			// 立方体の指定だった場合に画像を生成して返す
			int[][]	result = GetGraphCube(0);
			
			result[0] = GetGraph(idgcube);
			
			return result;
		}
		/// @brief グラフィックハンドルを取得する
		/// 一度読み込んだグラフィックはメモリ上に残しておき、予約読み込みが
		/// 使用された場合は削除を行わない
		/// 次回読み込みが行われなかった場合は削除を行う
		/// 予約読み込みが行われなかったフレームで削除を行う。
		public static int[][] GetGraphCube(int idgcube)
		{
			
			// 0を指していたならエラー画像を返す
			if (idgcube <= 0){
				// Each of the six faces gets its own {-5} array from GetGraph(0).
				return new int[][]{
					GetGraph(0),
					GetGraph(0),
					GetGraph(0),
					GetGraph(0),
					GetGraph(0),
					GetGraph(0),
				};
			}
			
			idgcube--;			// IDを正規化
			
			string[]	sitem = imagecubedb[idgcube];
			int			len = sitem.Length;
			// The number of faces follows the column count of the cube record, not a fixed six. A
			// column that fails to parse becomes 0 and so an error face.
			int[][]		result = new int[len][];
			int			idgraph;
			
			for(int i = 0; i < len; i++) {
				// グラフィックハンドルの代入
				int.TryParse(sitem[i], out idgraph);
				
				result[i] = GetGraph(idgraph);
			}
			
            
			
			return result;
		}


		#endregion



		#region SE系

		/// @brief 音楽ハンドルをセットする
		public static void SetMusic(int idsound)
		{
			// Only stores the handle, loading the sound on first use; playback is left to callers.
			musichandle = GetSound(idsound);
		}

		/// @brief サウンドハンドルの取得
		public static void SetSE(int idsound)
		{
			// Loads the sound on first use and queues its handle; the fixed-ID helpers below
			// follow the same path.
			AddSE(GetSound(idsound));
		}
		public static void AddSE(int soundhandle) {
			selist.Add(soundhandle);
		}
		public static void SetSECursor() {
			selist.Add(GetSound(31));
		}
		public static void SetSEDecide() {
			selist.Add(GetSound(35));
		}
		public static void PlaySEDecide() {
			// Unlike the Set helpers, this plays the sound immediately in the background instead
			// of queuing it.
			DX.PlaySoundMem(GetSound(35), DX.DX_PLAYTYPE_BACK);
		}
		public static void SetSECancel() {
			selist.Add(GetSound(41));
		}
		public static void SetSENG() {
			selist.Add(GetSound(37));
		}
		public static void SetSERecord() {
			selist.Add(GetSound(72));
		}
		public static void SetSERun() {
			selist.Add(GetSound(20));
		}
		public static void SetSEJump1() {
			selist.Add(GetSound(21));
		}
		public static void SetSEJump2() {
			selist.Add(GetSound(22));
		}
		public static void SetSEGun() {
			selist.Add(GetSound(23));
		}
		public static void SetSEGunHit() {
			selist.Add(GetSEGunHit());
		}
		public static int GetSEGunHit() {
			return GetSound(38);
		}
		public static void SetSEEnemyExit() {
			selist.Add(GetSound(28));
		}
		public static void SetSECAttack() {
			selist.Add(GetSound(42));
		}
		public static void SetSESword() {
			selist.Add(GetSound(43));
		}
		public static void SetSEDamage() {
			selist.Add(GetSound(27));
		}
		public static void SetSEDamageEnemy() {
			// The IsImokon variant uses a different sound for enemy damage.
			if (Config.IsImokon) {
				selist.Add(GetSound(48));
			} else {
				selist.Add(GetSound(27));
			}
		}
		public static void SetSETimeStopON() {
			selist.Add(GetSound(24));
		}
		public static void SetSETimeStopOFF() {
			selist.Add(GetSound(25));
		}
		public static void SetSECapture() {
			selist.Add(GetSound(32));
		}
		public static void SetSEGameOver() {
			selist.Add(GetSound(3));
		}
		public static void SetSEGameOverIM() {
			selist.Add(GetSound(54));
		}
		public static void SetSECleared() {
			selist.Add(GetSound(46));
		}
		public static void SetSEWeaponBreak() {
			selist.Add(GetSound(47));
		}
		public static void SetSEItem() {
			selist.Add(GetSound(33));
		}
		public static void SetSELvUP() {
			selist.Add(GetSound(44));
		}
		public static void SetSERecover() {
			selist.Add(GetSound(26));
		}
		public static void SetSEOpen() {
			selist.Add(GetSound(39));
		}
		public static void SetSEGo() {
			selist.Add(GetSound(40));
		}

		#endregion


		#region グラフィック系


		public static int GetGHTimeStop() {
			return GetGraph(13)[0];
		}
		public static int[] GetGHLife() {
			return GetGraph(11);
		}
		public static int[] GetGHLifeIM() {
			return GetGraph(83);
		}
		public static int[] GetGHLifeR() {
			return GetGraph(18);
		}
		public static int[] GetGHLifeM() {
			return GetGraph(20);
		}
		public static int[] GetGHMagic() {
			return GetGraph(12);
		}
		public static int[] GetGHMagicM() {
			return GetGraph(21);
		}
		public static int[] GetGHCleared() {
			return GetGraph(22);
		}
		public static int[] GetGHFireWork() {
			return GetGraph(25);
		}
		public static int[] GetGHSeed() {
			return GetGraph(15);
		}
		public static int[] GetGHTargetEnemy() {
			return GetGraph(14);
		}
		public static int[] GetGHTargetBullet() {
			return GetGraph(17);
		}

		public static int[] GetGHBlockJumpCursor() {
			return GetGraph(30);
		}
		public static int[] GetGHBlockJumpCursor2() {
			return GetGraph(31);
		}
		public static int[] GetGHRecord() {
			return GetGraph(69);
		}
		public static int[] GetGHExp() {
			return GetGraph(84);
		}
		
		public static int GetGHTitle() {
			// Passing Config.CODE loads the prefixed file on the first request; [0] takes only the
			// first frame.
			return GetGraph(10, Config.CODE)[0];
		}
		public static int GetGHTitleBack1() {
			return GetGraph(100, Config.CODE)[0];
		}
		public static int GetGHTitleBack2() {
			return GetGraph(101, Config.CODE)[0];
		}
		public static int GetGHTitleChara1() {
			return GetGraph(102, Config.CODE)[0];
		}
		public static int GetGHTitleChara2() {
			return GetGraph(103, Config.CODE)[0];
		}
		public static int GetGHTitleDeco() {
			return GetGraph(104, Config.CODE)[0];
		}
		
		public static int GetGHSelect() {
			return GetGraph(110, Config.CODE)[0];
		}
		public static int GetGHWindow() {
			return GetGraph(111, Config.CODE)[0];
		}

		public static int GetGHMWindow() {
			return GetGraph(124, Config.CODE)[0];
		}
		public static int GetGHNWindow() {
			return GetGraph(122, Config.CODE)[0];
		}
		public static int GetGHMNWindow() {
			return GetGraph(125, Config.CODE)[0];
		}
		
		public static int GetGHGameOver() {
			return GetGraph(19, Config.CODE)[0];
		}
		
		public static int GetGHFrontDark() {
			return GetGraph(23)[0];
		}
		public static int GetGHShadow() {
			return GetGraph(24)[0];
		}

		public static int[] GetGHSelectIcons() {
			return GetGraph(112, Config.CODE);
		}
		
		public static int[] GetGHGunHit() {
			return GetGraph(61);
		}
		public static int[] GetGHGunHit2() {
			return GetGraph(62);
		}
		
		public static int[] GetGHJump() {
			return GetGraph(63);
		}
		public static int[] GetGHSwordR() {
			return GetGraph(80);
		}
		public static int[] GetGHSwordL() {
			return GetGraph(81);
		}
		public static int[] GetGHSwordLR() {
			return GetGraph(82);
		}
		public static int[] GetGHIMMagic() {
			return GetGraph(85);
		}
		public static int GetGHIMMagic1() {
			return GetGraph(330)[0];
		}
		public static int GetGHIMMagic2() {
			return GetGraph(331)[0];
		}
		public static int GetGHIMMagic3() {
			// Reuses the selection graphic.
			return GetGHSelect();
		}
		#endregion


		#region モデル系


		/// @brief モデル・マテリアルデータ(ModelSet)を取得
		public static ModelSet		GetMDGun() {
			return GetModel(1);
		}

		public static ModelSet		GetMDPlayer() {
			
			// The player model depends on the IsImokon variant.
			if (Config.IsImokon) {
				return GetModel(6);
			} else {
				return GetModel(4);
			}
		}
		
		public static ModelSet		GetMDMami() {
			return GetModel(5);
		}


		#endregion



		#region パターン系


		/// @brief 敵経験値パターンの取得
		public static List<string[]> GetPTNExp() {
			// Loaded once and then shared, like any other pattern.
			return GetPattern(14);
		}


		#endregion
	}
}

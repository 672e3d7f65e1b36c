/*
 * Keeps the player's life, magic, seed, experience, weapon list, map name and end-of-stage record,
 * and draws them as on-screen panels. Changes go through the clamping properties and Set* methods,
 * which only set the isrefreshstatus and isrefreshdisplay flags. Each frame, Draw first redraws
 * the offscreen screens ghstatus and ghmap for any flag that is set, and then blits them.
 * Config.IsImokon chooses between two layouts: one with a level, ring gauges, an exp bar and
 * weapon slots, and one with image-strip gauges, a magic label and seed icons. SetGra with the
 * image arrays has to run before the first Draw, because the constructor already marks the status
 * panel for a redraw that reads those arrays.
 */
using System;
using System.Collections.Generic;
using DxLibDLL;

namespace Zensalix
{
	/// <summary>
	/// 状態を表すクラスです
	/// </summary>
	public class Status
	{
		//状態表示領域のハンドル
		private int ghstatus = -1;

		//地図表示領域のハンドル
		private int ghmap = -1;

		//記録表示領域のハンドル
		private int ghrecord = -1;

		//クリア時の文
		private int ghcleared = -1;

		//名前表示の背景
		private int ghmapnameback = -1;

		//記録を表しているかどうか
		private bool isrecord
		{ get { return ghrecord != -1; } }

		//地図を移動したかどうかを返す
		public bool IsNextMapFile
		{ get { return mapnextfilename != null; } }

		//表示状態
		private bool isvisible;

		//クリアしたかどうか
		private bool iscleared;

		//地図のファイルネーム
		private string mapfilename;

		//次のファイルネーム
		private string mapnextfilename;

		//地図の名前
		private string mapname;

		//フロアの名前
		private string floorname;

		//表示の名前
		private string displayname;

		//表示の名前
		private string displayname2;

		//表示の名前
		private string displayname3;

		//描画幅
		private int width;
		//描画高
		private int height;

		//現在の武器
		private Item weaponcurrent
		{
			// With two or more weapons, slot 1 is current and slot 0 is held back as the main
			// weapon. With only one weapon, slot 0 is current. For example, with three weapons the
			// current one is weapons[1].
			get
			{
				if( IsWeapons ) {	//予備の武器を持っていたら
					return weapons[1];	//予備武器を返す
				}
				else {
					return weapons[0];	//主武器を返す
				}
			}
			// Writes back to whichever slot the getter would read, using the same IsWeapons test.
			set
			{
				if( IsWeapons ) {
					weapons[1] = value;
				}
				else {
					weapons[0] = value;
				}
			}
		}
		//武器の情報
		private List<Item> weapons = new List<Item>();
		//武器の最大数
		private const int WeaponMax = 5;
		//武器が たりる壊れているかどうか
		private bool IsWeapons
		{ get { return weapons.Count > 1; } }

		//武器を壊した際の演出用変数
		private Timer weaponbreaktimer = new Timer(100);

		//壊した武器のハンドル
		private Item weaponbreak;

		//自機の攻撃力を返すプロパティ
		public int AttackValue
		{ get {
				// In Imokon mode the attack is the current weapon's base value1 plus its bonus
				// value4, so a 5+2 weapon gives 7. Other modes always give 1.
				if( Config.IsImokon ) {
					return weaponcurrent.value1 + weaponcurrent.value4;
				} else {
					return 1;		//いもこん以外は常に1
				}
			}
		}

		//gauge_lifeの画像ハンドル
		private int[] ghlife;

		//gauge_magicの画像ハンドル
		private int[] ghmagic;

		//gauge_seedの画像ハンドル
		private int[] gseed;

		//recordwindowの画像ハンドル
		private int[] ghrecordwindow;

		//状態の再描画を必要とするな場合
		private bool isrefreshstatus;

		//表示の再描画を必要とするかどうか
		private bool isrefreshdisplay;

		//いもこんのレベルアップ時に使用する
		public bool islevelup = false;

		//体力の表示円形の点座標群
		private DxLibDLL.DX.VECTOR[] lifepos;

		//ステータスが描画された座標
		private int statusx, statusy;

		//LIFE表示の座標
		private int lifex, lifey, lifer;

		//MAGIC表示の座標
		private int magicx, magicy;

		//地図表示の座標
		private int mapx, mapy;

		//表示名の大きさ
		public int displayw, displayh;

		//SEED表示の座標
		private int seedx, seedy;

		//魔力表示座標
		private int magicnamex, magicnamey;

		//魔力名前
		private string magicname;

		//SEED表示の列数
		private int seedcols;

		//レベル
		public int level = 1;
		//レベルの最大
		public int levelmax = 10;
		//いもこんの次のレベルまで
		public int expnext;
		//ゲージの１サークルの経験値数
		private const int lifepercircle = 100;

		//現在の経験値
		private int exp = 0;

		//体力ゲージ１サークル毎の色
		private uint[] lifecolors;

		//体力
		private int life, life_max;

		//MP
		private int magic;

		//魔力の最大
		public int magicmax;

		//種
		private int seed;

		//種の最大
		private int seedmax = 9;

		//通常のエッジカラー
		private uint normaledgecolor = DxLibDLL.DX.GetColor(0, 0, 0);
		//体力のフォントカラー
		private uint lifecolor = DxLibDLL.DX.GetColor(50, 100, 255);
		//魔力のエッジカラー
		private uint magicedgecolor = DxLibDLL.DX.GetColor(150, 0, 150);
		//フォントカラー
		private uint fontcolor;


		/// <summary>
		/// 体力プロパティ
		/// </summary>
		private int lifemax
		{
			get
			{ return life_max; }
			set
			{
				life_max = value;
				// Every change to the maximum also marks the status panel for a redraw. The
				// constructor relies on this, so the first Draw builds the panel.
				isrefreshstatus = true;
			}
		}
		/// <summary>
		/// 経験値プロパティ
		/// </summary>
		public int Exp
		{
			get
			{ return exp; }
			// Leftover experience carries over. For example, with exp 250 and expnext 100 the loop
			// raises the level twice and leaves exp at 50. Because expnext is not changed here, a
			// large gain passes through the loop once per level.
			set
			{
				// In non-Imokon mode, reaching expnext makes the setter return early. exp then
				// keeps the full value and isrefreshstatus is not set by this call.
				exp = value;

				//次のレベルまで到達したら
				while( exp >= expnext ) {
					///いもこん用
					if( Config.IsImokon ) {
						islevelup = true;		//レベルアップ演出
						level++;		//レベルを上げる
						lifemax += 5;	//体力を５上げる

						//次のレベルまでの経過値を足りた分上げる
						exp -= expnext;

					}
					else {	//もみ用
						return;
					}
				}


				//状態を更新
				isrefreshstatus = true;
			}
		}

		/// <summary>
		/// 体力のプロパティ
		/// </summary>
		public int Life
		{
			get
			{ return life; }
			set
			{
				// The stored value is clamped to 0..lifemax after the refresh flag is set. With
				// lifemax 100, setting 130 stores 100 and setting -5 stores 0.
				life = value;
				isrefreshstatus = true;

				//体力限界値の場合調整する
				if( life < 0 )
					life = 0;
				else if( life > lifemax )
					life = lifemax;
			}
		}

		/// <summary>
		/// 魔力プロパティ
		/// </summary>
		public int Magic
		{
			get
			{ return magic; }
			set
			{
				// The value is clamped the same way to 0..magicmax, so subtractions through +=
				// cannot go negative.
				magic = value;
				isrefreshstatus = true;

				//体力限界値の場合調整する
				if( magic < 0 )
					magic = 0;
				else if( magic > magicmax )
					magic = magicmax;
			}
		}

		/// <summary>
		/// 種プロパティ
		/// </summary>
		public int Seed
		{
			get
			{ return seed; }
			set
			{
				// The value is clamped to 0..seedmax (9). Adding 3 to 8 stores 9.
				seed = value;
				isrefreshstatus = true;

				//種限界値の場合調整する
				if( seed < 0 )
					seed = 0;
				else if( seed > seedmax )
					seed = seedmax;

			}
		}

		//現在の経験値の割合を返すプロパティ
		private float exprate
		{
			// This is the fraction of the exp bar to fill. With exp 30 and expnext 120 it is 0.25.
			get { return (float)exp / (float)expnext; }
		}
		//現在のLIFEの割合
		public float liferate
		{ get { return (float)life / (float)lifemax; } }
		//現在のMPの割合
		public float magicrate
		{ get { return (float)magic / (float)magicmax; } }
		//現在のLIFEのパーセント
		public float lifepercent
		{ get { return liferate * 100; } }
		//現在のMPのパーセント
		public float magicpercent
		{ get {
			// Any nonzero magic below 1% is raised to 1 so it never reads as empty. Magic 1 of 200
			// is 0.5%, which shows as 1. Exactly 0 stays 0.
			float magicp = magicrate * 100;
			return magicp > 0 ? ( magicp > 1 ? magicp : 1 ) : 0;
		}
		}

		//ランクを求める比率を格納した配列
		private float[][] rankrates =
		{ new float[] {0.7f,0.5f,0.3f,0.1f,0.0f},
			new float[] {0.7f,0.5f,0.3f,0.1f,0.0f},
			new float[] {0.7f,0.5f,0.3f,0.1f,0.0f},
			new float[] {0.7f,0.5f,0.3f,0.1f,0.0f},
			new float[] {0.7f,0.5f,0.3f,0.1f,0.0f} };

		//敵を倒した比率
		private float shootenemyrate
		{
		get
		{
			// The division is done in float, so zero enemies shown gives NaN (0/0) or Infinity.
			// GetRank maps these to rank 1 and rank 5.
			return (float)shootenemy / (float)appearenemy;
		}
		}
		//倒した敵の数
		public int shootenemy;
		//倒した敵の数
		public int shootenemytotal;
		//表示された敵の総数
		public int appearenemy;

		//之をを取った比率を返すプロパティ
		private float getitemrate
		{
			get
			{
				return (float)getitem / (float)appearitem;
			}
		}
		//弾幕を破った比率
		private float shootbulletrate
		{
			get
			{
				return (float)shootbullet / (float)appearbullet;
			}
		}
		//弾幕を破った比率
		private float hitrate
		{
			get
			{
				// Each hit removes 10%. No hits gives 1.0, three hits give 0.7, and ten or more
				// give 0.
				if( hit >= 10 ) {
					return 0;
				}
				return ( 10 - hit ) / 10f;
			}
		}

		/// <summary>
		/// 比率からランクを求める関数
		/// </summary>
		/// <param name="rate">比率</param>
		/// <param name="rankrate">ランクの境目の比率</param>
		/// <returns>ランク(1～)</returns>
		private int GetRank(float rate, float[] rankrate)
		{
			// The thresholds are scanned from highest to lowest, and the first one the rate
			// reaches decides the rank. With {0.7,0.5,0.3,0.1,0} a rate of 0.6 stops at i=1 and
			// returns 4, and 0.75 returns 5.
			for( int i = 0; i < rankrate.Length; i++ ) {
				if( rate >= rankrate[i] ) {
					return rankrate.Length - i;
				}
			}
			// A rate below every threshold falls through to here and gets rank 1. This covers
			// negative values and NaN, because comparisons with NaN are false.
			return 1;
		}

		//之を取った数（之の総数）を返すプロパティ
		public int getitem;
		//之を取った数（之の総数）を返すプロパティ
		public int getitemtotal;
		//表示された総之数
		public int appearitem;

		//rankを返すプロパティ
		private int[] ranks;
		//色、名前、記号、速度用のベクトル
		private DxLibDLL.DX.VECTOR[] vranks, vnames, vsymbols, vrankvelocity;

		//色
		private uint[] rankcolors =
		{ DxLibDLL.DX.GetColor(0,100,255),
			DxLibDLL.DX.GetColor(0,255,0),
			DxLibDLL.DX.GetColor(255,130,0),
			DxLibDLL.DX.GetColor(255,0,0),
			DxLibDLL.DX.GetColor(255,50,120)	};

		//ランクの記号
		private string[] ranksymbols = { "D","C","B","A","S" };

		//倒された数
		public int shootbullet;
		//倒された数
		public int shootbullettotal;
		//弾幕数
		public int appearbullet;
		//被弾数
		public int hit;
		//被弾数
		public int hittotal;
		//表示欄の間隔
		private const int rcpaddingx = 100, rcpaddingy = 50;
		//記録表示欄の位置
		private int recordx = Config.WIDTH - 500, recordy = 50;
		//記録カウント用
		private Timer recordtimer = new Timer(50);
		//記録用の名前
		private string[] recordnames = { "", "撃退度", "悲種度", "弾幕度", "被弾度" };

		//クリアの状態
		private string mapclearcondition = "";
		//クリアの表示タイマー
		private Timer cleartimer = new Timer(10);

		/// <summary>
		/// コンストラクタ
		/// 
		/// 最初の体力、最初の最大体力
		/// 最初の魔力、最大魔力
		/// を指定して生成します
		/// </summary>
		/// <param name="life">最初の体力</param>
		/// <param name="lifemax">最初の最大体力</param>
		/// <param name="magic">最初の魔力</param>
		/// <param name="magicmax">最初の最大魔力</param>
		public Status(int life, int lifemax, int magic, int magicmax)
		{
			//情報を格納
			this.life    = life;
			// This assignment goes through the lifemax property, so it also sets isrefreshstatus.
			this.lifemax = lifemax;
			this.magic   = magic;
			this.magicmax= magicmax;

			isvisible = true;

			// ghstatus is still -1 at this point, so SetPoisition only stores coordinates. The
			// screen itself is created later by SetGra.
			SetPoisition();		//座標を決める

			// Only the first cleared-banner image is kept. It is drawn by Draw's clear animation.
			ghcleared = DataSet.GetGHCleared()[0];
			ghmapnameback = DataSet.GetGHSelect();

			if ( Config.IsImokon ) {
				//フォントカラーを設定
				fontcolor = Config.FONTCOLOR;
			}
			else {
				//フォントカラーを設定
				fontcolor = Config.WHITE;
			}
		}

		/// <summary>
		/// 描画関数
		/// </summary>
		public void Draw()
		{
			// The status panel and the map-name panel are refreshed offscreen only if their flags
			// are set, and then blitted at their layout positions. After that come the
			// mode-specific overlays and the record window.
			if( !Config.IsStatus )
				return;

			//非表示の場合は何も表示をしない
			if( !isvisible )
				return;

			//一時的にアルファブレンド値を保存し、カラーに戻す
			int dummyalpha = Common.GetAlpha();

			// The caller's blend value is saved and reset so the offscreen redraws are made
			// opaque. It is restored before the blits so they use the caller's blend.
			Common.ResetAlpha();

			//状態描画の前に状態画像を作成する
			SetGraStatus();
			SetMapFloorName();

			//一時的に保存したブレンド値を戻す
			Common.SetAlpha(dummyalpha);

			//画像に描画する
			DxLibDLL.DX.DrawGraph(statusx, statusy, ghstatus, 1);

			//画像に描画する
			DxLibDLL.DX.DrawGraph(mapx, mapy, ghmap, 1);

			//タイムストップが発動中か魔理沙が発動中の場合名前部分の色を変える
			uint namecol = ( Config.IsTimeStop || Config.IsRibon ) ? Config.RED : Config.GRAY;

			// The clear and weapon-break timers advance once per Draw, so both animations are
			// timed in frames.
			if( Config.IsImokon ) {

				//タイマーを動かす
				cleartimer.Run();
				weaponbreaktimer.Run();

				//もしクリアしていたら
				if( iscleared ) {

					//タイマーが０ならただ描画
					if( cleartimer.IsZero ) {
						// Once the timer has run down, the banner stays at normal size next to the
						// right edge of the map-name panel, whose width is displayw.
						DxLibDLL.DX.DrawGraph(displayw - rcpaddingy, 10, ghcleared, 1);

					}
					else if( cleartimer.timer == cleartimer.timermax - 1 ) { //クリアした瞬間SEを鳴らす

						// The clear sound plays once, on the first frame after SetClear started
						// the timer. Later frames take the shrinking branch, where the scale is 2
						// - timer/timermax. With timermax 10 and timer 5 this gives 1.5.
						DxLibDLL.DX.DrawGraph(displayw - rcpaddingy, 10, ghcleared, 1);

						//クリアを実行
						DataSet.SetSECleared();
					}
					else {
						//回転しながら小さくしていく
						DxLibDLL.DX.DrawRotaGraph2(displayw - rcpaddingy, 10, 0, 0, 2 - (double)cleartimer.timer / cleartimer.timermax, 0, ghcleared, 1);
					}
				}
				//もし武器を壊していたら
				if( !weaponbreaktimer.IsZero ) {
					//壊した武器の大きさを取得
					int w, h;
					// weaponbreak is set by SetWeaponDamage when it starts this timer, so it holds
					// the weapon that just broke.
					DxLibDLL.DX.GetGraphSize(weaponbreak.grahandle, out w, out h);

					//壊した武器は片方ずつの位置にする
					//画像の回転大きさから求める
					int sh = 10;
					//赤くする
					if( weaponbreaktimer.timer % 5 == 0 ) {
						// Every fifth timer value tints the two halves red. The matching reset
						// below restores normal brightness.
						DxLibDLL.DX.SetDrawBright(255, 0, 0);
					}

					//片方が落ち終わるまで小さくしていく(武器サイズがかなり小さい時のため)
					sh = ( weaponbreaktimer.timer < sh ) ? weaponbreaktimer.timer * 2 : sh * 2;

					// The image is cut into left and right halves that drift apart by sh, drop by
					// 2*sh and tilt by ±0.01*sh radians. sh grows as timer*2 and is capped at 20
					// once timer reaches 10.
					DxLibDLL.DX.DrawRectRotaGraph2(lifex + statusx - sh, lifey + statusy + 210 + sh * 2, 0, 0, w / 2, h, 0, 0, 1, -0.01f * sh, weaponbreak.grahandle, 1);
					DxLibDLL.DX.DrawRectRotaGraph2(lifex + statusx + w / 2 + sh, lifey + statusy + 210 + sh * 2, w / 2, 0, w / 2, h, 0, 0, 1, 0.01f * sh, weaponbreak.grahandle, 1);

					//色を戻す
					if( weaponbreaktimer.timer % 5 == 0 ) {
						DxLibDLL.DX.SetDrawBright(255, 255, 255);
					}
				}
			}
			else {	//いもこん以外
					//魔力とその数値を描く

				DxLibDLL.DX.DrawBox(magicnamex, magicnamey, magicnamex + 95, magicnamey + 40, namecol, 1);
				DxLibDLL.DX.DrawBox(magicnamex, magicnamey, magicnamex + 95, magicnamey + 40, Config.WHITE, 0);

				// Outside Imokon mode a fixed 95x40 box shows magicname. Its fill turns red while
				// time-stop or ribbon is active.
				DxLibDLL.DX.DrawStringFToHandle(magicnamex + 8, magicnamey + 10, magicname, fontcolor, Config.FONT);
			}


			//記録モードだったら記録を描く
			if( isrecord ) {
				//裏面処理
				SetGraRecordRefresh();
				// While in record mode the record image is updated here every frame, so its
				// animation follows Draw calls.
				DxLibDLL.DX.DrawGraph(recordx, recordy, ghrecord, 1);

			}
		}
		/// <summary>
		/// 武器を変える関数
		/// </summary>
		/// <param name="idgrahandle">武器IDに関する画像ハンドル</param>
		public void SetWeapon(int idgrahandle, int attack, int attackadd, int life)
		{
			// value2 is the remaining durability and value3 keeps the starting amount. Their ratio
			// drives the durability bar, and SetWeaponDamage decreases value2.
			Item item = new Item { idgrahandle = idgrahandle };

			//武器情報の値をセット
			item.value1 = attack;
			item.value4 = attackadd;
			item.value2 = item.value3 = life;

			//武器を入れてリストが５個を超えたら２番目の武器を消す
			weapons.Add(item);
			// With more than WeaponMax (5) entries, slot 1 is removed. The main weapon in slot 0
			// is never removed here, and the next reserve moves into slot 1 to become current.
			if( weapons.Count > WeaponMax ) {
				weapons.RemoveAt(1);
			}
		}
		/// <summary>
		/// クリアの条件を表示する関数
		/// </summary>
		/// <param name="msg">条件の文フォント</param>
		public void SetClearCondition(string msg)
		{
			// A new condition also clears the cleared state, so the condition text is redrawn in
			// red.
			mapclearcondition = msg;
			iscleared = false;			//クリアを解除
			isrefreshdisplay = true;	//名前描画を更新
		}
		/// <summary>
		///クリアしたかどうかを返す関数
		/// </summary>
		/// <param name="iscleared">クリアしたかどうか</param>
		public void SetClear(bool iscleared)
		{
			this.iscleared = iscleared;		//クリアを設定

			//クリアしていたらタイマーを動かす
			//戻ったら戻す
			if( iscleared ) {
				// Clearing starts the banner animation. Un-clearing sets the timer to 0, and the
				// flag makes the condition text switch between red and light gray.
				cleartimer.Start();
			}
			else {
				cleartimer.timer = 0;
			}
			isrefreshdisplay = true;	//名前描画を更新
		}
		/// <summary>
		/// 座標を決める関数
		/// </summary>
		public void SetPoisition()
		{
			//体力描画の位置
			statusx = 10;
			// This is the vertical layout: a 110x410 panel with seeds in 3 columns. Imokon mode
			// starts 15 px higher to leave room for the level text.
			if( Config.IsImokon ) {
				statusy = 60;
			}
			else {
				statusy = 75;
			}
			lifex = 0;
			lifey = 0;
			lifer = rcpaddingy;

			//磨力表示
			magicx = 15;
			magicy = 105;

			//地図表示
			mapx = 5;
			mapy = 5;

			//seed描画の情報が必要
			//表示される種
			seedx = 10;
			seedy = 260;

			//魔理沙描画座標の情報が必要
			magicnamex = 15;
			magicnamey = 285;

			//表示列
			seedcols = 3;

			//描画領域大きさ
			width = 110;
			height = 410;
			//状態更新
			if( ghstatus > 0 ) {
				// The panel is rebuilt at the new size only if it already exists. Before the first
				// SetGra there is nothing to rebuild.
				SetGra();
			}
		}
		/// <summary>
		/// セーブデータから読み込んだとき用の座標設定関数
		/// </summary>
		/// <param name="sx">状態表示座標</param>
		/// <param name="sy">状態表示座標</param>
		public void SetPoisitionLoad(int sx, int sy)
		{
			//体力描画の位置
			statusx = sx;
			// This is the horizontal layout used after loading: a 410x150 panel with magic and
			// seeds to the right of the life gauge, and the map panel placed relative to the given
			// point.
			statusy = sy;
			lifex = 0;
			lifey = 0;
			lifer = rcpaddingy;

			//磨力表示
			magicx = 105;
			magicy = 0;

			//地図表示
			mapx = sx - 290;
			mapy = sy + 60;

			//種の座標
			seedx = 200;
			seedy = 0;

			//魔理沙はいらない
			magicnamex = -1000;
			// Placing the magic label far off-screen hides it in this layout.
			magicnamey = -1000;

			//表示列
			seedcols = 5;

			//描画領域大きさ
			width = 410;
			height = 150;

			//状態更新
			if( ghstatus > 0 ) {
				// The map panel is rebuilt here too, but it only redraws if isrefreshdisplay is
				// set.
				SetGra();
				SetMapFloorName();
			}
		}
		/// <summary>
		/// 最大体力の妥当性を算出する関数
		/// </summary>
		/// <param name="rate">体力の割合</param>
		public void SetLifeMax(float rate)
		{
			// A positive rate sets life to that fraction of the maximum. Zero or a negative rate
			// is added, so -0.25 with lifemax 200 removes 50. The maximum itself is not changed.
			if( rate > 0 ) {		//設定
				Life = (int)( lifemax * rate );
			}
			else {					//値加算
				Life += (int)( lifemax * rate );
			}
		}
		/// <summary>
		/// 最大魔力の妥当性を算出する関数
		/// </summary>
		/// <param name="rate">魔力の割合</param>
		public void SetMagicMax(float rate)
		{
			// Works the same way as SetLifeMax, but on magic against magicmax.
			if( rate > 0 ) {		//設定
				Magic = (int)( magicmax * rate );
			}
			else {					//値加算
				Magic += (int)( magicmax * rate );
			}
		}
		/// <summary>
		/// 体力の妥当性を算出する関数
		/// </summary>
		/// <param name="rate">体力の割合</param>
		public void SetAddLifeRate(float rate)
		{
			// Adds a fraction of the maximum, truncated toward zero. With lifemax 50 and rate
			// 0.15, 7.5 becomes 7 before the Life setter clamps it.
			Life += (int)( lifemax * rate );
		}
		/// <summary>
		/// 魔力の妥当性を算出する関数
		/// </summary>
		/// <param name="rate">魔力の割合</param>
		public void SetAddMagicRate(float rate)
		{
			// Adds rate times magicmax, truncated toward zero and then clamped by the Magic
			// setter.
			Magic += (int)( magicmax * rate );
		}
		/// <summary>
		/// 状態を表す画像を作成する関数
		/// </summary>
		/// <param name="ghlife">体力画像</param>
		/// <param name="ghmagic">磨力画像</param>
		public void SetGra(int[] ghlife, int[] ghmagic, int[] gseed, int[] ghrecordwindow)
		{
			//情報を格納
			this.ghlife = ghlife;
			// The arrays are stored and read again on every panel redraw. Imokon mode indexes
			// ghlife up to 23, and the other mode uses nine frames (0..8) of ghlife and ghmagic.
			this.ghmagic = ghmagic;
			this.gseed = gseed;
			this.ghrecordwindow = ghrecordwindow;

			//状態を作成

			SetGra();

			// The magic label text is fixed here, so it only follows Config as it was when SetGra
			// was called.
			if( Config.IsMami ) {
				magicname = Config.MagicName2;
			}
			else {
				//魔強制
				magicname = Config.IsForceTStop ? Config.MagicName : "   ----";
			}
		}

		/// <summary>
		/// 状態を表す関数
		/// </summary>
		private void SetGra()
		{
			//裏面処理を行う必要があるのでスクリーンに出力する
			isrefreshstatus = true;

			//ガーベジコレクション
			DxLibDLL.DX.DeleteGraph(ghstatus);

			//状態描画用の画像を作成する
			ghstatus = DxLibDLL.DX.MakeScreen(width, height, 1);

			//体力の表示円形の点座標群を求める
			lifepos = new DxLibDLL.DX.VECTOR[]
{
				DxLibDLL.DX.VGet(lifex+lifer  ,lifey+lifer  ,0),
		DxLibDLL.DX.VGet(lifex        ,lifey        ,0),		
		DxLibDLL.DX.VGet(lifex+lifer  ,lifey        ,0),		
		DxLibDLL.DX.VGet(lifex+lifer*2,lifey        ,0),		
		DxLibDLL.DX.VGet(lifex+lifer*2,lifey+lifer  ,0),		
		DxLibDLL.DX.VGet(lifex+lifer*2,lifey+lifer*2,0),		
		DxLibDLL.DX.VGet(lifex+lifer  ,lifey+lifer*2,0),		
		DxLibDLL.DX.VGet(lifex        ,lifey+lifer*2,0),
		DxLibDLL.DX.VGet(lifex        ,lifey+lifer  ,0),		//円形描画の始まり
		DxLibDLL.DX.VGet(lifex        ,lifey        ,0),		//正方形描画の始まり
		DxLibDLL.DX.VGet(lifex+lifer  ,lifey        ,0)		//三角形描画の始まり
			};
			//色の取得
			lifecolors = new uint[]
{ 	DxLibDLL.DX.GetColor(255,0,0)   ,			//0-25%
			DxLibDLL.DX.GetColor(255,255,0) ,			//25-50%
			DxLibDLL.DX.GetColor(0,220,220) ,			//50-75%
			DxLibDLL.DX.GetColor(50,100,255),			//75-100%
			DxLibDLL.DX.GetColor(50,100,255),			//100-
				};
		}

		/// <summary>
		/// 記録を設定できる関数
		/// falseで記録の終了
		/// </summary>
		/// <param name="isrecord">記録を表すかどうか</param>
		public void SetRecord(bool isrecord)
		{
			// Turning the record on builds the image only if none exists. Repeated calls keep the
			// ranks and animation already computed.
			if( isrecord ) {
				//記録できるように更新
				SetGraRecord();
			}
			else {
				// Resetting the handle to -1 makes isrecord false, so Draw stops showing the
				// record, and the next SetRecord(true) recomputes it.
				DxLibDLL.DX.DeleteGraph(ghrecord);

				//記録を作成している画像を空に戻す
				ghrecord = -1;

			}
		}

		/// <summary>
		/// 記録モードの記録を作成する関数
		/// </summary>
		private void SetGraRecord()
		{
			//レコードを作成していない場合
			if( ghrecord == -1 ) {

				//カウント開始
				recordtimer.Start();
				//ウィンドウの幅
				int rw, rh;
				//窓の大きさを取得
				DxLibDLL.DX.GetGraphSize(ghrecordwindow[0], out rw, out rh);
				//中心と半径を求める
				int cx = rcpaddingx + rw / 2, cy = rcpaddingy + rh / 2;

				//記録を表す領域(装飾分大きく作成)
				ghrecord = DxLibDLL.DX.MakeScreen(rw + 200, rh + 150, 1);

				//記録の各ランクを求める
				//倒した敵の比率からなら
				int n, p, o, q;
				// Each rank is 1..5, and vranks[1] (up), [2] (right), [3] (down) and [4] (left)
				// use those values directly as radar lengths. The item rate goes on the right axis
				// and the bullet rate on the bottom axis.
				n = GetRank(shootenemyrate, rankrates[0]);
				//弾幕の場合は弾幕の安定度からなら
				p = GetRank(getitemrate, rankrates[1]);
				//取ったものの比率からなら
				o = GetRank(shootbulletrate, rankrates[2]);
				//被弾していない比率なら
				q = GetRank(hitrate, rankrates[3]);

				//記録値をランクから減らす
				ranks = new int[] { n - 1, p - 1, o - 1, q - 1 };

				//中点座標から、２次元ベクトルを表示位置からウィンドウの大きさの長さ
				vranks = new DxLibDLL.DX.VECTOR[]
				{
					DxLibDLL.DX.VGet(0,0,0),
					DxLibDLL.DX.VGet(0,-n,0),
					DxLibDLL.DX.VGet(p,0,0),
					DxLibDLL.DX.VGet(0,  o ,0),
					DxLibDLL.DX.VGet(-q,0,0),
					DxLibDLL.DX.VGet(0,-n,0),
				};

				//ベクトルの速度配列
				vrankvelocity = new DxLibDLL.DX.VECTOR[vranks.Length];

				//ウィンドウの大きさを掛ける
				vranks[0] = DxLibDLL.DX.VScale(vranks[0], (rw / 2f) / 5f);
				// One rank step is a tenth of the window width, so rank 5 reaches half its width.
				// With rw 300 the step is 30 px, and rank 5 reaches 150 px.
				vranks[1] = DxLibDLL.DX.VScale(vranks[1], (rw / 2f) / 5f);
				vranks[2] = DxLibDLL.DX.VScale(vranks[2], (rw / 2f) / 5f);
				vranks[3] = DxLibDLL.DX.VScale(vranks[3], (rw / 2f) / 5f);
				vranks[4] = DxLibDLL.DX.VScale(vranks[4], (rw / 2f) / 5f);
				vranks[5] = DxLibDLL.DX.VScale(vranks[5], (rw / 2f) / 5f);

				//速度を掛ける
				vrankvelocity[0] = DxLibDLL.DX.VScale(vranks[0], -1.0f / recordtimer.timermax);
				// Each velocity is the offset divided by -timermax. After rec frames the refresh
				// draws center + offset*(1 - rec/timermax): the full offset at rec 0 and the
				// center at rec = timermax.
				vrankvelocity[1] = DxLibDLL.DX.VScale(vranks[1], -1.0f / recordtimer.timermax);
				vrankvelocity[2] = DxLibDLL.DX.VScale(vranks[2], -1.0f / recordtimer.timermax);
				vrankvelocity[3] = DxLibDLL.DX.VScale(vranks[3], -1.0f / recordtimer.timermax);
				vrankvelocity[4] = DxLibDLL.DX.VScale(vranks[4], -1.0f / recordtimer.timermax);
				vrankvelocity[5] = DxLibDLL.DX.VScale(vranks[5], -1.0f / recordtimer.timermax);

				// The offsets become absolute positions around the window center. The velocities
				// were taken from the offsets first, so they stay relative.
				vranks[0] = DxLibDLL.DX.VAdd(vranks[0], DxLibDLL.DX.VGet(cx, cy, 0));
				vranks[1] = DxLibDLL.DX.VAdd(vranks[1], DxLibDLL.DX.VGet(cx, cy, 0));
				vranks[2] = DxLibDLL.DX.VAdd(vranks[2], DxLibDLL.DX.VGet(cx, cy, 0));
				vranks[3] = DxLibDLL.DX.VAdd(vranks[3], DxLibDLL.DX.VGet(cx, cy, 0));
				vranks[4] = DxLibDLL.DX.VAdd(vranks[4], DxLibDLL.DX.VGet(cx, cy, 0));
				vranks[5] = DxLibDLL.DX.VAdd(vranks[5], DxLibDLL.DX.VGet(cx, cy, 0));

				//名前描画場所を求める
				vnames = new DxLibDLL.DX.VECTOR[]
				{
					DxLibDLL.DX.VGet(0,0,0),

					DxLibDLL.DX.VGet(0,-5,0),
					DxLibDLL.DX.VGet(5,0,0),
					DxLibDLL.DX.VGet(0,5,0),
					DxLibDLL.DX.VGet(-5,0,0),
				};

				// The label anchors sit at the rank-5 radius on each axis, measured from the same
				// center.
				vnames[0] = DxLibDLL.DX.VScale(vnames[0], (rw / 2f) / 5f);
				vnames[1] = DxLibDLL.DX.VScale(vnames[1], (rw / 2f) / 5f);
				vnames[2] = DxLibDLL.DX.VScale(vnames[2], (rw / 2f) / 5f);
				vnames[3] = DxLibDLL.DX.VScale(vnames[3], (rw / 2f) / 5f);
				vnames[4] = DxLibDLL.DX.VScale(vnames[4], (rw / 2f) / 5f);
				vnames[0] = DxLibDLL.DX.VAdd(vnames[0], DxLibDLL.DX.VGet(cx, cy, 0));
				vnames[1] = DxLibDLL.DX.VAdd(vnames[1], DxLibDLL.DX.VGet(cx, cy, 0));
				vnames[2] = DxLibDLL.DX.VAdd(vnames[2], DxLibDLL.DX.VGet(cx, cy, 0));
				vnames[3] = DxLibDLL.DX.VAdd(vnames[3], DxLibDLL.DX.VGet(cx, cy, 0));
				vnames[4] = DxLibDLL.DX.VAdd(vnames[4], DxLibDLL.DX.VGet(cx, cy, 0));

				//記号の場所を求める、記号は名前からずらす

				//コピー
				vsymbols = (DxLibDLL.DX.VECTOR[])vnames.Clone();

				//文字列の大きさを代入する変数
				int sw = 0, sh = 0;
				//ランクの記号の場所を決める

				//Dは左とし、C、B、A、Sは左上、右上、右下、左下の順に詰める
				Common.GetStringSize(ranksymbols[1], Config.FONT, ref sw, ref sh);
				// The symbols start from a copy of the unadjusted anchors and are shifted by their
				// own string size. Top is centered above the anchor, right is centered vertically,
				// bottom is centered horizontally, and left ends at the anchor.
				vsymbols[1].x -= sw / 2;
				vsymbols[1].y -= sh;
				Common.GetStringSize(ranksymbols[2], Config.FONT, ref sw, ref sh);

				vsymbols[2].y -= sh / 2;

				Common.GetStringSize(ranksymbols[3], Config.FONT, ref sw, ref sh);
				vsymbols[3].x -= sw / 2;

				Common.GetStringSize(ranksymbols[4], Config.FONT, ref sw, ref sh);
				vsymbols[4].x -= sw;
				vsymbols[4].y -= sh / 2;

				//気もちよい値に調整(
				Common.GetStringSize(recordnames[1], Config.FONT, ref sw, ref sh);
				// The labels are shifted by their own string sizes plus fixed pixel nudges, so
				// they sit just outside the symbols. Index 0 of recordnames is skipped because the
				// draw loops start at 1.
				vnames[1].x -= sw / 2;
				vnames[1].y -= sh * 2;

				Common.GetStringSize(recordnames[2], Config.FONT, ref sw, ref sh);
				vnames[2].x += -18;
				vnames[2].y -= sh / 2 + 25;

				Common.GetStringSize(recordnames[3], Config.FONT, ref sw, ref sh);
				vnames[3].x -= sw / 2;
				vnames[3].y += sh;

				Common.GetStringSize(recordnames[4], Config.FONT, ref sw, ref sh);
				vnames[4].x -= sw + 20 - 38;
				vnames[4].y -= sh / 2 + 25;

				//裏面処理
				SetGraRecordRefresh();

			}
		}
		/// <summary>
		/// 記録モードを更新する関数
		/// </summary>
		private void SetGraRecordRefresh()
		{

			//記録中ではない場合消去する
			if( !Config.IsRecord ) {
				//記録のデリート
				DxLibDLL.DX.DeleteGraph(ghrecord);

				//記録を作成している画像を空に戻す
				ghrecord = -1;

			}
			else {
				//タイマーを動かす
				recordtimer.Run();

				//タイマー終了したら何もしない
				if( recordtimer.IsZero )
					return;

				//記録更新のカウントを求める
				int rec = recordtimer.timermax - recordtimer.timer;
				//スクリーンに切り替える
				DxLibDLL.DX.SetDrawScreen(ghrecord);
				// When Config.IsRecord turns off, the image is freed here as well. Otherwise the
				// chart is redrawn from scratch on each frame until the record timer reaches zero,
				// and the last image is kept.
				DxLibDLL.DX.ClearDrawScreen();

				//半透明にする
				Common.SetAlpha(200);
				//五角形を描く、レーダーチャートのようにする
				for( int i = 1; i < vranks.Length - 1; i++ ) {
					// Triangles fan out from the center (index 0) through consecutive vertices.
					// vranks[5] repeats the top vertex, so the fourth triangle closes the shape.
					DxLibDLL.DX.DrawTriangleAA(
					vranks[0].x, vranks[0].y,
					vranks[i].x + vrankvelocity[i].x * rec, vranks[i].y + vrankvelocity[i].y * rec,
					vranks[i + 1].x + vrankvelocity[i + 1].x * rec, vranks[i + 1].y + vrankvelocity[i + 1].y * rec,
					Config.PURPLE, 1);
				}
				//戻す
				Common.ResetAlpha();

				//四角剥がさない
				for( int i = 1; i < vranks.Length - 1; i++ ) {
					//文字を作成
					DxLibDLL.DX.DrawStringFToHandle(vnames[i].x, vnames[i].y, recordnames[i], Config.FONTSUBCOLOR, Config.FONT, Config.FONTEDGECOLOR);
					// ranks holds rank-1, so rank 5 picks "S" and the last color, and rank 1 picks
					// "D".
					DxLibDLL.DX.DrawStringFToHandle(vsymbols[i].x, vsymbols[i].y, ranksymbols[ranks[i - 1]], rankcolors[ranks[i - 1]], Config.FONT, Config.FONTEDGECOLOR);
				}

				//窓を作成
				DxLibDLL.DX.DrawGraph(rcpaddingx, rcpaddingy, ghrecordwindow[0], 1);

				//スクリーンに切り替える
				DxLibDLL.DX.SetDrawScreen(-2);
			}
		}

		/// <summary>
		/// 状態更新を行う関数
		/// </summary>
		public  void SetGraStatus()
		{
			//変更が必要な場合初期化処理
			if( isrefreshstatus ) {

				//スクリーンに切り替える
				DxLibDLL.DX.SetDrawScreen(ghstatus);
				// Everything is drawn into ghstatus relative to lifex/lifey. The flag is cleared
				// at the end, so the panel keeps its picture until a setter marks it again.
				DxLibDLL.DX.ClearDrawScreen();

				//いもこん用
				if( Config.IsImokon ) {

					DxLibDLL.DX.DrawStringFToHandle(lifex + 10, lifey, String.Format("Lv.{0}", level), Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);

					//いもこんの場合はゲージを円状に描かなくする　LIFEの値だけ描く

					//ゲージを描かない
					DxLibDLL.DX.DrawGraph(lifex, lifey + 30, ghlife[0], 1);

					// The numbers are padded to three characters, for example " 80/120".
					DxLibDLL.DX.DrawStringFToHandle(lifex, lifey + 130, String.Format("{0,3}/{1,3}", life, lifemax), Config.FONTCOLOR, Config.FONT, Config.FONTEDGECOLOR);

					//最大値がＬＩＦＥ１００を超えていたら(ゲージを重ねる)
					if( lifemax > 200 ) {
						//ライフ200パーセントを超えていた時の処理
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, ( lifemax - 200 ) / 100.0f * 100, ghlife[6]);
						// Each ring stands for 100 maximum life. Above 200, two full rings are
						// drawn and the third is filled by the excess: lifemax 250 gives 50%.
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, 100, ghlife[5]);
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, 100, ghlife[4]);
					}
					else if( lifemax > 100 ) {

						//全体表示　１周済み
						//百単位の時に周りを描く
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, ( lifemax - 100 ) / 100.0f * 100, ghlife[5]);
						// A maximum between 101 and 200 gives one full ring plus a partial one.
						// For lifemax 150 the partial ring is 50%.
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, 100, ghlife[4]);

					}
					else {
						//ベースタイム時間
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, lifemax / 100.0f * 100, ghlife[19]);
					}

					//色を求める
					int lifec, sr, sg;

					//ＬＩＦＥ１００以下の時
					if( life <= 100 ) {
						// The color set depends on the share of lifemax, not on the ring. With
						// life 60 of 100 the share is 60%, which picks ghlife[21]. sr and sg are
						// only used above 100 life.
						lifec = lifepercent >= 75 ? ghlife[20] :
							lifepercent >= 50 ? ghlife[21] :
							lifepercent >= 25 ? ghlife[22] : ghlife[23];
						sr = -1;
						sg = -1;
					}
					else {
						// Above 100 life, each color band has three images, one per ring. For life
						// 150 of 200 (75%) they are ghlife[7], [8] and [9].
						lifec = lifepercent >= 75 ? ghlife[7] :
							lifepercent >= 50 ? ghlife[10] :
							lifepercent >= 25 ? ghlife[13] : ghlife[16];
						sr = lifepercent >= 75 ? ghlife[8] :
							lifepercent >= 50 ? ghlife[11] :
							lifepercent >= 25 ? ghlife[14] : ghlife[17];
						sg = lifepercent >= 75 ? ghlife[9] :
							lifepercent >= 50 ? ghlife[12] :
							lifepercent >= 25 ? ghlife[15] : ghlife[18];
					}

					//現在いる円の歌の大きさを表す
					//ＬＩＦＥ１００を超えていたら残りの２つも表示
					if( life > 200 ) {
						// The current-life rings are drawn over the maximum rings. Life 250 fills
						// two rings fully and the third to 50%.
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, ( life - 200 ) / 100.0f * 100, sg);
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, 100, sr);
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, 100, lifec);
					}
					else if( life > 100 ) {
						//百単位の時に周りを描く
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, ( life - 100 ) / 100.0f * 100, sr);
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, 100, lifec);

					}
					else {
						// Life up to 100 is one ring filled to life percent of 100. For example,
						// life 40 fills 40% even when the maximum is 200.
						DxLibDLL.DX.DrawCircleGauge(lifex + rcpaddingy, lifey + 80, life / 100.0f * 100, lifec);
					}

					//経験値バー
					DxLibDLL.DX.DrawBox(lifex + 2, lifey + 165, lifex + 102, lifey + 180, Config.GRAY, 1);
					// The filled part is 100 px times exprate. Exp 30 of 120 fills 25 px.
					DxLibDLL.DX.DrawBox(lifex + 2, lifey + 165, (int)( lifex + 2 + 100f * exprate ), lifey + 180, Config.WRED, 1);

					DxLibDLL.DX.DrawStringFToHandle(lifex + 10, lifey + 162, "exp", Config.FONTCOLOR, Config.FONTSUBSUB);
					DxLibDLL.DX.DrawStringFToHandle(lifex + 5, lifey + 180, String.Format("{0} / {1}", exp, expnext), Config.FONTCOLOR, Config.FONTSUBSUB2);

					//武器マップ
					Item weapon = weaponcurrent;
					//レンジを求める
					float rangerate = (float)weapon.value2 / weapon.value3;

					//マップを半透明で描画し、枠を描く
					Common.SetAlpha(150);
					// The current weapon occupies a 100x50 box. Its durability bar, attack text
					// and frame are drawn on top.
					DxLibDLL.DX.DrawBox(lifex, lifey + 210, lifex + 100, lifey + 260, Config.BLACK, 1);

					Common.ResetAlpha();

					//描画
					DxLibDLL.DX.DrawGraphF(lifex, lifey + 210, weapon.grahandle, 1);
					//攻撃力描画
					int wba = weapon.value1;
					// value4 is shown as a +bonus only when it is positive: 5 and 2 give "5+2", 5
					// and 0 give "5".
					int wba2 = weapon.value4;
					string watk;
					if( wba2 > 0 ) { watk = string.Format("{0}+{1}", wba, wba2); } else { watk = string.Format("{0}", wba); }

					//バー
					if( IsWeapons ) {
						// The durability bar only appears when the current weapon is a reserve in
						// slot 1. At 3 of 4 durability it is 75 px wide.
						DxLibDLL.DX.DrawBoxAA(lifex + 0, lifey + 210 + 42, lifex + 100 * rangerate, lifey + 210 + 50, Config.GREEN, 1);
					}

					// The text is right-aligned using about 13 px per character. "5+2" starts at
					// lifex+51.
					DxLibDLL.DX.DrawStringFToHandle(lifex + 90 - watk.Length * 13, lifey + 210 + 28, watk, Config.FONTCOLOR, Config.FONTSUBSUB2);

					//枠を描く
					DxLibDLL.DX.DrawBoxAA(lifex, lifey + 210, lifex + 100, lifey + 210 + 50, Config.WHITE, 0, 4f);

					//予備マップ
					DxLibDLL.DX.DrawBoxAA(lifex, lifey + 265, lifex + 100, lifey + 210 + 75, Config.WHITE, 0, 4f);
					// This 100x20 strip only labels the reserve rows below it.
					DxLibDLL.DX.DrawStringFToHandle(lifex + 35, lifey + 210 + 57, "sub", Config.FONTCOLOR, Config.FONTSUBSUB2);

					//2-5枠は武器じゃなくて木製の枠とかでいい 背景手抜き
					for( int i = 2; i <= WeaponMax; i++ ) {
						//マップを半透明で描画し、枠を描く
						Common.SetAlpha(150);
						// Rows i=2..5 are 25 px high, starting at lifey+285. Each gets a
						// translucent black fill and a white frame whether or not a weapon is in
						// it.
						DxLibDLL.DX.DrawBox(lifex, lifey + 260 + 25 * ( i - 1 ), lifex + 100, lifey + 260 + 25 * i, Config.BLACK, 1);

						Common.ResetAlpha();

						//武器は２つ持っていたら描く
						if( i < weapons.Count ) {
							// Reserves from slot 2 upward are listed at half scale. With three
							// weapons, row 2 shows weapons[2].
							DxLibDLL.DX.DrawRotaGraph2F(lifex, lifey + 260 + 25 * ( i - 1 ), 0, 0, 0.5, 0, weapons[i].grahandle, 1);
							//攻撃力描画
							wba  = weapons[i].value1;
							wba2 = weapons[i].value4;
							if( wba2 > 0 ) { watk = string.Format("{0}+{1}", wba, wba2); } else { watk = string.Format("{0}", wba); }
							DxLibDLL.DX.DrawStringFToHandle(lifex + 90 - watk.Length * 13, lifey + 260 + 25 * ( i - 1 ) + 5, watk, Config.FONTCOLOR, Config.FONTSUBSUB2);

						}
						else {
							//2こ以上武器持って２周目（renge持ってたら2周目をループする)
							if( IsWeapons && i == weapons.Count ) {
								// The first row after the last reserve shows the main weapon from
								// slot 0. With three weapons that is row 3, and rows 4 and 5 stay
								// empty.
								DxLibDLL.DX.DrawRotaGraph2F(lifex, lifey + 260 + 25 * ( i - 1 ), 0, 0, 0.5, 0, weapons[0].grahandle, 1);
								//攻撃力描画
								wba  = weapons[0].value1;
								wba2 = weapons[0].value4;
								// Only the base attack is shown for the main weapon, without the
								// value4 bonus.
								watk = string.Format("{0}", wba);
								DxLibDLL.DX.DrawStringFToHandle(lifex + 90 - watk.Length * 13, lifey + 260 + 25 * ( i - 1 ) + 5, watk, Config.FONTCOLOR, Config.FONTSUBSUB2);

							}
						}
						//枠を描く
						DxLibDLL.DX.DrawBoxAA(lifex, lifey + 260 + 25 * ( i - 1 ), lifex + 100, lifey + 260 + 25 * i, Config.WHITE, 0, 4f);
					}

				}
				else {  //いもこん以外
					int lifer;
					//作成場所

					//体力の円形のサークルの割合を求める
					DxLibDLL.DX.VECTOR lifecirclepos = Common.VEmpty;
					lifer = 2;
					//画像が増えたのでそれに合わせて修正
					lifer += 8 - ( int ) ( 8 * liferate );

					//戻した
					DxLibDLL.DX.DrawGraph(lifex, lifey, ghlife[( int ) ( ( 100 - lifepercent ) / 12.5f )], 1);

					//魔力を描く
					DxLibDLL.DX.DrawGraph(magicx, magicy, ghmagic[( int ) ( ( 100 - magicpercent ) / 12.5f )], 1);

					// The percentage drawn is the value adjusted by magicpercent, so any nonzero
					// magic reads at least 1%.
					DxLibDLL.DX.DrawStringFToHandle(magicx + 10, magicy + 30, String.Format("{0,3}%", ( int ) magicpercent), fontcolor, Config.FONT, magicedgecolor);

					//表示数だけ描画
					for( int i = 0; i < System.Math.Ceiling(seed / 3.0); i++ ) {
						//列数だけ描く
						for( int j = 0; j < seedcols && j + i * seedcols < seed; j++ ) {

							// Seeds fill rows left to right with 30 px between columns and 50 px
							// between rows. With seedcols 3, seed 7 gives rows of 3, 3 and 1.
							DxLibDLL.DX.DrawGraph(seedx + 30 * j, seedy + rcpaddingy * i, gseed[0], 1);
						}
					}
				}
				//デバイスコンテキストへ
				DxLibDLL.DX.SetDrawScreen(-2);

				//状態の初期化された(しかし前後の点で描く必要がある
				isrefreshstatus = false;
			}
		}

		/// <summary>
		/// 武器の保持値を減らす関数
		/// </summary>
		public void SetWeaponDamage()
		{
			//武器情報
			Item weapon = weaponcurrent;

			//もし武器を２つ持っている時
			if( IsWeapons ) {
				// Durability only goes down while a reserve is current, and the main weapon in
				// slot 0 is never worn out here. Each call removes one point.
				weapon.value2 -= 1;

				//もし武器が壊れていたら
				if( weapon.value2 <= 0 ) {
					//壊れた演出の為にタイマーを動かす
					weaponbreaktimer.Start();
					//壊れた武器を描く為に武器ハンドルを記録する
					weaponbreak = weapons[1];
					//リストから外す
					weapons.RemoveAt(1);
					// The broken reserve is dropped from slot 1, so the next reserve, or the main
					// weapon if none is left, becomes current. The break animation in Draw uses
					// weaponbreak.
					DataSet.SetSEWeaponBreak();
				}
				else {
					// The decremented item is written back through weaponcurrent, which stores it
					// in slot 1 because IsWeapons is still true.
					weaponcurrent = weapon;
				}

				//状態を更新
				isrefreshstatus = true;
			}
		}
		/// <summary>
		/// 地図と今の場所の縮尺を表す関数
		/// </summary>
		/// <param name="mapfilename"></param>
		/// <param name="mapname"></param>
		/// <param name="floorname"></param>
		public void SetMapFloorName(string mapfilename, string mapname, string floorname)
		{
			// Only the values are stored here, and DataSet also gets the names. The map panel
			// itself is rebuilt on the next Draw.
			this.mapfilename = mapfilename;
			this.mapname = mapname;
			this.floorname = floorname;

			//データセットに送る
			DataSet.mapname = this.mapname;
			DataSet.floorname = this.floorname;

			//描画を強制更新する
			isrefreshdisplay = true;
		}

		/// <summary>
		/// 地図と今の場所の縮尺名を更新する関数
		/// </summary>
		private void SetMapFloorName()
		{
			//isrefreshdisplayがtrueの時のみ更新
			if( isrefreshdisplay ) {
				//表示名作る
				displayname = String.Format("{0} {1}", mapname, floorname);
				// The panel has two lines, "map floor" and a condition prompt followed by the
				// condition text. Its width comes from the wider of the two.
				displayname2 = "▲クリア条件：";
				displayname3 = mapclearcondition.ToString();

				//文字数から幅を求める
				int w, dummyw, sh, sh2, dummyh, wmax;
				uint namecolor;

				// The string sizes are measured with the same font as the draw calls, so the
				// screen fits the text.
				DxLibDLL.DX.GetDrawStringSizeToHandle(out w, out sh, out dummyh, displayname, displayname.Length, Config.FONT);
				DxLibDLL.DX.GetDrawStringSizeToHandle(out dummyw, out sh2, out dummyh, displayname2 + displayname3, ( displayname2 + displayname3 ).Length, Config.FONT);

				//裏面処理
				DxLibDLL.DX.DeleteGraph(ghmap);

				// If the condition line is wider than the name line, the panel takes its width.
				w = w < dummyw ? dummyw : w;

				if( Config.IsImokon ) {
					// displayw is public and is also used by Draw to place the cleared banner.
					displayw = w;
					displayh = sh + sh2 + 5;

					ghmap = DxLibDLL.DX.MakeScreen(displayw, displayh, 1);

					//裏面処理
					DxLibDLL.DX.SetDrawScreen(ghmap);

					//いもこん
					namecolor = this.fontcolor;

					// A 4 px two-tone underline is drawn just above the bottom of the name line.
					// sh is restored afterwards.
					sh -= 5;

					DxLibDLL.DX.DrawBox(0, sh, w, sh + 4, Config.FONTEDGECOLOR, 1);
					DxLibDLL.DX.DrawBox(1, sh + 1, w - 1, sh + 3, Config.FONTCOLOR, 1);

					sh += 5;

					wmax = 0;
					dummyh = 0;
				}
				else {
					if( Config.IsAction ) {
						// Action mode adds 17 px of side padding and 7 px at the top, to make room
						// for the background plate.
						wmax = 17;
						dummyh = 7;
					}
					else {
						wmax = 0;
						dummyh = 0;
					}

					// With action padding, a 200 px name gives a 234 px screen.
					displayw = w + wmax * 2;
					displayh = sh + sh2 + dummyh;

					ghmap = DxLibDLL.DX.MakeScreen(displayw, displayh, 1);

					//裏面処理
					DxLibDLL.DX.SetDrawScreen(ghmap);

					//いもこん以外
					namecolor = Config.FONTCOLOR;

					if( Config.IsAction ) {

						// The plate is drawn in two pieces: a body strip stretched over the name
						// width plus padding, and a right end cap of width wmax taken from further
						// along the same image.
						DxLibDLL.DX.DrawRectRotaGraph2F(
							0, 0, 22, 11, w + wmax, 69,
							0, 0, 1, 0,
							ghmapnameback, 1);
						DxLibDLL.DX.DrawRectRotaGraph2F(w + wmax, 0, 278, 11, wmax, 69, 0, 0, 1, 0, ghmapnameback, 1);
					}
				}
				//地図表示
				DxLibDLL.DX.DrawStringFToHandle(wmax, dummyh , displayname, namecolor, Config.FONT, Config.FONTEDGECOLOR);

				//クリア条件表示
				if( mapclearcondition != "" ) {
					// The condition text starts at a fixed x of 140, to the right of the prompt,
					// whatever the padding.
					DxLibDLL.DX.DrawStringFToHandle(wmax, dummyh + 26, displayname2, namecolor, Config.FONT, Config.FONTEDGECOLOR);
					if( iscleared ) {
						// A cleared condition is shown in light gray, and an open one in red.
						DxLibDLL.DX.DrawStringFToHandle(140, dummyh + 26, displayname3, Config.GRAYLIGHT, Config.FONT, Config.FONTEDGECOLOR);
					}
					else {
						DxLibDLL.DX.DrawStringFToHandle(140, dummyh + 26, displayname3, Config.RED, Config.FONT, Config.FONTEDGECOLOR);
					}
				}

				//スクリーンハンドル元に戻す
				DxLibDLL.DX.SetDrawScreen(-2);

				//表描画をやめる
				isrefreshdisplay = false;
			}
		}
		/// <summary>
		/// 描画状態を設定する関数
		/// </summary>
		/// <param name="isvisible"></param>
		public void SetVisible(bool isvisible)
		{
			// Hiding only stops Draw. The values and the dirty flags keep changing.
			this.isvisible = isvisible;
		}

		/// <summary>
		/// 次の地図ファイルネームを設定
		/// </summary>
		/// <param name="mapnextfilename"></param>
		public void SetMapNextFileName(string mapnextfilename)
		{
			// IsNextMapFile becomes true until GetMapNextFileName is called.
			this.mapnextfilename = mapnextfilename;
		}

		/// <summary>
		/// 次の地図ファイルネームを取得
		/// </summary>
		/// <returns></returns>
		public string GetMapNextFileName()
		{
			string filename = mapnextfilename;

			// The name is handed out once. Clearing it makes IsNextMapFile false, so a second call
			// returns null.
			mapnextfilename = null;

			return filename;
		}
	}
}

/*
 * Holds one save slot: stage ID, status, map file and map names, play time, player name and flags.
 * Life, magic and seed read and write straight through the embedded status.
 */
namespace Zensalix
{
    /// <summary>
    /// セーブデータを保持する構造体
    /// </summary>
    public struct Data
    {
        public int id;//ステージID
        public Status status;//ステータス
        public string mapfilename;//マップファイル名
        public bool istimestop;//時間停止中か
        public int idplayer;//使用するプレイヤーのId
        public ulong totaltime;
        public int hours;
        public int minutes;
        public int seconds;
        public string playername;//プレイヤー名
        /// <summary>
        /// A slot counts as empty only when playername is null. Any assigned name, including a
        /// blank one, marks the slot as holding data.
        /// </summary>
        public bool isnodata { get { return playername == null; } }
        public string mapname1;//前回プレイしたマップ地点
        public string mapname2;//今回プレイしたマップ地点
        public string context;
        public int life { get { return status.Life; } set { status.Life = value; } }//体力
        public int magic { get { return status.Magic; } set { status.Magic = value; } }//魔力
        public int seed { get { return status.Seed; } set { status.Seed = value; } }
        public bool ismami;
    }
}

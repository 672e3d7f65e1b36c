using Settings;
using DxLibDLL;

namespace Zensalix
{
    public static class Log
    {
        /// <summary>
        /// Appends a newline because DX.LogFileAdd writes text as given; each entry lands on its
        /// own line.
        /// </summary>
        public static void Add(string code)
        {
            DX.LogFileAdd(code + "\n");
        }

        public static string ActionInfo = "[AINFO:001]ゲーム処理の初期化が完了しました。";
        public static string TaskErr = "[TERROR:001]タスク処理にエラーが発生しました。";
    }
}

/*
 * Writes one line at a time to the DX Library log file and holds fixed message codes to pass to
 * it.
 */
namespace Zensalix {
    public static class Log {
        public static void Add(string code) {
            DxLibDLL.DX.LogFileAdd(code + "\n");
        }

        // 情報コード、エラーコード略語
        public static string ActionInfo = "[AINFO:001]ゲーム処理の初期化が完了しました。";
        public static string TaskErr = "[TERROR:001]タスク処理にエラーが発生しました。";
    }
}

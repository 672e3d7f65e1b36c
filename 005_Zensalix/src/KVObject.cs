/*
 * Holds a mutable pair of key and value strings; ToString returns only the key, so any text
 * rendering of an instance shows the key, not the value.
 */
namespace Zensalix
{/// <summary>
    /// キーと値の型タプルを作る上で必要なキーと値のセットクラス
    /// </summary>
    public class KVObject
    {
        /// <summary>キー部</summary>
        public string Key { get; set; }
        /// <summary>値部</summary>
        public string Value { get; set; }
        /// <summary>キーと値の型タプルを作る上で必要なキーと値のセットクラス</summary>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        public KVObject(string key, string value)
        {
            Key = key;
            Value = value;
        }
        /// <summary>ToString()上書き</summary>
        /// <returns>Keyを返す</returns>
        public override string ToString()
        {
            // A null Key is returned unchanged.
            return Key;
        }
    }
}

using DxLibDLL;

namespace Zensalix
{
    public struct Item
    {
        public int idgrahandle;
        /// <summary>
        /// Computed on every read, not stored: passes idgrahandle to DataSet.GetGraph and returns
        /// element zero of its result.
        /// </summary>
        public int grahandle
        {
            get
            {
                return DataSet.GetGraph(idgrahandle)[0];
            }

        }
        public ItemType type;
        public int value1;
        public int value2;
        public int value3;
        public int value4;
    }
}

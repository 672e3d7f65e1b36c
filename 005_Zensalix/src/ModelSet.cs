/*
 * Bundles a model id and handle, a scale, local min/max positions as DxLib vectors, and per-mesh
 * flags.
 */
using DxLibDLL;

namespace Zensalix
{
    public struct ModelSet
    {
        public int idmodel;
        public int modelhandle;
        public float scalevalue;
        public DX.VECTOR localposmin;
        public DX.VECTOR localposmax;
        /// <summary>
        /// Arrays are references, so copies of this struct share these flags.
        /// </summary>
        public bool[] ismeshtops;
    }
}

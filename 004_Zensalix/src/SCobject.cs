/*
 * Bundles an editor object type, nested screen vectors and a 3D object.
 */
using DxLibDLL;

namespace Zensalix
{
    public class SCobject
    {
        public EditorMap.objtype type;
        public DX.VECTOR[][] vscreens;
        public GameObject3D obj;
    }
}

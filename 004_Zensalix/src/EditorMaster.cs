/*
 * Holds editor fields. Run sets the back screen as the draw target, clears it and waits 50 ms per
 * call.
 */
using DxLibDLL;

namespace Zensalix
{
    public class EditorMaster
    {
        Cube cube;
        Model model;
        int[] grahandles;
        int idselect;
        public EditorMaster()
        {
        }
        public void Run()
        {
            DX.SetDrawScreen(DX.DX_SCREEN_BACK);
            DX.ClearDrawScreen();
            DX.WaitTimer(50);
        }
    }
}

/*
 * Declares the Init, Run and Draw steps that concrete game objects implement.
 */
using DxLibDLL;

namespace Zensalix
{
    public abstract class GameProcess
    {
        public abstract void Draw();
        public abstract void Init();
        public abstract void Run();
    }
}

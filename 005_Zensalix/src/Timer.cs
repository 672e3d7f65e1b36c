namespace Zensalix
{
    /// <summary>
    /// フレーム数を数えるタイマー
    /// Run() counts up one a frame while running and returns to 0 on reaching timermax, so the
    /// largest value seen is timermax-1. A timer at 0 that is not started stays at 0.
    /// </summary>
    public class Timer
    {
        public int timer = 0;
        public int timermax;
        private bool isrun = false;

        public bool IsZero { get { return timer == 0; } }

        public Timer(int timermax)
        {
            this.timermax = timermax;
        }

        /// <summary>
        /// 開始(動作中でも0からやり直す)。カウントは次のRun()で進む
        /// </summary>
        public void Start()
        {
            timer = 0;
            isrun = true;
        }

        /// <summary>
        /// 開始と同時に1にする
        /// </summary>
        public void StartNotZero()
        {
            Start();
            Run();
        }

        /// <summary>
        /// 実行(一つ進める)。A timer set non-zero by hand also runs down to 0.
        /// </summary>
        public void Run()
        {
            if (isrun || timer != 0)
            {
                timer++;
                if (timer >= timermax)
                {
                    timer = 0;
                    isrun = false;
                }
            }
        }

        public void Dispose()
        {
            timer = 0;
            isrun = false;
        }
    }
}

using System;
using DxLibDLL;
using Settings;

namespace Zensalix
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Config.DIRCURRENT = System.Environment.CurrentDirectory;
            // Archive extension and key must be set before MainProcess loads any archived data.
            DX.SetDXArchiveExtension(Config.PSEXT);
            DX.SetDXArchiveKeyString(Config.PS);

            new MainProcess().Run();
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace MGFramework
{
    public static class Program
    {
        [STAThread]
        static void Main()
        {
			Assembly game = System.Reflection.Assembly.GetEntryAssembly();
			String dir = Path.GetDirectoryName(game.Location);
		   	Directory.SetCurrentDirectory(dir);
            using (MainGame game2 = new MainGame())
            {
                game2.Run();
            }
        }
    }
}

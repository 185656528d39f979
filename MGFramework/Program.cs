/*
 * Starts the program: switches the working directory to the executable's folder, then creates and
 * runs the game, disposing it once Run returns.
 */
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
			Assembly assembly = Assembly.GetEntryAssembly();
			String dir = Path.GetDirectoryName(assembly.Location);
		   	// Makes relative file paths resolve from the executable's folder, wherever the process
		   	// was launched from.
		   	Directory.SetCurrentDirectory(dir);
            using (MainGame game = new MainGame())
            {
                game.Run();
            }
        }
    }
}

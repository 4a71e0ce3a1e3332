/*
 * Returns the folder that contains the running assembly, taken from the assembly's file location.
 */
using System.Reflection;
using System.IO;

namespace LOCKet
{
    public class LocketProgram
    {
		public static string GetAppDirectory()
		{
			string assemblyLocation = Assembly.GetExecutingAssembly().Location;
			return Path.GetDirectoryName(assemblyLocation);
		}
	}
}

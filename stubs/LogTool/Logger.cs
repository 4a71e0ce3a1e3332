// Stand-in for the program's logging helper LogTool, which is not in the code: it writes the
// calling method's name to the trace.
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace LogTool
{
  public static class Logger
  {
    public static void LogFunction([CallerMemberName] string function = "")
    {
      Trace.WriteLine(function);
    }
  }
}

/*
 * Declares a static Initialize method and a private static initialized flag.
 */
namespace LOCKet.Runtime
{
  internal class StartupGuard
  {
    private static bool initialized;

    internal static void Initialize()
    {
    }

    public StartupGuard()
    {
    }
  }
}

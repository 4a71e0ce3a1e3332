namespace LOCKet.Runtime
{
  using System.Runtime.CompilerServices;

  internal class StartupGuard
  {
    private static bool initialized;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Initialize()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public StartupGuard()
    {
    }
  }
}

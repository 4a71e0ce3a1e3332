namespace LOCKet.Runtime
{
  using System;
  using System.Runtime.CompilerServices;

  internal class MetadataTokenResolver
  {
    internal static ModuleHandle module;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static RuntimeTypeHandle ResolveTypeHandle(int token)
    {
      return module.GetRuntimeTypeHandleFromMetadataToken(token);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static RuntimeFieldHandle ResolveFieldHandle(int token)
    {
      return module.GetRuntimeFieldHandleFromMetadataToken(token);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public MetadataTokenResolver()
    {
    }

    static MetadataTokenResolver()
    {
      MetadataTokenResolver.module = typeof (MetadataTokenResolver).Assembly.GetModules()[0].ModuleHandle;
    }
  }
}

/*
 * Turns metadata tokens into runtime type and field handles, resolving them against the first
 * module of this assembly, which the static constructor caches once.
 */
namespace LOCKet.Runtime
{
  using System;

  internal class MetadataTokenResolver
  {
    internal static ModuleHandle module;

    internal static RuntimeTypeHandle ResolveTypeHandle(int token)
    {
      return module.GetRuntimeTypeHandleFromMetadataToken(token);
    }

    internal static RuntimeFieldHandle ResolveFieldHandle(int token)
    {
      return module.GetRuntimeFieldHandleFromMetadataToken(token);
    }

    public MetadataTokenResolver()
    {
    }

    static MetadataTokenResolver()
    {
      // The static constructor runs before either resolve method, so module is always set when
      // they use it.
      MetadataTokenResolver.module = typeof (MetadataTokenResolver).Assembly.GetModules()[0].ModuleHandle;
    }
  }
}

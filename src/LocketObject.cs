/*
 * Declares an empty generic type whose parameter must implement IConvertible, with no state or
 * behaviour.
 */
using System;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace LOCKet
{
    public class LocketObject<T> where T : IConvertible
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LocketObject()
        {

        }
    }
}

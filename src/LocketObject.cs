/*
 * Declares an empty generic type whose parameter must implement IConvertible, with no state or
 * behaviour.
 */
using System;
using Newtonsoft.Json;

namespace LOCKet
{
    public class LocketObject<T> where T : IConvertible
    {

        public LocketObject()
        {

        }
    }
}

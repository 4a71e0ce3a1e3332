/*
 * Declares an empty public class with no members or behavior.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LOCKet
{
    public class LocketJsonParser
    {
    }
}

/*
 * Empty base class with only a public parameterless constructor.
 */
using System.Runtime.CompilerServices;

namespace Megaget
{
    public class Metalinks
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Metalinks() { }
    }
}

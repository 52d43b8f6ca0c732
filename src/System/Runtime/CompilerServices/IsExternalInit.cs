/*
 * Supplies the marker type the compiler needs for init accessors and records on frameworks lacking
 * it.
 */
namespace System.Runtime.CompilerServices
{
    internal static class IsExternalInit { }
}

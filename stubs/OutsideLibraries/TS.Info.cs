// Stand-in for the maker's TS.Info library, which only the TS.Check.Beta_* forms import; they call
// none of its members.
namespace TS.Info
{
    internal static class NamespaceMarker
    {
    }
}

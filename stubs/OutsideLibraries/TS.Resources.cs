// Stand-in for the maker's TS.Resources library, which only the TS.Check.Beta_* forms import; they call
// none of its members.
namespace TS.Resources
{
    internal static class NamespaceMarker
    {
    }
}

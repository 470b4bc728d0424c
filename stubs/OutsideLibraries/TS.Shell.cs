// Stand-in for the maker's TS.Shell library, which only the TS.Check.Beta_* forms import; they call
// none of its members.
namespace TS.Shell
{
    internal static class NamespaceMarker
    {
    }
}

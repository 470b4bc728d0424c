// Stand-in for the maker's TS.Shell library, which only the TagInputBox and LayoutPage forms import; they call
// none of its members.
namespace TS.Shell
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for the maker's TS.Resources library, which only the TagInputBox and LayoutPage forms import; they call
// none of its members.
namespace TS.Resources
{
    internal static class NamespaceMarker
    {
    }
}

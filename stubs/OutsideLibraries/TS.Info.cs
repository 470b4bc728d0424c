// Stand-in for the maker's TS.Info library, which only the TagInputBox and LayoutPage forms import; they call
// none of its members.
namespace TS.Info
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for the maker's TS.Reg library (register by QQ/WeChat), which only the
// TagInputBox and LayoutPage forms import; they call none of its members.
namespace TS.Reg
{
    internal static class NamespaceMarker
    {
    }
}

namespace TS.Reg.QQ
{
    internal static class NamespaceMarker
    {
    }
}

namespace TS.Reg.WeChat
{
    internal static class NamespaceMarker
    {
    }
}

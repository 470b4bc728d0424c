// Stand-in for the maker's MVVM library (TS.MvvmLight): namespaces the program imports but takes
// nothing from.
namespace TS.MvvmLight.Recipients { internal static class NamespaceMarker { } }
namespace TS.MvvmLight.Enums { internal static class NamespaceMarker { } }
namespace TS.MvvmLight.Helpers { internal static class NamespaceMarker { } }
namespace TS.MvvmLight.Extensions { internal static class NamespaceMarker { } }

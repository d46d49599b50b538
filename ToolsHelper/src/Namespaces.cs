// Namespaces that the other parts import but take nothing from yet: a namespace exists for
// another assembly only when it holds a type.
namespace ToolsHelper { internal static class NamespaceMarker { } }
namespace ToolsHelper.MD5Helper { internal static class NamespaceMarker { } }
namespace ToolsHelper.Security { internal static class NamespaceMarker { } }
namespace ToolsHelper.ImageHelper { internal static class NamespaceMarker { } }

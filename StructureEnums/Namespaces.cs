// The namespaces below are named by using directives of the structure files; they hold no public type.
namespace StructureEnums.Enums
{
    internal static class NamespaceMarker { }
}

namespace StructureEnums.Enums.Geometry
{
    internal static class NamespaceMarker { }
}

namespace StructureEnums.Enums.Geometry.X
{
    internal static class NamespaceMarker { }
}

namespace StructureEnums.Enums.Accessory
{
    internal static class NamespaceMarker { }
}

namespace StructureEnums.Enums.LampGroup
{
    internal static class NamespaceMarker { }
}

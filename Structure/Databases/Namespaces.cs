// The namespaces below are named by using directives of the structure files; they hold no type of their own.
namespace Structure.Databases
{
}

namespace Structure.Databases.Results
{
}

namespace Structure.DB
{
}

namespace Structure.DataClasses
{
}

namespace Structure.Mapper
{
}

namespace Structure.Helpers
{
}

namespace Structure.NetObjDataChanges
{
}

namespace Structure.ExtensionClasses
{
}

namespace Structure.Dx4_.Compatibility
{
}

namespace Structure.RegionDEandNoResOutdoor.Container
{
}

namespace Structure.Transformer
{
    // Named from other assemblies (an alias in the search table builder), so the namespace has to reach the metadata.
    internal static class NamespaceAnchor
    {
    }
}

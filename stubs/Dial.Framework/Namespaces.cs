// Stand-in for namespaces of the maker's libraries that files import but use
// nothing from; each holds one internal marker so the namespace exists.
namespace SpectrumUtilities { internal static class NamespaceMarker { } }
namespace ToolBox { internal static class NamespaceMarker { } }
namespace UnifiedLuminaireDataStructure { internal static class NamespaceMarker { } }
namespace Dialux.Data { internal static class NamespaceMarker { } }
namespace PhotometrySuite.Core { internal static class NamespaceMarker { } }
namespace PhotometrySuite.Core.Product { internal static class NamespaceMarker { } }
namespace PhotometrySuite.Import.ImportData { internal static class NamespaceMarker { } }
namespace PhotometrySuite.Import.Storage.Hybrid { internal static class NamespaceMarker { } }

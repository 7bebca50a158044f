// Namespaces named by the using directives of SearchTableManager.4.cs; they hold no types.
namespace SearchTableWorks.Properties { }
namespace SearchTableWorks.Utilities { }

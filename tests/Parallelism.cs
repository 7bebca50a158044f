using Xunit;

// The WinForms tests share one UI thread and SearchTableManager keeps its table type in a static: run the tests one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

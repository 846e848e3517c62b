using Xunit;

// The settings, the log and the per-user files are shared by the whole process, so the tests run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

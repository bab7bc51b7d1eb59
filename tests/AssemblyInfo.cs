using Xunit;

// The engine stand-in holds one game world for the process, as the engine does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

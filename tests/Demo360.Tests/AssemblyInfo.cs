using Xunit;

// The demo's classes share static state (CFramework.Instance, CGfxHelper), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

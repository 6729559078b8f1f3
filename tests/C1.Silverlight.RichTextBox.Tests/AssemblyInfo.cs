using Xunit;

// The stand-in's static state (Application.Current, layout and dispatcher queues, clipboard) and the
// library's own static caches are not thread-safe, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

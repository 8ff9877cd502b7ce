using Xunit;

// The Unity stand-in's player loop, the native library and the app's singletons are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

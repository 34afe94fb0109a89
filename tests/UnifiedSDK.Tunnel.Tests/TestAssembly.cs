using Xunit;

// The engine is process-wide (SdkProvider and the driver stand-ins are static), so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

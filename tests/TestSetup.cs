using Xunit;

// The model keeps process-wide singletons (the settings proxy, the material catalogue, the host's
// registries), so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

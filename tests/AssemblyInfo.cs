// The game keeps global state (singletons, the engine loop): its tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

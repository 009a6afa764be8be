// The game, its engine stand-in and the Player are process-wide (one engine, one set of singletons): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

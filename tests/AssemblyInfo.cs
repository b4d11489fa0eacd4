// The engine stand-in is one static loop: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

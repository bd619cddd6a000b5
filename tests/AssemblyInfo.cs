using Xunit;

// The tests share FISIMPL's static state and the fixed ports 8090/8091: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

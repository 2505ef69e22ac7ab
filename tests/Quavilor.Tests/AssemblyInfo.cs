using Xunit;

// The tests share the registry, the logger's standard error and UserAccount's cached SID.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

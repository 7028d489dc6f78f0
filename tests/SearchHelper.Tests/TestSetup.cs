using Xunit;

// The registry cleaner's scans share HelpfulClass.RegistryCleaner.Error, and the tests share the registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

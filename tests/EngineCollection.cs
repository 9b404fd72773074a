using Xunit;

// The stand-in engine is static: tests that run frames share it and run one at a time.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
}

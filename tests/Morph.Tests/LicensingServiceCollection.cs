using Xunit;

namespace Morph.Tests;

// The engine's licensing service is one per process (LicensingService.CurrentService): the tests that start, replace or
// read it run alone, since every started server web console starts its in-process agent, which installs the server's
// licence key into that service.
[CollectionDefinition("Licensing service", DisableParallelization = true)]
public sealed class LicensingServiceCollection;

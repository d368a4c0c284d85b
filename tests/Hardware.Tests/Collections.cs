using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// Tests that start instruments share the working folder and the default profile: one at a time.
	/// </summary>
	[CollectionDefinition("Instruments", DisableParallelization = true)]
	public class InstrumentsCollection
	{
	}
}

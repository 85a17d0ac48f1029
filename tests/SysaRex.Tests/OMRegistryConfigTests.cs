/*
 * Checks that an int written through OMRegistryConfig reads back, and that a missing string list
 * returns the given default.
 */
using BrareMex.Tools;
using Xunit;

public class OMRegistryConfigTests
{
    [Fact]
    public void StoredValuesAndDefaultsAreReadBack()
    {
        OMRegistryConfig config = new OMRegistryConfig("FaxClient");
        config.SetIntValue("Big", 40000);
        Assert.Equal(40000, config.GetIntValue("Big", 0));
        Assert.Equal(new[] { "x" }, config.GetStringList("NoSuchList", new[] { "x" }));
    }
}

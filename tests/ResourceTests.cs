using Brimeto.Vce.Data.DC;
using Xunit;

// The host stand-ins keep static state (the server, the prism library, the component factory).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ResourceTests
{
    [Fact]
    public void GetResourceTextFallsBackToItsOwnTextForAKeyTheResourceLacks()
    {
        Assert.Equal("NoSuchKey.Brimeto.SCS900.Data.VclData", AssemblyContext.GetResourceText("NoSuchKey"));
    }
}

using Brimeto.Vce.Data.DC;
using Xunit;

public class ResourceTests
{
    [Fact]
    public void GetResourceTextFallsBackToItsOwnTextForAKeyTheResourceLacks()
    {
        Assert.Equal("NoSuchKey.Brimeto.SCS900.Data.VclData", AssemblyContext.GetResourceText("NoSuchKey"));
    }
}

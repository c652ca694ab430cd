using Xunit;

public class BootTests : EngineTest
{
    [Fact]
    public void BootRegisterReachesLobby()
    {
        BootAndRegister("alice");
        Assert.Equal("alice", UIMain.Instance.username.text);
    }
}

using UnityEngine;
using Xunit;

public class CoreTests : EngineTest
{
    [Fact]
    public void VersionDisplayShowsStudioAndBuildVersion()
    {
        Scene(() => Add<VersionDisplay>("Label"));
        Engine.Frame();
        Assert.Equal("By Nordenix  -  V1.0.0", GameObject.Find("Label").GetComponent<UnityEngine.UI.Text>().text);
    }
}

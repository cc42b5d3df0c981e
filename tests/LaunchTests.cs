/*
 * Launches once and checks the whole start-up. The log must show both scene loads and each service
 * starting. The screen must show the menu with the default name, zero coconuts, the first
 * extra-baby price and the free-coconuts offer. No engine errors may be raised.
 */
using Xunit;

public class LaunchTests : GameTest
{
    [Fact]
    public void Launch_loads_both_scenes_initialises_the_sdks_and_shows_the_menu()
    {
        Launch();
        Assert.Contains("[scene] BufferScene", Printed);
        Assert.Contains("[scene] Main", Printed);
        Assert.Contains("[facebook] activate app", Printed);
        Assert.Contains("[ads] initialize", Printed);
        Assert.Contains("[analytics] initialize", Printed);
        Assert.Equal(GameStates.MENU_SCREEN, State);
        Assert.Contains("NameField: Player", Screen);
        Assert.Contains("Coconuts: 0", Screen);
        Assert.Contains("ExtraBabyCost: 10", Screen);
        Assert.Contains("FreeCoconutsAd: +25", Screen);
        Assert.Contains("music: Menu\n", Screen);
        Assert.Equal(0, UnityEngine.Engine.errors);
    }
}

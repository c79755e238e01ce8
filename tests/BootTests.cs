/*
 * Launches the whole game twice through Play.Run on one fresh data directory: the first launch
 * reaches the main screen in the Stone Age, and the second, reusing that data, must skip account
 * creation and the first-time slides.
 */
using Xunit;

public class BootTests
{
    [Fact]
    public void FirstLaunchReachesTheMainScreenAndReopeningKeepsTheEmpire()
    {
        var data = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rae-test-" + System.Guid.NewGuid().ToString("N"));
        var first = Play.Run(Play.ToMainScreen + "screen\nquit\n", dataDir: data);
        Assert.Contains("[MainManager] Initialization finished", first);
        Assert.Contains("FTUE_place_settlement", first);
        Assert.Contains("footer(Clone)", first);
        Assert.Contains("eraText \"Stone Age\"", first);

        var again = Play.Run("location 48.8566 2.3522\nwait 3\nscreen\nquit\n", dataDir: data);
        Assert.DoesNotContain("Account created!", again);
        Assert.DoesNotContain("FTUESlidePopup(Clone)", again);
        Assert.Contains("footer(Clone)", again);
    }
}

/*
 * Checks that the machine id has the form of four hex groups. It also checks that with an empty
 * code, or a code of two 12-letter groups, each licensing refresh reports false and the limits
 * stay at 32 candidates and 5 wheel prizes. The code each case stores is left under the key
 * afterwards.
 */
using App.Text;
using Carousel;
using Xunit;

namespace Lottery.Tests;

public class LicensingTests
{
    [Fact]
    public void MachineCodeHasTheFormOfFourHexGroups()
    {
        Assert.Matches("^[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", Licensing.ComputeMachineId());
    }

    [Theory]
    [InlineData("")]
    [InlineData("ABCDEFGHIJKL-ABCDEFGHIJKL")]
    public void WithNoCodeOrOneOfTheWrongShapeTheLimitsStay(string code)
    {
        SettingsDatabase.Instance.SetSetting(Licensing.LicenseConfigKey, code);

        Assert.False(Licensing.RefreshRegistered());
        Assert.False(Licensing.RefreshCandidateLimit());
        Assert.False(Licensing.RefreshWheelLimit());
        Assert.Equal(32, Licensing.MaxCandidates);
        Assert.Equal(5, Licensing.MaxWheelPrizes);
    }
}

/*
 * Stores a code in the shape the license window accepts but with made-up content. It then checks
 * that each licensing refresh reports false and that the limits stay at 32 candidates and 5 wheel
 * prizes. The finally block writes StringAt4 back under the key, so later tests do not read this
 * code.
 */
using App.Text;
using Carousel;
using Xunit;

namespace Lottery.Tests;

public class LicenseWindowTests
{
    [Fact]
    public void WellShapedWrongCodeSavedAsLicenseWindowSavesItLeavesTheProgramUnregistered()
    {
        // LicenseWindow.btnRegister_Click accepts four groups of 12, 12, 12 and 103 characters and
        // saves them joined with StringAt232 under Licensing.LicenseConfigKey.
        string sep = StringTable.StringAt232();
        string code = new string('A', 12) + sep + new string('B', 12) + sep + new string('C', 12) + sep + new string('D', 103);
        SettingsDatabase.Instance.SetSetting(Licensing.LicenseConfigKey, code);
        try
        {
            Assert.False(Licensing.RefreshRegistered());
            Assert.False(Licensing.RefreshCandidateLimit());
            Assert.False(Licensing.RefreshWheelLimit());
            Assert.Equal(32, Licensing.MaxCandidates);
            Assert.Equal(5, Licensing.MaxWheelPrizes);
        }
        finally
        {
            SettingsDatabase.Instance.SetSetting(Licensing.LicenseConfigKey, StringTable.StringAt4());
        }
    }
}

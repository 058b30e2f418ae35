/*
 * Saves, resets and loads effect presets through PresetStore, then reads values back with its
 * typed getters and their fallbacks. Each test writes its own preset number: 1, 7, 6 or 2. The
 * last test switches the current culture to de-DE, which writes decimals with a comma, and
 * restores it in a finally block.
 */
using System.Collections.Generic;
using System.Globalization;
using App.Text;
using Carousel;
using Xunit;

namespace Lottery.Tests
{
    public class PresetStoreTests
    {
        [Fact]
        public void SavedPresetLoadsBackWithTheOtherDefaults()
        {
            // Mode 1 is the effect CarouselEffect reads with these keys.
            PresetStore.SavePreset(1, new Dictionary<string, string> { [StringTable.LookupString1016()] = "4" });

            // The saved key comes back as 4, and a key that was not saved still reads its default
            // of 140.
            var loaded = PresetStore.LoadPreset(1);

            Assert.Equal(4, PresetStore.GetInt(loaded, StringTable.LookupString1016(), 0));
            Assert.Equal(140, PresetStore.GetInt(loaded, StringTable.LookupString1027(), 0));
        }

        [Fact]
        public void ResetPresetBringsBackTheDefaults()
        {
            PresetStore.SavePreset(7, new Dictionary<string, string> { [StringTable.LookupString1079()] = "1200" });
            // Reset after saving 1200. Loading afterwards gives the default 700 and exactly as
            // many entries as the mode's default set.
            PresetStore.ResetPreset(7);

            var loaded = PresetStore.LoadPreset(7);

            Assert.Equal(700, PresetStore.GetInt(loaded, StringTable.LookupString1079(), 0));
            Assert.Equal(PresetStore.presets[7].Count, loaded.Count);
        }

        [Fact]
        public void StoredValueOfTheWrongKindFallsBack()
        {
            PresetStore.SavePreset(6, new Dictionary<string, string>
            {
                [StringTable.LookupString1068()] = "1.5",
                [StringTable.LookupString1073()] = "yes",
            });

            var loaded = PresetStore.LoadPreset(6);

            // The stored text replaces the default "70", so a failed parse gives the fallback.
            Assert.Equal(5, PresetStore.GetInt(loaded, StringTable.LookupString1068(), 5));
            // Text that is not a boolean gives back whichever fallback is passed, as these two
            // opposite calls show.
            Assert.True(PresetStore.GetBool(loaded, StringTable.LookupString1073(), true));
            Assert.False(PresetStore.GetBool(loaded, StringTable.LookupString1073(), false));
        }

        [Fact]
        public void FractionalDefaultReadsTheSameUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                PresetStore.ResetPreset(2);
                var loaded = PresetStore.LoadPreset(2);

                // The stored default still parses as 0.62 under de-DE, and a key that is absent
                // returns the fallback 2.5.
                Assert.Equal(0.62, PresetStore.GetDouble(loaded, StringTable.LookupString1032(), 0));
                Assert.Equal(2.5, PresetStore.GetDouble(loaded, "PresetStoreTests.Missing", 2.5));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }
    }
}

/*
 * Checks the ivapi helpers that pack close options into a flag word and a text list, and the
 * lookup from language names to ids.
 */
using ivapi;
using Xunit;

namespace ObdaNia.Tests
{
    public class IvapiTests
    {
        [Fact]
        public void SaveActionsPackIntoFlagsAndText()
        {
            var list = new SaveActionList();
            list.EnableAction(ESaveActionID.ID_CLOSE_OPTION_MARK_STUDY_AS_REVIEWED, true);
            list.EnableAction(ESaveActionID.ID_CLOSE_OPTION_FINISH_UP_IN_THE_BACKGROUND, true);
            // 264 is 256 + 8: the reviewed mark sets bit 3 and finishing in the background sets
            // bit 8.
            Assert.Equal(264, list.ToFlags());
            // Each enabled action's label is followed by a tab, in flag order.
            Assert.Equal("<Mark as reviewed>\t<Finish in the background>\t", list.ToText());

            // Bits above the twelve actions are ignored, and earlier state is replaced.
            list.FromFlags(0x1011);
            Assert.True(list[ESaveActionID.ID_CLOSE_OPTION_SAVE_PRESENTATION_STATE].Value);
            Assert.True(list[ESaveActionID.ID_CLOSE_OPTION_SAVE_KEY_IMAGES].Value);
            Assert.False(list[ESaveActionID.ID_CLOSE_OPTION_MARK_STUDY_AS_REVIEWED].Value);
            // 0x1011 sets bits 0, 4 and 12; bit 12 lies outside the twelve actions and is dropped,
            // leaving 0x11.
            Assert.Equal(0x11, list.ToFlags());
        }

        [Fact]
        public void LanguageNamesMapToIdsWithEnglishAsDefault()
        {
            Assert.Equal(7, languageInfo.getLangIDByName("German"));
            Assert.Equal(1046, languageInfo.getLangIDByName("Portuguese (Brazil)"));
            // The match is case sensitive, so a lowercase name falls back to 9 just as null does.
            Assert.Equal(9, languageInfo.getLangIDByName("german"));
            Assert.Equal(9, languageInfo.getLangIDByName(null));
        }
    }
}

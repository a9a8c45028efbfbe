/*
 * Test the Language loader and the L helpers: language data as "key"="text" lines, saved under
 * each language code and read back, and keys that have no translation. Language is used through
 * static calls, so each test loads its languages first.
 */
using Common.Utilities;
using Xunit;

namespace Common.Tests
{
    public class LanguageTests
    {
        static LanguageTests()
        {
            TestFileSystem.Register();
        }

        [Fact]
        public void Texts_come_from_the_servers_language_data_which_is_kept_in_a_file_and_read_back()
        {
            const string data = "\"Work orders\"=\"Arbejdsordrer\"\n\"Room {0}\"=\"Rum {0}\"\n\"Two\\nlines\"=\"To\\nlinjer\"";
            Language.LoadFromString("da-dk", data);
            // The empty sv-se data is loaded last, so no translation applies and the key comes
            // back unchanged.
            Language.LoadFromString("sv-se", "");
            Assert.Equal("Work orders", L.T("Work orders"));

            Assert.True(Language.TryLoadFromSavedLanguageFile("da-dk"));
            // nb-no was never loaded, so no file is saved for it.
            Assert.False(Language.TryLoadFromSavedLanguageFile("nb-no"));

            Assert.Equal("Arbejdsordrer", L.T("Work orders"));
            // The argument fills the placeholder in the translation: "Rum {0}" with 12 gives "Rum
            // 12".
            Assert.Equal("Rum 12", L.T("Room {0}", 12));
            // The data's "\n" escape is read as a newline in both the key and the text.
            Assert.Equal("To\nlinjer", "Two\nlines".Translate());
        }

        [Fact]
        public void Texts_missing_from_the_language_are_shown_in_English_and_collected()
        {
            Language.LoadFromString("da-dk", "\"Work orders\"=\"Arbejdsordrer\"");

            Assert.Equal("Assets", L.T("Assets"));
            // UT returns the text as T does, but it does not add the text to the untranslated
            // keys.
            Assert.Equal("Not yet translated", L.UT("Not yet translated"));

            Assert.Contains("Assets", Language.UntranslatedKeys);
            Assert.DoesNotContain("Not yet translated", Language.UntranslatedKeys);
            Assert.DoesNotContain("Work orders", Language.UntranslatedKeys);
        }
    }
}

/*
 * Checks that T follows the language flag and returns unknown keys unchanged.
 */
namespace SELMELIO.ScumLootConfigurator.Tests;

public sealed class LocalizationTests
{
    [Fact]
    public void TextFollowsLanguageAndUnknownKeyComesBack()
    {
        // IsGerman is static and shared by every test, so the original value is restored in
        // finally.
        var before = Localization.IsGerman;
        try
        {
            Localization.IsGerman = true;
            Assert.Equal("Treffer", Localization.T("Matches"));
            Localization.IsGerman = false;
            Assert.Equal("Matches", Localization.T("Matches"));
            Assert.Equal("NoSuchKey", Localization.T("NoSuchKey"));
        }
        finally { Localization.IsGerman = before; }
    }
}

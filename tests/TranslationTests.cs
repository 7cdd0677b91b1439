/*
 * Checks how translations are loaded and chosen. Each test writes JSON or XML into its own temp
 * folder and runs Translator.Init on it, then checks the files Init leaves in msgDir and the text
 * that Globals' locale or the Translator returns. Init must run before
 * UserScreenTests.InitMachine, because Globals.init builds the locale from the tables that Init
 * loaded. The constructor resets the Translator singleton's private fields through reflection, so
 * a language loaded by an earlier test does not carry over. Dispose drops the custom messages
 * before deleting the folder.
 */
using System;
using System.IO;
using System.Reflection;
using galneTra;
using Xunit;

/// <summary>
/// Loading translations as runOnce does (FormLoadTranslations → Translator.Init, then the custom
/// XML of calvivelMessages), and VMClocale applying the settings file's language and currency.
/// </summary>
public class TranslationTests : IDisposable
{
    /// <summary>
    /// Language 2 has no Sta.ComErr entry, so the first test expects that message to fall back to
    /// language 0's text.
    /// </summary>
    private const string TRANSLATIONS =
        "[{\"lang_code\":\"0\",\"lang_name\":\"English\",\"lang_name_ext\":\"English\",\"Usr.Currency\":\"€\"," +
        "\"Sta.Ready\":\"Ready\",\"Sta.ComErr\":\"Communication error\",\"Prog.MassSetPrice\":\"Set all prices (€)\"}," +
        "{\"lang_code\":\"2\",\"lang_name\":\"Italian\",\"lang_name_ext\":\"Italiano\",\"Usr.Currency\":\"€\"," +
        "\"Sta.Ready\":\"Pronto\",\"Prog.MassSetPrice\":\"Imposta tutti i prezzi (€)\"}]";
    /// <summary>
    /// Each currency code maps to "name|symbol". The test expects code 840 to put "$" in place of
    /// the language's Usr.Currency.
    /// </summary>
    private const string CURRENCIES = "{\"978\":\"Euro|€\",\"840\":\"US Dollar|$\"}";

    // Italian and US dollars, as VMCAdv L and VMCPay CurrencyCode.
    private const string SETTINGS =
        "<?xml version=\"1.0\"?>\r\n<quaradexVMCSettings>\r\n<VMCGen>NumSelections=1;</VMCGen>\r\n" +
        "<VMCAdv>L=2;</VMCAdv>\r\n<VMCPay>CurrencyCode=840;</VMCPay>\r\n" +
        "<VMCSel>ST=1;FN=\"Espresso\";</VMCSel>\r\n</quaradexVMCSettings>\r\n";

    /// <summary>
    /// A new GUID per test instance keeps each test's files apart from every other test's files.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "tra" + Guid.NewGuid().ToString("N"));
    private readonly string translationsFile;
    private readonly string currenciesFile;
    private readonly string msgDir;

    public TranslationTests()
    {
        Directory.CreateDirectory(root);
        translationsFile = Path.Combine(root, "Translations.json");
        currenciesFile = Path.Combine(root, "Currencies.json");
        msgDir = Path.Combine(root, "calvivelMessages");

        // The translator is the process's one instance: start from its state at program start.
        Type t = typeof(Translator);
        BindingFlags any = BindingFlags.NonPublic | BindingFlags.Instance;
        // Without this reset, _currentLangCode and the three message tables would keep the values
        // left by the previous test.
        t.GetField("_currentLangCode", any).SetValue(Translator.Instance, -1);
        foreach (string table in new[] { "_defaultMessages", "_currentMessages", "_customMessages" })
            t.GetProperty(table, any).SetValue(Translator.Instance, null);
    }

    public void Dispose()
    {
        // Custom messages are held by the singleton and would otherwise outlive this test's
        // folder.
        Translator.Instance.DeleteCustomMessages();
        Directory.Delete(root, true);
    }

    [Fact]
    public void TwoLanguagesLoadAndTheSettingsChooseLanguageAndCurrency()
    {
        File.WriteAllText(translationsFile, TRANSLATIONS);
        File.WriteAllText(currenciesFile, CURRENCIES);

        Assert.True(Translator.Instance.Init(translationsFile, currenciesFile, msgDir, true));

        // Init consumes its input files, so both must be gone once it succeeds.
        Assert.False(File.Exists(translationsFile));
        Assert.False(File.Exists(currenciesFile));
        // The index holds one "code|name|ext" line per language, in input order. Each language
        // also gets its own file, named with a two-digit code, such as Language_02.json for code
        // 2.
        Assert.Equal(new[] { "0|English|English", "2|Italian|Italiano" }, File.ReadAllLines(Path.Combine(msgDir, "lang_indexes.txt")));
        Assert.True(File.Exists(Path.Combine(msgDir, "Language_00.json")));
        Assert.True(File.Exists(Path.Combine(msgDir, "Language_02.json")));
        Assert.Equal(CURRENCIES, File.ReadAllText(Path.Combine(msgDir, "Currencies.json")));

        // Globals.init builds VMClocale from the settings file.
        UserScreenTests.InitMachine(root, SETTINGS);

        Assert.Equal("Pronto", Globals.getLocale().msg(eMsgSta.Ready));
        Assert.Equal("Communication error", Globals.getLocale().msg(eMsgSta.ComErr));   // from language 0
        // The settings set L=2, which picks Italian, and CurrencyCode=840. So "(€)" becomes "($)"
        // while Italian keeps "Pronto".
        Assert.Equal("Imposta tutti i prezzi ($)", Globals.getLocale().msg(eMsgProg.MassSetPrice));

        // The programming menu's language node: the languages loaded, then a change.
        Assert.Equal(new[] { 0, 2 }, Translator.Instance.GetAvailableLanguages().ConvertAll(c => Convert.ToInt32(c.Value)).ToArray());
        // After langCode changes, reloadLocale must run before the new language shows.
        Globals.getVMCDataFile().VMCAdv.langCode = eLangCode.English;
        Globals.reloadLocale();
        Assert.Equal("Ready", Globals.getLocale().msg(eMsgSta.Ready));
        Assert.Equal("Set all prices ($)", Globals.getLocale().msg(eMsgProg.MassSetPrice));
    }

    [Fact]
    public void ACurrencySpeltInLettersIsReplacedOnlyWhereItStandsApartFromWords()
    {
        // The currency symbol is "L". The "L" in "Line error" must survive, while "(L)" stands
        // alone and becomes "($)".
        File.WriteAllText(translationsFile, "[{\"lang_code\":\"0\",\"lang_name\":\"English\",\"lang_name_ext\":\"English\",\"Usr.Currency\":\"L\"," +
            "\"Sta.ComErr\":\"Line error\",\"Prog.MassSetPrice\":\"Set all prices (L)\"}]");
        File.WriteAllText(currenciesFile, CURRENCIES);
        Assert.True(Translator.Instance.Init(translationsFile, currenciesFile, msgDir, true));

        UserScreenTests.InitMachine(root, SETTINGS);

        Assert.Equal("Line error", Globals.getLocale().msg(eMsgSta.ComErr));
        Assert.Equal("Set all prices ($)", Globals.getLocale().msg(eMsgProg.MassSetPrice));
    }

    [Fact]
    public void ALanguageWithoutItsNamesFailsTheLoad()
    {
        // lang_name_ext is missing: FormLoadTranslations then closes with Abort and runOnce quits.
        File.WriteAllText(translationsFile, "[{\"lang_code\":\"0\",\"lang_name\":\"English\",\"Sta.Ready\":\"Ready\"}]");

        // With lang_name_ext missing, Init fails. It still deletes the input file and writes no
        // output files into msgDir.
        Assert.False(Translator.Instance.Init(translationsFile, currenciesFile, msgDir, true));

        Assert.False(File.Exists(translationsFile));
        Assert.Empty(Directory.GetFiles(msgDir));
    }

    [Fact]
    public void TheCustomXmlOverridesTheLanguageText()
    {
        File.WriteAllText(translationsFile, TRANSLATIONS);
        // With an empty currencies path, no currency is substituted, so the expected text at the
        // end keeps "€".
        Assert.True(Translator.Instance.Init(translationsFile, string.Empty, msgDir, true));
        Assert.True(Translator.Instance.SetLanguage(2));

        // eMsgSta.Ready is ID 2.
        string xml = Path.Combine(msgDir, "custom.xml");
        // The XML overrides message ID 2 only. Any other message still comes from language 2's
        // text, or from language 0's when language 2 lacks it.
        File.WriteAllText(xml, "<?xml version=\"1.0\"?>\r\n<quaradexVMCMessages>\r\n<MsgStatus>\r\n" +
                               "<m>ID=2;T=\"Pronto, XML\";</m>\r\n</MsgStatus>\r\n</quaradexVMCMessages>\r\n");
        Translator.Instance.InitCustomMessages(Utils.LoadCalvivelMessagesXML(xml));

        Assert.Equal("Pronto, XML", Translator.Instance.Translate(eMsgSta.Ready));
        Assert.Equal("Communication error", Translator.Instance.Translate(eMsgSta.ComErr));
        Assert.Equal("Imposta tutti i prezzi (€)", Translator.Instance.Translate(eMsgProg.MassSetPrice));
    }
}

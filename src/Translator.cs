/*
 * Keeps translated message texts for a singleton translator, backed by per-language JSON files, an
 * index text file and a currencies JSON file in one destination directory. Init or UpdateJson
 * import origin files: a JSON array of per-language dictionaries is split into Language_NN.json
 * files, written fresh or merged into existing ones, and the index is kept up to date. SetLanguage
 * then loads the active dictionary, falling back to language 0. Translate looks a key up in custom
 * overrides, then the active language, then language 0. SetCurrency rewrites the currency symbol
 * inside the loaded texts, so it needs a language loaded first, and every file path is built from
 * _destinationJsonPath, so an Init overload must run before anything else.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace galneTra
{
    public sealed class Translator
    {
        #region Private Fields

        /// <summary>
        /// Index file in the destination directory, one line per imported language; ResetLanguages
        /// deletes it along with every other .txt file there.
        /// </summary>
        private const string LANG_INDEX_FILE_NAME = "lang_indexes.txt";
        private const string CURRENCIES_FILE_NAME = "Currencies.json";
        /// <summary>
        /// Prefix of every per-language file name; HandleJsonInit also searches for Language*.json
        /// to choose between merging and writing fresh.
        /// </summary>
        private const string LANG_TOKEN = "Language";

        /// <summary>
        /// Code of the reference language, stored in Language_00.json; it supplies the last-level
        /// lookup texts and is the language used when another one can't be loaded.
        /// </summary>
        private const Int16 DEFAULT_LANG = 0;
        /// <summary>
        /// Sentinel returned by ParseInt for strings that are not 16-bit integers;
        /// GetAvailableCurrencies skips keys that produce it.
        /// </summary>
        private const Int16 WRONG_INT = -999;
        /// <summary>
        /// Label returned when the currencies file or the language file has no entry for the
        /// requested currency.
        /// </summary>
        private const string DEFAULT_CURRENCY = "€";
        /// <summary>
        /// Besides being a currency code, this key is how UpdateJson tells a currencies file apart
        /// from a language file: a flat dictionary that contains it is copied as the currencies
        /// file.
        /// </summary>
        private const string DEFAULT_CURRENCY_CODE = "978";

        /// <summary>
        /// Message key holding the language's own currency symbol; SetCurrency reads the old symbol
        /// from it and InitCustomMessages never overrides it.
        /// </summary>
        private const string CURRENCY_KEY = "Usr.Currency";
        /// <summary>
        /// A language entry with this lang_code is not written as a language; it deletes every
        /// .json and .txt file in the destination directory and the import continues with the
        /// entries after it.
        /// </summary>
        private const string RESET_CODE = "999";

        private const string LANG_CODE_KEY = "lang_code";
        private const string LANG_NAME_KEY = "lang_name";
        private const string LANG_NAME_EXT_KEY = "lang_name_ext";
        private const string IS_DEFAULT_KEY = "is_default";

        /// <summary>
        /// Texts of language 0, the last lookup level in Translate; SetCurrency rewrites symbols in
        /// it as well.
        /// </summary>
        private Dictionary<string, string> _defaultMessages { get; set; }

        /// <summary>
        /// Texts of the active language; after SetLanguage(0) or a fallback it is the very same
        /// dictionary instance as _defaultMessages.
        /// </summary>
        private Dictionary<string, string> _currentMessages { get; set; }

        /// <summary>
        /// Overrides consulted before any language; null until InitCustomMessages receives a
        /// non-null dictionary.
        /// </summary>
        private Dictionary<string, string> _customMessages { get; set; }

        /// <summary>
        /// -1 means no language selected yet, so the first SetLanguage call with a real code always
        /// loads a file.
        /// </summary>
        int _currentLangCode = -1;

        /// <summary>
        /// Directory of all language, index and currency files; every private file helper combines
        /// its paths with it.
        /// </summary>
        string _destinationJsonPath = string.Empty;
        #endregion

        #region Singleton
        /// <summary>
        /// Built during the type's static initialisation; the private constructor below stops other
        /// instances being made.
        /// </summary>
        static readonly Translator instance = new Translator();

        /// <summary>
        /// An explicit static constructor keeps the type from being marked beforefieldinit, so the
        /// instance is created only when the class is first used.
        /// </summary>
        static Translator()
        {
        }


        Translator()
        {
        }

        public static Translator Instance
        {
            get
            {
                return instance;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// This method imports the language json file and the currencies file into the destination directory, writing or updating the language files.
        /// </summary>
        /// <param name="originJsonFile">The original json file.</param>
        /// <param name="originCurrenciesFile">The original currencies file.</param>
        /// <param name="destinationJsonPath">The destination directory path.</param>
        /// <param name="deleteOriginFiles">True to delete the originating files.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool Init(string originJsonFile, string originCurrenciesFile, string destinationJsonPath, bool deleteOriginFiles)
        {
            bool returnValue = false;
            # region Init Json Language Files
            // Any exception, from a missing index file to an entry without lang_code, lands in the
            // empty catch and leaves false; the currency copy below is then skipped too.
            try
            {
                _destinationJsonPath = destinationJsonPath;

                if (!Directory.Exists(this._destinationJsonPath))
                {
                    Directory.CreateDirectory(this._destinationJsonPath);
                }


                // An empty origin path skips the language part entirely, which UpdateJson uses to
                // copy only a currencies file.
                if (!string.IsNullOrEmpty(originJsonFile))
                {
                    List<Dictionary<string, string>> allMessages = this.LoadAllLangJson(originJsonFile);

                    // Deletion happens after the contents are already in allMessages, so the steps
                    // below work from memory only.
                    if (deleteOriginFiles)
                    {
                        File.Delete(originJsonFile);
                    }

                    // Writes or merges the Language_NN.json files and the index before the default
                    // texts are taken from the same list.
                    this.HandleJsonInit(allMessages);

                    // _defaultMessages is taken from the imported list as it came from the origin
                    // file, not reread from disk.
                    this.LoadDefaultLanguage(allMessages);

                }


                // The currencies file replaces any existing Currencies.json; a missing origin file
                // is skipped and the call still counts as a success.
                if (!string.IsNullOrEmpty(originCurrenciesFile) && File.Exists(originCurrenciesFile))
                {
                    string currenciesJsonFile = Path.Combine(this._destinationJsonPath, CURRENCIES_FILE_NAME);
                    File.Copy(originCurrenciesFile, currenciesJsonFile, true);
                    if (deleteOriginFiles)
                    {
                        File.Delete(originCurrenciesFile);
                    }
                }

                returnValue = true;
            }
            catch
            {
            }
            #endregion
            return returnValue;
        }
        /// <summary>
        /// Performs internal intialization: loads the default (reference) messages from the destination directory.
        /// </summary>
        /// <param name="destinationJsonPath">The directory holding the language JSON files.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool Init(string destinationJsonPath)
        {
            bool returnValue = false;

            _destinationJsonPath = destinationJsonPath;

            try
            {
                // LoadSingleJsonFile swallows read and parse errors, so a missing Language_00.json
                // still returns true and leaves _defaultMessages null; Translate then falls back
                // to returning the key itself.
                this.LoadDefaultLanguageFromFile();
                returnValue = true;
            }
            catch
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Replaces any earlier overrides with a new dictionary keyed like GetMessageKey's output:
        /// each incoming key is EnumName.Member, so eMsgUsr.X becomes Usr.X. An unrecognised enum
        /// name leaves formattedKey empty, so the value is stored under the empty key. Credit,
        /// price and currency texts of the Usr group are never overridden and always come from the
        /// language files. A key without a dot throws at keyParts[1]; the catch then ends the loop,
        /// keeping the entries already added.
        /// </summary>
        public void InitCustomMessages(Dictionary<string, string> messages)
        {
            try
            {
                // A null argument leaves the previous overrides in place.
                if (messages != null)
                {
                    _customMessages = new Dictionary<string, string>();

                    foreach (KeyValuePair<string, string> entry in messages)
                    {
                        string formattedKey = string.Empty;
                        string realKey = string.Empty;

                        string[] keyParts = entry.Key.Split('.');

                        string enumKey = keyParts[0];
                        string value = keyParts[1];

                        if (enumKey == "eMsgProg")
                        {
                            formattedKey = "Prog.";
                            formattedKey += value;
                        }
                        else if (enumKey == "eMsgUsr")
                        {
                            formattedKey = "Usr.";
                            formattedKey += value;
                        }
                        else if (enumKey == "eMsgSta")
                        {
                            formattedKey = "Sta.";
                            formattedKey += value;
                        }
                        else if (enumKey == "eMsgOFF")
                        {
                            formattedKey = "OFF.";
                            formattedKey += value;
                        }
                        else if (enumKey == "eMsgLAVSAN")
                        {
                            formattedKey = "LAVSAN.";
                            formattedKey += value;
                        }
                        else if (enumKey == "eMsgDescaling")
                        {
                            formattedKey = "Descaling.";
                            formattedKey += value;
                        }
                        else if (enumKey == "eMsgDescalingBtn")
                        {
                            formattedKey = "DescalingBtn.";
                            formattedKey += value;
                        }
                        else if (enumKey == "eMsgExt")
                        {
                            formattedKey = "Ext.";
                            formattedKey += value;
                        }
                        else if (enumKey == "eMsgAudit")
                        {
                            formattedKey = "Audit.";
                            formattedKey += value;

                        }

                        if (formattedKey != "Usr.Credit" &&
                            formattedKey != "Usr.Price" &&
                            formattedKey != CURRENCY_KEY)
                        {
                            realKey = entry.Value;
                            if (this._customMessages != null)
                            {
                                this._customMessages[formattedKey] = realKey;
                            }
                        }

                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Classifies the file by its content. A flat dictionary containing the key 978 is copied
        /// as the currencies file; a flat dictionary with lang_code is merged into that one
        /// language's file; anything that doesn't parse as a flat dictionary, such as a JSON array,
        /// is imported as a full language set through Init. The destination directory must already
        /// have been set by an earlier Init.
        /// </summary>
        public bool UpdateJson(string jsonFile)
        {
            bool returnValue = false;

            Dictionary<string, string> messages = this.LoadSingleJsonFile(jsonFile);

            if (messages != null)
            {
                if (messages.ContainsKey(DEFAULT_CURRENCY_CODE))
                {
                    returnValue = Init(string.Empty, jsonFile, _destinationJsonPath, false);
                }
                else if (messages.ContainsKey(LANG_CODE_KEY))
                {
                    string languageCode = messages[LANG_CODE_KEY];

                    List<Dictionary<string, string>> allMessages = new List<Dictionary<string, string>>();
                    allMessages.Add(messages);

                    if (this.OverwriteExistingJson(allMessages))
                    {
                        returnValue = true;
                        // Only when the updated language is the active one are its texts reloaded
                        // from the merged file, so Translate sees the new values at once; updating
                        // code 3 while 3 is active rereads Language_03.json.
                        if (Convert.ToInt16(languageCode) == this._currentLangCode)
                        {
                            string destinationJsonFile = Path.Combine(this._destinationJsonPath, GetLangFileName(languageCode));
                            this._currentMessages = LoadSingleJsonFile(destinationJsonFile);

                            returnValue = this._currentMessages != null ? true : false;
                        }
                    }

                }

            }

            else
            {
                List<Dictionary<string, string>> allMessages = this.LoadAllLangJson(jsonFile);
                // The first dictionary must carry lang_code for the array to count as a language
                // set.
                if (allMessages != null && allMessages[0].ContainsKey(LANG_CODE_KEY))
                {
                    if (Init(jsonFile, string.Empty, _destinationJsonPath, false))
                    {
                        // After the import the active language file is reread from disk; if it
                        // can't be read, false is returned even though the import itself
                        // succeeded.
                        string destinationJsonFile = Path.Combine(this._destinationJsonPath, GetLangFileName(this._currentLangCode.ToString()));
                        this._currentMessages = LoadSingleJsonFile(destinationJsonFile);

                        returnValue = this._currentMessages != null ? true : false;

                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Empties the overrides but keeps the dictionary, so Translate still takes its custom
        /// branch, which then just falls through to the language texts.
        /// </summary>
        public void DeleteCustomMessages()
        {
            if (_customMessages != null)
            {
                if (_customMessages.Count > 0)
                {
                    _customMessages.Clear();
                }
            }
        }


        /// <summary>
        /// Looks the key up in custom overrides, then the active language, then language 0, and
        /// returns the key itself when none has it; an untranslated eMsgProg.OKMessage comes back
        /// as Prog.OKMessage. The two branches differ only in whether the override level exists.
        /// </summary>
        public string Translate<T>(T message)
        {

            String messageKey = GetMessageKey(message);
            string returnValue = messageKey;
            if (_customMessages != null)
            {
                if (_customMessages.ContainsKey(messageKey))
                {
                    returnValue = _customMessages[messageKey];
                }
                else if (_currentMessages != null && _currentMessages.ContainsKey(messageKey))
                {
                    returnValue = _currentMessages[messageKey];
                }
                else if (_defaultMessages != null && _defaultMessages.ContainsKey(messageKey))
                {
                    returnValue = _defaultMessages[messageKey];
                }
            }
            else
            {
                if (_currentMessages != null && _currentMessages.ContainsKey(messageKey))
                {
                    returnValue = _currentMessages[messageKey];
                }
                else if (_defaultMessages != null && _defaultMessages.ContainsKey(messageKey))
                {
                    returnValue = _defaultMessages[messageKey];
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true when the active texts end up non-empty, including when the code is already
        /// active and nothing is reloaded. A code whose file can't be read falls back to language
        /// 0, so callers must check GetCurrentLanguageCode to learn which language took effect.
        /// Exceptions, for instance from an unset path, give false.
        /// </summary>
        public bool SetLanguage(int targetLangCode)
        {
            bool returnValue = false;
            try
            {
                if (targetLangCode != this._currentLangCode)
                {
                    // Default texts are loaded on demand so the fallback below has something to
                    // use when only the path was set.
                    if (this._defaultMessages == null)
                    {
                        this.LoadDefaultLanguageFromFile();
                    }

                    if (targetLangCode == DEFAULT_LANG)
                    {
                        this._currentMessages = new Dictionary<string, string>();
                        // From here both fields refer to one dictionary, so SetCurrency's edits
                        // through either field show in both.
                        this._currentMessages = this._defaultMessages;
                        this._currentLangCode = DEFAULT_LANG;
                    }
                    else
                    {
                        // Code 3 reads Language_03.json and code 12 reads Language_12.json.
                        string jsonFile = Path.Combine(this._destinationJsonPath, GetLangFileName(targetLangCode.ToString()));
                        this._currentMessages = LoadSingleJsonFile(jsonFile);
                        if (this._currentMessages != null)
                        {
                            this._currentLangCode = targetLangCode;

                        }
                        else
                        {
                            // Fallback to language 0; if _defaultMessages is still null the return
                            // below is false.
                            this._currentMessages = new Dictionary<string, string>();
                            this._currentMessages = this._defaultMessages;
                            this._currentLangCode = DEFAULT_LANG;
                        }
                    }

                }
                if (this._currentMessages != null && this._currentMessages.Count > 0)
                {
                    returnValue = true;
                }
            }
            catch
            {
            }

            return returnValue;
        }

        public List<ComboItem> GetAvailableLanguages()
        {
            try
            {
                List<ComboItem> langData = new List<ComboItem>();
                List<string> lines = this.ReadIndexFile();
                foreach (string line in lines)
                {
                    string[] paramsSplit = line.Split('|');
                    ComboItem langItem = new ComboItem()
                    {
                        Value = Convert.ToInt16(paramsSplit[0]),
                        Text = $"{paramsSplit[1]}/{paramsSplit[2]}"
                    };
                    langData.Add(langItem);
                }

                return langData;
            }
            catch
            {

                return null;
            }

        }

        /// <summary>
        /// Code 0 means take the symbol from the active language file. Any other code is looked up
        /// in the currencies file. Every text that contains the old symbol, not as part of a word,
        /// has it replaced by the new one.
        /// </summary>
        public bool SetCurrency(ushort currencyCode)
        {
            bool returnValue = false;
            string oldDefCurrencyLabel = string.Empty;
            string newDefCurrencyLabel = string.Empty;
            try
            {
                // The old symbol comes from the active texts when present, otherwise from language
                // 0; if neither dictionary is loaded the exception makes the method return false.
                if (this._currentMessages.ContainsKey(CURRENCY_KEY))
                {
                    oldDefCurrencyLabel = this._currentMessages[CURRENCY_KEY];
                }
                else
                {
                    oldDefCurrencyLabel = this._defaultMessages[CURRENCY_KEY];
                }

                // Code 0 rereads the active language file from disk instead of memory, because
                // earlier calls may already have replaced the Usr.Currency text in the loaded
                // dictionary.
                if (currencyCode == 0)
                {
                    newDefCurrencyLabel = this.GetCurrencyLabelFromLanguage();
                }
                else
                {
                    newDefCurrencyLabel = this.GetCurrencyLabel(currencyCode);
                }

                // Equal labels skip all rewriting; an empty old label throws at
                // oldDefCurrencyLabel[0] and the method returns false.
                if (newDefCurrencyLabel != oldDefCurrencyLabel)
                {
                    // The old symbol is replaced only where it stands apart from letters, so a
                    // symbol such as "L" leaves the letters of other words alone; "€" is replaced
                    // wherever it stands.
                    string oldLabelPattern = (char.IsLetter(oldDefCurrencyLabel[0]) ? @"(?<!\p{L})" : "") + Regex.Escape(oldDefCurrencyLabel) +
                                             (char.IsLetter(oldDefCurrencyLabel[oldDefCurrencyLabel.Length - 1]) ? @"(?!\p{L})" : "");
                    // With old label L the pattern is (?<!\p{L})L(?!\p{L}), so with new label $
                    // the text "Price 2 L" becomes "Price 2 $" while "Level" keeps its L. The loop
                    // walks a copy of the keys so values can be written back while iterating.
                    List<string> keyList = new List<string>(this._currentMessages.Keys);
                    for (int i = 0; i < keyList.Count; i++)
                    {
                        string key = keyList[i];
                        string currentMessage = this._currentMessages[key];
                        if (Regex.IsMatch(currentMessage, oldLabelPattern))
                        {
                            // The replacement is given as a delegate so characters such as $ in
                            // the new label are inserted literally, not read as substitution
                            // syntax.
                            currentMessage = Regex.Replace(currentMessage, oldLabelPattern, m => newDefCurrencyLabel);
                            this._currentMessages[key] = currentMessage;
                        }
                    }

                    // Language 0 is updated too, so fallback texts show the same symbol; when it
                    // is the same dictionary as the active texts this pass finds nothing left to
                    // replace.
                    List<string> defKeyList = new List<string>(this._defaultMessages.Keys);
                    for (int j = 0; j < defKeyList.Count; j++)
                    {
                        string defKey = defKeyList[j];
                        string defMessage = this._defaultMessages[defKey];
                        if (Regex.IsMatch(defMessage, oldLabelPattern))
                        {
                            defMessage = Regex.Replace(defMessage, oldLabelPattern, m => newDefCurrencyLabel);
                            this._defaultMessages[defKey] = defMessage;
                        }
                    }
                }

                returnValue = true;
            }
            catch
            {

            }

            return returnValue;
        }

        /// <summary>
        /// The first entry, value 0, carries the caller's label for taking the symbol from the
        /// language, matching code 0 in SetCurrency. Each currencies entry maps a numeric key to
        /// name|symbol: key 5 with X|Y gives Value 5 and Text X (Y), and an empty symbol leaves
        /// just X. Keys that aren't 16-bit integers are skipped; a value without | stops the loop,
        /// keeping the entries added so far.
        /// </summary>
        public List<ComboItem> GetAvailableCurrencies(string defaultLabel)
        {
            List<ComboItem> currencies = new List<ComboItem>();
            currencies.Add(new ComboItem() { Value = 0, Text = defaultLabel });

            try
            {
                string jsonFile = Path.Combine(this._destinationJsonPath, CURRENCIES_FILE_NAME);
                Dictionary<string, string> allCurrencies = this.LoadSingleJsonFile(jsonFile);

                if (allCurrencies != null)
                {
                    foreach (KeyValuePair<string, string> entry in allCurrencies)
                    {
                        int code = this.ParseInt(entry.Key);
                        if (code != WRONG_INT)
                        {

                            string[] currencyData = entry.Value.Split('|');
                            string currencyValue = currencyData[0];
                            string currencySymbol = currencyData[1];

                            if (currencySymbol != string.Empty)
                            {
                                currencyValue += $" ({currencySymbol})";
                            }

                            ComboItem currency = new ComboItem() { Value = code, Text = currencyValue };
                            currencies.Add(currency);
                        }
                    }

                }

            }
            catch
            {
            }

            return currencies;
        }

        public int GetCurrentLanguageCode()
        {
            return this._currentLangCode;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads Language_00.json; a failure leaves _defaultMessages null rather than throwing.
        /// </summary>
        private void LoadDefaultLanguageFromFile()
        {
            string jsonFile = Path.Combine(this._destinationJsonPath, GetLangFileName(DEFAULT_LANG.ToString()));
            this._defaultMessages = LoadSingleJsonFile(jsonFile);
        }

        /// <summary>
        /// Expects a JSON array of string-to-string objects, one per language; returns null when
        /// the file is missing or can't be parsed.
        /// </summary>
        private List<Dictionary<string, string>> LoadAllLangJson(string jsonFile)
        {
            List<Dictionary<string, string>> allMessages = null;
            try
            {
                if (File.Exists(jsonFile))
                {
                    string content;
                    using (StreamReader r = new StreamReader(jsonFile))
                    {
                        content = r.ReadToEnd();
                        allMessages = new List<Dictionary<string, string>>();
                        allMessages = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(content);
                    }
                }
            }
            catch
            {
            }
            return allMessages;
        }

        /// <summary>
        /// Handles the JSON files os the messages. If the corresponding files are not present in the destination directory, it writes them, otherwise it overwrites them.
        /// </summary>
        /// <param name="allMessages">The contents of the origin File.</param>
        private void HandleJsonInit(List<Dictionary<string, string>> allMessages)
        {
            // The presence of any Language*.json file decides between merging into existing files
            // and writing everything fresh with a new index.
            string[] files = Directory.GetFiles(_destinationJsonPath, "Language*.json");
            int jsonCount = files.Length;

            if (files.Length > 0)
            {
                OverwriteExistingJson(allMessages);
            }
            else
            {
                WriteAllJson(allMessages);
            }


        }

        /// <summary>
        /// Loads the default language.
        /// </summary>
        /// <param name="allMessages">All available languages.</param>
        /// <returns>Always false.</returns>
        private bool LoadDefaultLanguage(List<Dictionary<string, string>> allMessages)
        {
            bool returnValue = false;
            // Each entry must carry lang_code as a 16-bit integer string, or the exception reaches
            // Init's catch; the first entry with code 0 wins, and a list without one leaves
            // _defaultMessages unchanged.
            foreach (Dictionary<string, string> messages in allMessages)
            {
                string langCode = messages[LANG_CODE_KEY];

                if (Convert.ToInt16(langCode) == DEFAULT_LANG)
                {
                    this._defaultMessages = new Dictionary<string, string>();
                    this._defaultMessages = messages;
                    break;
                }
            }


            return returnValue;
        }

        /// <summary>
        /// Return the message key to be used to index the resources. 
        /// </summary>
        /// <typeparam name="T">Generic message type: eMsgProg, eMsgUsr, eMsgSta, ...</typeparam>
        /// <param name="message">Message enum value.</param>
        /// <returns>The key (eg. eMsgProg.OKMessage -> Prog.OKMessage)</returns>
        private string GetMessageKey<T>(T message)
        {
            string returnValue = String.Empty;
            // Matches on the enum type's simple name, so these prefixes have to stay in step with
            // InitCustomMessages for overrides to hit; a type not listed here produces an empty
            // key.
            if (typeof(T).Name == "eMsgProg")
            {
                returnValue = "Prog.";
                returnValue += message.ToString();
            }
            else if (typeof(T).Name == "eMsgUsr")
            {
                returnValue = "Usr.";
                returnValue += message.ToString();
            }
            else if (typeof(T).Name == "eMsgSta")
            {
                returnValue = "Sta.";
                returnValue += message.ToString();
            }
            else if (typeof(T).Name == "eMsgOFF")
            {
                returnValue = "OFF.";
                returnValue += message.ToString();
            }
            else if (typeof(T).Name == "eMsgLAVSAN")
            {
                returnValue = "LAVSAN.";
                returnValue += message.ToString();
            }
            else if (typeof(T).Name == "eMsgDescaling")
            {
                returnValue = "Descaling.";
                returnValue += message.ToString();
            }
            else if (typeof(T).Name == "eMsgDescalingBtn")
            {
                returnValue = "DescalingBtn.";
                returnValue += message.ToString();
            }
            else if (typeof(T).Name == "eMsgExt")
            {
                returnValue = "Ext.";
                returnValue += message.ToString();
            }
            else if (typeof(T).Name == "eMsgAudit")
            {
                returnValue = "Audit.";
                returnValue += message.ToString();
            }
            return returnValue;
        }

        /// <summary>
        /// Codes under 10 get a leading zero: 0 gives Language_00.json, 7 gives Language_07.json
        /// and 15 gives Language_15.json; a non-numeric code throws FormatException from
        /// Convert.ToInt16.
        /// </summary>
        private string GetLangFileName(string langCode)
        {
            string fileName = string.Empty;
            if (Convert.ToInt16(langCode) < 10)
            {
                fileName = $"0{langCode}";
            }
            else
            {
                fileName = $"{langCode}";
            }

            return $"{LANG_TOKEN}_{fileName}.json";
        }

        /// <summary>
        /// Writes every language to its own file, replacing any file of that name, then writes the
        /// index from scratch with one line per written language in input order. Returns true
        /// whenever it finishes; exceptions go to the caller.
        /// </summary>
        private bool WriteAllJson(List<Dictionary<string, string>> allMessages)
        {
            List<string> langData = new List<string>();
            foreach (Dictionary<string, string> messages in allMessages)
            {
                string langCode = messages[LANG_CODE_KEY];
                string langName = messages[LANG_NAME_KEY];
                string langNameExt = messages[LANG_NAME_EXT_KEY];

                // A reset entry deletes the directory's JSON and text files, Currencies.json
                // included, and adds nothing to the index.
                if (langCode == RESET_CODE)
                {
                    this.ResetLanguages();
                }
                else
                {
                    string destinationJsonFile = Path.Combine(this._destinationJsonPath, GetLangFileName(langCode));
                    this.WriteSingleJsonFile(destinationJsonFile, messages);

                    string langDataStr = $"{langCode}|{langName}|{langNameExt}";
                    langData.Add(langDataStr);
                }
            }

            this.WriteIndexFile(langData);

            return true;
        }

        /// <summary>
        /// Merges each incoming language into its existing file key by key: incoming values win and
        /// keys found only in the file are kept, so a partial file can update a few texts. A
        /// language without a file is written as given. The index file must already exist, because
        /// ReadIndexFile runs first and throws otherwise. Returns true when at least one language
        /// file was written.
        /// </summary>
        private bool OverwriteExistingJson(List<Dictionary<string, string>> newMessages)
        {
            bool returnValue = false;

            List<string> indexData = this.ReadIndexFile();
            int origCount = indexData.Count;
            foreach (Dictionary<string, string> messages in newMessages)
            {
                string langCode = messages[LANG_CODE_KEY];
                string langName = messages[LANG_NAME_KEY];
                string langNameExt = messages[LANG_NAME_EXT_KEY];

                // After a reset the in-memory index starts empty and origCount is zeroed, so any
                // later language in the same import forces the index to be rewritten.
                if (langCode == RESET_CODE)
                {
                    this.ResetLanguages();
                    indexData.Clear();
                    origCount = 0;
                }
                else
                {
                    string destinationJsonFile = Path.Combine(this._destinationJsonPath, GetLangFileName(langCode));
                    if (File.Exists(destinationJsonFile))
                    {
                        Dictionary<string, string> origMessages = this.LoadSingleJsonFile(destinationJsonFile);

                        foreach (KeyValuePair<string, string> entry in messages)
                        {
                            origMessages[entry.Key] = entry.Value;
                        }

                        this.WriteSingleJsonFile(destinationJsonFile, origMessages);
                        returnValue = true;
                    }
                    else
                    {
                        this.WriteSingleJsonFile(destinationJsonFile, messages);
                        returnValue = true;
                    }

                    string indexEntry = $"{langCode}|{langName}|{langNameExt}";

                    // Lines are compared whole, so a known code with a changed name or extension
                    // gets an additional index line.
                    if (!indexData.Contains(indexEntry))
                    {
                        indexData.Add(indexEntry);
                    }
                }

            }

            // The index is rewritten only when lines were added; a merge that touched only known
            // languages leaves it as it is.
            if (indexData.Count != origCount)
            {
                this.WriteIndexFile(indexData);
            }

            return returnValue;
        }

        /// <summary>
        /// Any read or parse error, including a missing file or JSON that is an array, returns
        /// null; UpdateJson relies on that null to recognise an array.
        /// </summary>
        private Dictionary<string, string> LoadSingleJsonFile(string jsonFile)
        {
            Dictionary<string, string> messages = null;
            try
            {
                string content;
                using (StreamReader r = new StreamReader(jsonFile))
                {
                    content = r.ReadToEnd();
                    messages = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                }
            }
            catch
            {
            }

            return messages;
        }

        /// <summary>
        /// Replaces the file's contents with indented JSON.
        /// </summary>
        private void WriteSingleJsonFile(string jsonFile, Dictionary<string, string> messages)
        {
            string content = JsonConvert.SerializeObject(messages, Formatting.Indented);
            using (StreamWriter outputFile = File.CreateText(jsonFile))
            {
                outputFile.Write(content);
            }

        }

        /// <summary>
        /// Replaces the whole index file, one entry per line.
        /// </summary>
        private void WriteIndexFile(List<string> content)
        {
            string indexFile = Path.Combine(this._destinationJsonPath, LANG_INDEX_FILE_NAME);
            using (StreamWriter outputFile = File.CreateText(indexFile))
            {
                foreach (string line in content)
                {
                    outputFile.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Blank lines are dropped, and the text is read as UTF-8 unless a byte order mark says
        /// otherwise. A missing index file throws to the caller.
        /// </summary>
        private List<string> ReadIndexFile()
        {
            string indexFile = Path.Combine(this._destinationJsonPath, LANG_INDEX_FILE_NAME);
            List<string> lines = new List<string>();

            using (var fileStream = File.OpenRead(indexFile))
            using (var streamReader = new StreamReader(fileStream, Encoding.UTF8, true, 128))
            {
                String line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        lines.Add(line);
                    }
                }
            }

            return lines;
        }

        /// <summary>
        /// Prefers the symbol part of name|symbol and falls back to the name when the symbol is
        /// empty, so X| gives X. A missing file or unknown code returns the default label.
        /// </summary>
        private string GetCurrencyLabel(ushort currencyCode)
        {
            string currencyLabel = DEFAULT_CURRENCY;

            string jsonFile = Path.Combine(this._destinationJsonPath, CURRENCIES_FILE_NAME);
            Dictionary<string, string> allCurrencies = this.LoadSingleJsonFile(jsonFile);
            if (allCurrencies != null && allCurrencies.Count > 0 && allCurrencies.ContainsKey(currencyCode.ToString()))
            {
                string value = allCurrencies[currencyCode.ToString()];
                string[] currencyData = value.Split('|');
                if (!string.IsNullOrEmpty(currencyData[1]))
                {
                    currencyLabel = currencyData[1];
                }
                else
                {
                    currencyLabel = currencyData[0];
                }
            }

            return currencyLabel;
        }

        /// <summary>
        /// Reads the active language's file from disk, Language_02.json when code 2 is active; if
        /// it can't be read, the null dictionary throws and SetCurrency returns false.
        /// </summary>
        private string GetCurrencyLabelFromLanguage()
        {
            string currencyLabel = DEFAULT_CURRENCY;

            string jsonFile = Path.Combine(this._destinationJsonPath, GetLangFileName(this._currentLangCode.ToString()));
            Dictionary<string, string> messages = this.LoadSingleJsonFile(jsonFile);

            if (messages.ContainsKey(CURRENCY_KEY))
            {
                currencyLabel = messages[CURRENCY_KEY];
            }

            return currencyLabel;
        }

        /// <summary>
        /// Deletes every .json and .txt file in the destination directory, which covers the
        /// language files, the index and Currencies.json.
        /// </summary>
        private void ResetLanguages()
        {
            string[] files = Directory.GetFiles(this._destinationJsonPath, $"*.json");
            if (files != null)
            {
                foreach (string file in files)
                {
                    File.Delete(file);
                }
            }

            string[] indexFiles = Directory.GetFiles(this._destinationJsonPath, $"*.txt");
            if (indexFiles != null)
            {
                foreach (string indexFile in indexFiles)
                {
                    File.Delete(indexFile);
                }
            }

        }

        /// <summary>
        /// Only strings that fit a 16-bit integer parse; 40000 or abc give WRONG_INT.
        /// </summary>
        private int ParseInt(string value)
        {
            Int32 returnValue = WRONG_INT;

            try
            {
                returnValue = Convert.ToInt16(value);
            }
            catch
            {
            }

            return returnValue;

        }
        #endregion
    }
}

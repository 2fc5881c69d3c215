/*
 * Holds localized text keyed by language code and text id, loading a JSON table of code to (id to
 * text) from a bundled file or a remote endpoint and publishing the current language's text
 * through one ReactiveProperty per id. GetInstance lazily creates a shared instance, whose
 * constructor picks a code from the system language before any table exists. Each refresh stores
 * the new table, forces a re-apply and calls SetLanguageCode with the current code, which falls
 * back to the default code when the table lacks it. Callers keep the properties from Language, so
 * a language switch changes their values in place.
 */
using Newtonsoft.Json;
using GalriVo.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace GalriVo.Utility
{
    public class LocaleTable
    {
        protected const string localeSSID = "YOUR_LOCALIZATION_SHEET_ID";
        /// <summary>
        /// SetLanguage uses only the first country of each list, so Chinese resolves to ChineseTW;
        /// other system languages fall back to the default code.
        /// </summary>
        public static readonly Dictionary<SystemLanguage, List<LanguageCodes.Country>> languageCountries = new Dictionary<SystemLanguage, List<LanguageCodes.Country>>
        {
           { SystemLanguage.English, new List<LanguageCodes.Country>{ LanguageCodes.Country.EnglishUS } },
           { SystemLanguage.Chinese, new List<LanguageCodes.Country>{ LanguageCodes.Country.ChineseTW, LanguageCodes.Country.ChineseHK, LanguageCodes.Country.ChinesePRC } },
           { SystemLanguage.ChineseTraditional, new List<LanguageCodes.Country>{ LanguageCodes.Country.ChineseTW, LanguageCodes.Country.ChineseHK } } 
        };

        private static LocaleTable instance = null;

        /// <summary>
        /// Properties are created on first lookup or load and never removed, so one keeps its last
        /// value when a later language lacks that id.
        /// </summary>
        private Dictionary<string, ReactiveProperty<string>> languageProperties = new Dictionary<string, ReactiveProperty<string>>();
        private Dictionary<string, Dictionary<string, string>> localeData = new Dictionary<string, Dictionary<string, string>>();
        private string defaultCode = "en-us";
        /// <summary>
        /// Forces SetLanguageCode to re-apply an unchanged code after a new table is loaded.
        /// </summary>
        private bool needUpdateCode = true;
        public LocaleTable()
        {
            // The table is still empty here, so this mostly records the chosen code; text arrives
            // once a refresh loads data and re-applies that code.
            SetLanguage(Application.systemLanguage);
        }
        public static LocaleTable GetInstance()
        {
            if (instance == null)
            {
                instance = new LocaleTable();
            }
            return instance;
        }
        public string code;
        public IObservable<Unit> Refresh()
        {
            return RefreshFromLocal();
        }
        public IObservable<Unit> RefreshFromRemote()
        {
            Dictionary<string, string> args = new Dictionary<string, string>{
                {"id", localeSSID },
            };

            // Logs both error messages and rethrows the exception instead of swallowing it.
            return SGAPI.Get("/locale", args)
                .CatchIgnore((WWWErrorException ex) =>
                {
                    Debug.Log("GetWWW raw exception:" + ex.RawErrorMessage);
                    Debug.Log("GetWWW msg exception:" + ex.Message);
                    throw ex;
                }).Select(
                    (WWW www) =>
                    {
                        // The body must be JSON shaped as code to (id to text).
                        return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(www.text);
                    })
                    .Do((localeData) =>
                     {
                         // Without this flag, SetLanguageCode(code) would return early for the
                         // same code and the new table's text would never reach the properties.
                         needUpdateCode = true;
                         this.localeData = localeData;
                         Debug.Log("Loaded languages:" + string.Join(",", LoadedLangauges()));
                         SetLanguageCode(code);
                     })
                    .AsUnitObservable();
        }

        public IObservable<Unit> RefreshFromLocal()
        {
            // Reads the bundled table through a WWW request and then handles it exactly like the
            // remote refresh.
            return ObservableWWW.GetWWW(Path.ReadSystem("Config/localization.bin"))
                .CatchIgnore((WWWErrorException ex) =>
                {
                    Debug.Log("GetWWW raw exception:" + ex.RawErrorMessage);
                    Debug.Log("GetWWW msg exception:" + ex.Message);
                    throw ex;
                }).Select(
                (WWW www) =>
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(www.text);
                })
                .Do((localeData) =>
                {
                    needUpdateCode = true;
                    this.localeData = localeData;
                    Debug.Log("Loaded languages:" + string.Join(",", LoadedLangauges()));
                    SetLanguageCode(code);
                })
                .AsUnitObservable();
        }

        public Dictionary<string, Dictionary<string, string>> GetLocaleData() { return localeData; }
        public void SetDefaultLanguage()
        {
            SetLanguageCode(defaultCode);
        }
        public void SetLanguage(SystemLanguage language)
        {
            foreach (var pair in languageCountries)
            {
                if (pair.Key == language)
                {
                    SetLanguageCountry(pair.Value[0]);
                    return;
                }
            }
            SetDefaultLanguage();
        }
        public void SetLanguageCountry(LanguageCodes.Country country)
        {
            foreach (KeyValuePair<LanguageCodes.Country, LanguageCodes.Definition> pair in LanguageCodes.Codes)
            {
                if (pair.Key == country)
                {
                    SetLanguageCode(pair.Value.Code);
                    break;
                }
            }
        }
        public void SetLanguageCode(string code)
        {
            if (this.code == code && !needUpdateCode)
            {
                return;
            }
            needUpdateCode = false;
            this.code = code;

            // Example: code "fr-fr" with a table of "en-us" and "ja-jp" is missing, so
            // SetDefaultLanguage re-enters with "en-us", which differs from the stored code and
            // reaches UpdateLocaleProperties. With an empty table the requested code is kept
            // unapplied, so a later refresh can still use it.
            if (string.IsNullOrEmpty(code) || (code != defaultCode && !localeData.ContainsKey(code)))
            {
                if (localeData.Count > 0)
                {
                    this.SetDefaultLanguage();
                }
            }
            else
            {
                UpdateLocaleProperties();
            }
        }

        protected void UpdateLocaleProperties()
        {
            // The table may lack the default code too; then the properties stay untouched.
            if (!localeData.ContainsKey(code))
            {
                code = defaultCode;
            }
            if (!localeData.ContainsKey(code))
            {
                return;
            }

            var languageEntries = localeData[code];
            // Ids present only in an earlier language are not reset here.
            foreach (var pair in languageEntries)
            {
                if (!languageProperties.ContainsKey(pair.Key))
                {
                    languageProperties[pair.Key] = new ReactiveProperty<string>(pair.Value);
                }
                else {
                    languageProperties[pair.Key].Value = pair.Value;
                }
            }
        }
        public ReactiveProperty<string> Language(string id)
        {
            if (!languageProperties.ContainsKey(id))
            {
                // An unknown id starts with the id itself as its text, so it shows the id until a
                // loaded language supplies a value.
                languageProperties[id] = new ReactiveProperty<string>(id);
            }
            return languageProperties[id];
        }
        public bool HasString(string id)
        {
            // Also true for ids created by Language without any loaded text.
            return languageProperties.ContainsKey(id);
        }
        public string LanguageForced(string id) {
            if (!languageProperties.ContainsKey(id))
            {
                // Unlike Language, this never creates a property for a missing id.
                return "UNKNOWN ID: " + id;
            }
            return languageProperties[id].Value;
        }
        public string[] LoadedLangauges()
        {
            // Returns an empty array for a null or empty table; otherwise key order follows
            // dictionary enumeration.
            if (this.localeData == null || this.localeData.Keys.Count == 0)
            {
                return new string[] { };
            }
            string[] langauges = new string[this.localeData.Keys.Count];
            this.localeData.Keys.CopyTo(langauges, 0);
            return langauges;
        }
    }

}

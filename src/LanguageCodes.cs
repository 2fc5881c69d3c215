/*
 * Maps a fixed set of Country values to a language code and a display name, with lookups in both
 * directions that fall back to the Unknown entry.
 */
using System.Collections.Generic;

public static class LanguageCodes {
 
 public class Definition {
   public string Code;
   public string Displayable;
   
   public Definition( string code, string displayable ) {
     Code = code;
     Displayable = displayable;
   }
 }

 public enum Country {
     EnglishCA = 0,
     EnglishUK = 1,
     EnglishUS = 2,
     ChinesePRC = 3,
     ChineseHK = 4,
     ChineseTW = 5,
     French = 6,
     InternalID = 7,
     Unknown = 8
 }

 public static readonly Dictionary<Country, Definition> Codes = new Dictionary<Country, Definition>() {
     { Country.EnglishCA, new Definition("en-ca", "English (Canadian)") },
     { Country.EnglishUK, new Definition("en-uk", "English (United Kingdom)") },
     { Country.EnglishUS, new Definition("en-us", "English (American)") },
     { Country.ChinesePRC, new Definition("zh-cn", "Simplified Chinese (China)") },
     { Country.ChineseHK, new Definition("zh-hk", "Traditional Chinese (Hong Kong)") },
     { Country.French, new Definition("fr", "French") },
     { Country.Unknown, new Definition("xx-un", "Unknown") }
 }; 

 public static Country ToCountry( string code ) {
     // A linear scan with case-sensitive equality, so en-US does not match en-us; an unmatched
     // code returns Unknown.
     foreach ( KeyValuePair<Country,Definition> pair in Codes ) {
         if ( pair.Value.Code == code )
             return pair.Key;
     }
     return Country.Unknown;
 }

 public static Definition GetDefinition( Country country ) {
     // Countries without an entry here, ChineseTW and InternalID, get the Unknown definition
     // xx-un.
     if ( Codes.ContainsKey(country) )
         return Codes[country];
     return Codes[Country.Unknown];
 }
}

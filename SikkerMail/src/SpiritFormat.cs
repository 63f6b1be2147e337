using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace SikkerMail {
    /// <summary>
    /// Static helpers for settings strings that start with IDENTIFIER, plus comma and semicolon
    /// lists where a backslash escapes the separator.
    /// </summary>
    class SpiritFormat {

        public const string IDENTIFIER = "##B2SPIRIT#:";

        public static Boolean Relevant(string input) {
            return input.StartsWith(IDENTIFIER);
        } //Relevant

        public static SortedList<string, string> ParseSettings(string input) {
            
            SortedList<string, string> retVal = new SortedList<string, string>();
            
            //Are we dealing with the right pricate encoding?
            if (input.StartsWith(IDENTIFIER)) {
            
                //Find the pairs
                Regex regexp = new Regex(@"#*(\d+)#((\\#|[^#])*)");
                // Each match is a run of digits after any number of '#' and a value up to the next
                // unescaped '#'; an escaped "\#" stays in the value as is.
                foreach (Match m in regexp.Matches(input)) {
                
                    string key = m.Length > 0 ? m.Groups[1].Value : "";
                    string value = m.Length > 1 ? m.Groups[2].Value : "";

                    // SortedList.Add throws on a repeated key, so a string with the same number
                    // twice fails the whole parse.
                    retVal.Add(key, value);
                } //for
                
            } //if
            
            //Return the constructed list
            return retVal;
        } //ParseSettings

        public static List<string> ParseCSV(string input) {

            //Construct the result
            List<string> retVal = new List<string>();
            
            //Start by finding all pairs
            Regex regexp = new Regex(@"((\\,|[^,])+)");
            // Each match is a non-empty run up to the next unescaped ',', e.g. "a,b" gives "a", "b".
            foreach (Match m in regexp.Matches(input)) {
            
                string pair = m.Groups[1].Value;
                retVal.Add(pair);
                
            } //for
            
            //Return result
            return retVal;
        } //ParseCSV
        
        public static SortedList<string, string> ParseCSVPairs(string input) {

            //Construct the result
            SortedList<string, string> retVal = new SortedList<string, string>();
            
            //Start by finding all pairs
            foreach (string pair in ParseCSV(input)) {
            
                //Split the pair into key and value
                Regex regexp = new Regex(@"^((\\.|[^;\\])*);(.*)");
                // The key ends at the first unescaped ';' and the rest, further ';' included, is
                // the value, e.g. "k;v;w" gives key "k" and value "v;w". A backslash always takes
                // the next character with it, so "a\;b" has no key.
                Match m = regexp.Match(pair);
                
                // Entries with no unescaped ';' are skipped.
                if (m.Success) {
                
                    string key = Regex.Unescape(m.Groups[1].Value);
                    string value = Regex.Unescape(m.Groups[3].Value);
                    
                    // A repeated key throws here, just as in ParseSettings.
                    retVal.Add(key, value);
                }
                
            } //for
            
            //Return result
            return retVal;
        } //ParseCSVPairs

        public static string Single(string input) {
            return Regex.Unescape(input);
        } //Single

    } //SpiritFormat
}

namespace SikkerMail
{
    using System;
    using AddinExpress.MSO;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Security.Cryptography;

    public partial class AddinModule : ADXAddinModule
    {
        public static int Occurs(string expressionsearched, string searchforexpression)
        {
            var numberoffinds = 0;
            var lastindex = 0;
            // An empty search string matches at every index, so the loop runs until the start
            // index passes the end of the string.
            while ((lastindex = expressionsearched.IndexOf(searchforexpression, lastindex)) != -1)
            {
                // Advancing one past the match start counts overlapping matches, so "aaa" searched
                // for "aa" gives 2.
                lastindex++;
                numberoffinds++;
            }

            return numberoffinds;
        }
        
        /// <summary>
        /// Builds the secret key from its three parts.
        /// The key cannot be in plain text in the code
        /// </summary>        
        private string GenerateSecretKey(String secretkey)
        {
            var part1 = CreateKeyPart(1);
            var part2 = CreateKeyPart(2);
            var part3 = CreateKeyPart(3);
            // The order of the parts is part of the key; changing it changes every hash built from
            // it.
            return part1 + part2 + part3;
        }

        public string CreateKeyPart(int no)
        {
            var result = string.Empty;
            switch (no)
            {
                //Part 1
                case 1:
                    string part1Plain = "SECRET_KEY_PART_1";
                    string part1CipherString = string.Empty;

                    byte[] part1Bytes = Encoding.ASCII.GetBytes(part1Plain);
                    foreach (byte num in part1Bytes) {
                        // Each ASCII code is shifted up by 3, so 'A' (65) becomes 'D' (68).
                        int cipher = (int)num + 3;
                        part1CipherString += ((char)cipher).ToString();
                    }

                    result = part1CipherString;
                    break;

                //Part2
                case 2:
                    string part2Plain = "SECRET_KEY_PART_2";
                    string part2CipherString = string.Empty;

                    byte[] part2Bytes = Encoding.ASCII.GetBytes(part2Plain); int i = 1;
                    foreach (byte num in part2Bytes) {
                        // Each byte plus its 1-based position is appended as decimal digits, so a
                        // first 'A' (65) adds "66". The output length therefore varies per
                        // character.
                        part2CipherString += (num + i).ToString();
                        i++;
                    }
                    result = part2CipherString;
                    break;

                //Part3
                case 3:                    
                    result = "SECRET_KEY_PART_3";
                    break;
            }
            
            return result;
        }

        /// <summary>
        /// Hash text with MD5 algoritm and format to string
        /// </summary>
        /// <param name="input">
        /// Text to hash
        /// </param>
        private string GenerateMD5Hash(String input)
        {
            //Md5
            MD5 md5 = MD5.Create();
            // Non-ASCII characters encode as '?', so inputs that differ only in such characters
            // hash the same.
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" gives two uppercase hex digits per byte, so the result is always 32
                // characters.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Get a SHA512 hash
        /// </summary>
        /// <param name="input">
        /// Input text to hash
        /// </param>
        public static string GetSHA512Hash(String input)
        {
            try
            {
                using (SHA512CryptoServiceProvider sha512ServiceProvider = new SHA512CryptoServiceProvider())
                {
                    MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes(input));
                    // The result is 128 lowercase hex characters, unlike the uppercase MD5 output.
                    return Sha512hashToString(sha512ServiceProvider.ComputeHash(stream)).ToLower();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GetSHA512Hash()", ex);
                // Callers get an empty string on any failure and must not treat it as a valid
                // hash.
                return string.Empty;
            }
        }

        private static string Sha512hashToString(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }

        /// <summary>
        /// Return only the domain part of the e-mail address
        /// </summary>
        /// <param name="emailAddress">
        /// E-mail address to extract from
        /// </param>
        private string ExtractDomain(string emailAddress)
        {
            return emailAddress.Substring(emailAddress.IndexOf('@') + 1,
                                emailAddress.Length - emailAddress.IndexOf('@') - 1).Replace(")", "");
        }

        private int OutlookVersion()
        {
            var outlookVersion = OutlookApp.Version.ToString();
            // Only the text before the first dot is kept, so "16.0.0.1234" gives 16. A version
            // with no dot makes Substring throw.
            return Convert.ToInt16(outlookVersion.Substring(0,outlookVersion.IndexOf('.')));
        }

        /// <summary>
        /// Selects the function mailbox that matches the last selected sender system
        /// </summary>
        private bool SelectFunktionspostkasseViaSelectedAfsenderSystem(string selectedafsendersystemname, Dictionary<string, string> funktionspostkasser)
        {
            //Get the name of the last AfsenderSystem  selected from registry settings
            string afsendersystemname = ReadFromRegistry("AfsenderSystemNavn");
            if (afsendersystemname == string.Empty) {
                // With no saved sender system, the previous selection is cleared.
                selectedFpkKey = string.Empty;
                return false;
            }

            //select the first key in funktionspostkassemapping with the AfsenderSystem name
            foreach (KeyValuePair<string, string> item in funktionspostkasser) {
                // Matching is exact and case-sensitive on the key. When nothing matches,
                // selectedFpkKey keeps its earlier value.
                if (item.Key.ToString() == (afsendersystemname)) {
                    selectedFpkKey = item.Key.ToString();
                    return true;
                }
            }

            return false;
        }

        #region Utilities

        /// <summary>
        /// Returns the string repeated the given number of times
        /// </summary>
        private string Replicate(string character, int number)
        {
            string retval = string.Empty;
            // A count of zero or less returns an empty string.
            for (int i = 1; i <= number; i++)
            {
                retval += character;
            }

            return retval;
        }
        #endregion


    }
}

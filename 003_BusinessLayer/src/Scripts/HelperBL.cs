using Amazon.S3.Model;
using Amazon.SecurityToken.Model;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net.Security;
using System.Runtime.Caching;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Common methods used by the BL.
    /// </summary>
    public static class HelperBL
    {
        public enum ApplicationLogType
        {
            Error = 0,
            Info = 1,
            Warning = 2,
            Event = 3
        }

        /// <summary>
        /// The top-level domain must be 2 to 4 word characters.
        /// </summary>
        public const string RegExpValidator_EmailAddress = @"^[\w\'\.=-]+@[\w\.-]+\.[\w]{2,4}$";
        public const string RegExpValidator_WhiteSpace = @"\s+";
        /// <summary>
        /// The leading groups are anchored to the start and must appear in this order: digits,
        /// lowercase, uppercase, then a special character, followed by at least 8 more characters.
        /// There is no end anchor. "1aA!xxxxxxxx" matches; "aA1!xxxxxxxx" does not.
        /// </summary>
        public const string RegExpValidator_StrongPassword = @"(^(\d{1,})([a-z]{1,})([A-Z]{1,})([!@#$%^&\*]{1,}).{8,15})";
        public const string RegExpValidator_OneUpperCase = @"[A-Z]+";
        public const string RegExpValidator_OneLowerCase = @"[a-z]+";
        public const string RegExpValidator_OneNumber = @"\d+";
        public const string RegExpValidator_OneSpecial = @"[\/\?\+\;\:\~\)\(\*\.\,\!\@\#\$\%\^\&]+";

        /// <summary>
        /// Encrypts the given string using TripleDES
        /// </summary>
        /// <param name="message">The text to be encrypted using the passphrase.</param>
        /// <param name="passphrase">Phrase to use for encryption</param>
        /// <returns>Base64 encrypted string</returns>
        public static string EncryptString(string message, string passphrase)
        {
            byte[] Results;
            UTF8Encoding UTF8 = new UTF8Encoding();
            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below
            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            // MD5 yields 16 bytes, so the TripleDES key is 128 bits.
            byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(passphrase));
            // Step 2. Create a new TripleDESCryptoServiceProvider object
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            // Step 3. Setup the encoder
            TDESAlgorithm.Key = TDESKey;
            // Mode and padding must match DecryptString. ECB takes no IV, so the same message and
            // passphrase always give the same output.
            TDESAlgorithm.Mode = CipherMode.ECB;
            // PKCS7 pads to the 8-byte block size: a 5-byte message becomes 8 bytes (12 Base64
            // chars), and an 8-byte message becomes 16 bytes (24 chars).
            TDESAlgorithm.Padding = PaddingMode.PKCS7;
            // Step 4. Convert the input string to a byte[]
            byte[] DataToEncrypt = UTF8.GetBytes(message);
            // Step 5. Attempt to encrypt the string
            try
            {
                ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();
                Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }
            // Step 6. Return the encrypted string as a base64 encoded string
            return Convert.ToBase64String(Results);
        }

        /// <summary>
        /// Decrypts the given string using TripleDES
        /// </summary>
        /// <param name="message">The Base64 encoded encrypted message.</param>
        /// <param name="passphrase">Phrase to use for encryption</param>
        /// <returns>Decrypted string, or an empty string if decryption fails</returns>
        public static string DecryptString(string message, string passphrase)
        {
            // Stays empty on any failure, such as bad Base64, a wrong passphrase or a padding
            // error. An empty result therefore cannot be told apart from an encrypted empty
            // string.
            string DecryptedData = string.Empty;

            byte[] Results;
            UTF8Encoding UTF8 = new UTF8Encoding();
            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below
            MD5CryptoServiceProvider HashProvider = null;
            TripleDESCryptoServiceProvider TDESAlgorithm = null;
            try
            {
                HashProvider = new MD5CryptoServiceProvider();
                byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(passphrase));

                // Step 2. Create a new TripleDESCryptoServiceProvider object
                TDESAlgorithm = new TripleDESCryptoServiceProvider();

                // Step 3. Setup the decoder
                TDESAlgorithm.Key = TDESKey;
                TDESAlgorithm.Mode = CipherMode.ECB;
                TDESAlgorithm.Padding = PaddingMode.PKCS7;

                // Step 4. Convert the input string to a byte[]
                byte[] DataToDecrypt = Convert.FromBase64String(message);

                // Step 5. Attempt to decrypt the string
                ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
                Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
                DecryptedData = UTF8.GetString(Results);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Step 6. Clear the TripleDes and Hashprovider services of any sensitive information
                if (TDESAlgorithm != null)
                {
                    TDESAlgorithm.Clear();
                }

                if (HashProvider != null)
                {
                    HashProvider.Clear();
                }
            }
            // Step 7. Return the decrypted string in UTF8 format
            return DecryptedData;
        }

        public static Boolean IsSpecialCharacter(String str)
        {
            // Returns true if any character falls outside letters, the À to ÿ range, digits,
            // whitespace and . , ! ( ) : - _. For example "a@b" is true and "a-b" is false.
            Regex r = new Regex("[^a-zA-ZÀ-ÿ.,!()\\d\\s:\\-_]");
            var ret = r.Match(str);
            return ret.Success;

        }

        public static Boolean IsEmptyOrAllSpaces(String str)
        {
            // A null input returns false, and an empty string returns true. Only the space
            // character counts; tabs and newlines make it false.
            return str != null && str.All(c => c.Equals(' '));
        }


        public static bool IsSnapshotEnabled()
        {
            return ((bool)AppSettingBL.GetAppSettingValue("VUSnapshots", "yes", false));
        }

        //HLUT-4141 - Add a generic method to detect if the email has HTML Script and return true  if found else return false
        public static bool containsScriptTag(string input)
        {
            // Matches opening and closing tags, including spaces inside and any casing, such as "<
            // / SCRIPT". The \b means "<scripts" does not match. A null input throws
            // ArgumentNullException.
            return Regex.IsMatch(input, @"<\s*/?\s*script\b", RegexOptions.IgnoreCase);
        }

    }

    public static class MessageResults
    {
        /// <summary>
        /// Convert a Validationresults to a Dictionary of <MessageResult> for front end.
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static Dictionary<string, MessageResult> Populate(ValidationResults results)
        {
            Dictionary<string, MessageResult> retResults = new Dictionary<string, MessageResult>();

            foreach (ValtaTo.Utilities.ValidationResult r in results)
            {
                // When keys repeat, the first message is kept and later ones are dropped.
                if (!retResults.Keys.Contains(r.Key))
                    retResults.Add(r.Key, new MessageResult(r.Key, r.Message, Helper.Status.ERROR, string.Empty));
            }
            return retResults;
        }

        public static string ToString(Dictionary<string, MessageResult> results)
        {
            string msg = "";
            if (results != null)
            {
                foreach (KeyValuePair<string, MessageResult> item in results)
                {
                    // Messages are joined with no separator; a null dictionary gives "".
                    msg += item.Value.Message;
                }
            }
            return msg;
        }
    }


}

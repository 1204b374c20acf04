using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Telsatra.OpenXmlReporting
{
    internal static class Security
    {
        // Settings children that the schema places after documentProtection.
        private static readonly string[] _LaterSettings = { "autoFormatOverride", "defaultTabStop", "characterSpacingControl", "compat", "rsids", "themeFontLang", "clrSchemeMapping", "shapeDefaults", "decimalSymbol", "listSeparator" };

        /// <summary>
        /// Makes the document read-only in Word. The password lifts the protection; it is stored as a
        /// salted SHA-512 hash iterated 100000 times (ISO/IEC 29500-1, 17.15.1.29).
        /// </summary>
        internal static void ProtectWordDoc(WordprocessingDocument doc, string password)
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            const int spinCount = 100000;
            byte[] hash;
            using (SHA512 sha = SHA512.Create())
            {
                hash = sha.ComputeHash(salt.Concat(Encoding.Unicode.GetBytes(password ?? "")).ToArray());
                for (int i = 0; i < spinCount; i++)
                    hash = sha.ComputeHash(hash.Concat(BitConverter.GetBytes(i)).ToArray());
            }

            Settings settings = doc.MainDocumentPart.DocumentSettingsPart.Settings;
            settings.RemoveAllChildren<DocumentProtection>();
            DocumentProtection protection = new DocumentProtection
            {
                Edit = DocumentProtectionValues.ReadOnly,
                Enforcement = true,
                AlgorithmName = "SHA-512",
                SpinCount = spinCount,
                SaltValue = Convert.ToBase64String(salt),
                HashValue = Convert.ToBase64String(hash)
            };
            DocumentFormat.OpenXml.OpenXmlElement later = settings.Elements().FirstOrDefault(e => _LaterSettings.Contains(e.LocalName));
            if (later != null)
                settings.InsertBefore(protection, later);
            else
                settings.Append(protection);
        }
    }
}

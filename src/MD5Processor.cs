namespace MWLLLauncher
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Produces MD5 hashes of strings.
    /// </summary>
    public static class MD5Processor
    {
        /// <summary>
        /// Gets the MD5 hash of a string's UTF-8 bytes.
        /// </summary>
        /// <param name="Input">String to hash</param>
        /// <returns>Hash as hexadecimal text</returns>
        public static string GetStringMD5Hash(string Input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Input)));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

public static class sEncryption
{
    private static byte[] RIJNDAEL_KEY = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    private static byte[] RIJNDAEL_IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    #region Digests
    /// <summary>
    /// Returns an SHA-256 hash of a string. It is fast and unsalted, so password digests take
    /// SaltedHash instead.
    /// </summary>
	public static byte[] Hash(this string text)
	{
		byte[] bytes = Encoding.Unicode.GetBytes(text);
		SHA256CryptoServiceProvider ShaHasher = new SHA256CryptoServiceProvider();
		byte[] hashBytes;
		using(MemoryStream memoryStream = new MemoryStream(bytes))
        {
            hashBytes = ShaHasher.ComputeHash(memoryStream);
        }
        return hashBytes;
	} 

    /// <summary>
    /// Returns a password digest: a new random 16-byte salt followed by 32 bytes of PBKDF2
    /// (SHA-256, 100000 rounds) of the text with that salt. SaltedHash(text, salt) with the first
    /// 16 bytes of a stored digest gives that digest again for the same text.
    /// </summary>
	public static byte[] SaltedHash(this string text)
	{
		byte[] salt = new byte[16];
		using (RandomNumberGenerator random = RandomNumberGenerator.Create())
        {
            random.GetBytes(salt);
        }
        return SaltedHash(text, salt);
	}

	public static byte[] SaltedHash(this string text, byte[] salt)
	{
		using (Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(text, salt, 100000, HashAlgorithmName.SHA256))
        {
            return salt.Concat(deriveBytes.GetBytes(32)).ToArray();
        }
	}
    #endregion


    #region Encrypt
    public static string Encrypt(this string input)
    {
        string output = "";
        if (input == null || input == "") return output;
        output = Encrypt(Encoding.Unicode.GetBytes(input));
        return output;
    }

    public static string Encrypt(this byte[] input)
    {
        string output = "";
        if (input == null || input.Length == 0) return output;
        output = Encrypt(input, RIJNDAEL_KEY, RIJNDAEL_IV);
        return output;
    }

    public static string Encrypt(byte[] input, byte[] Key, byte[] IV)
    {
        // Create a MemoryStream.
        using (var mStream = new MemoryStream())
        {
            RijndaelManaged myRijndael = new RijndaelManaged();
            myRijndael.KeySize = 128;
            // Create a CryptoStream using the MemoryStream 
            // and the passed key and initialization vector (IV).
            using (CryptoStream cStream = new CryptoStream(mStream,myRijndael.CreateEncryptor(Key, IV),CryptoStreamMode.Write))
            {
                // Write the byte array to the crypto stream and flush it.
                cStream.Write(input, 0, input.Length);
            }
            // Get an array of bytes from the 
            // MemoryStream that holds the 
            // encrypted data.
            // Return the encrypted buffer.
            return Convert.ToBase64String(mStream.ToArray());
        }
    }
    #endregion

    #region Decrypt
    public static string Decrypt(this string base64String)
    {
        try
        {
            var bytes = Convert.FromBase64String(base64String);
            string output = Decrypt(bytes, RIJNDAEL_KEY, RIJNDAEL_IV);
            return output;
        }
        catch
        {
            return "";
        }
    }
    public static byte[] DecryptToByteArray(this string base64String)
    {
        try
        {
            var bytes = Convert.FromBase64String(base64String);
            return bytes.DecryptToByteArray(RIJNDAEL_KEY, RIJNDAEL_IV);
        }
        catch
        {
            return null;
        }
    }
    public static byte[] DecryptToByteArray(this byte[] bytes, byte[] key, byte[] IV)
    {
        try
        {
            using (var mStream = new MemoryStream())
            {
                RijndaelManaged myRijndael = new RijndaelManaged();

                using (CryptoStream cStream = new CryptoStream(mStream, myRijndael.CreateDecryptor(key, IV), CryptoStreamMode.Write))
                {
                    cStream.Write(bytes, 0, bytes.Length);
                }
                return mStream.ToArray();
            }
        }
        catch
        {
            return null;
        }
    }

    public static string Decrypt(byte[] bytes, byte[] key, byte[] IV)
    {
        try
        {
            byte[] output = DecryptToByteArray(bytes, key, IV);
            return Encoding.Unicode.GetString(output);
        }
        catch
        {
            return "";
        }
    }
    #endregion



    #region Conversions
    public static string HexString(this byte[] bytes)
    {
        var sb = bytes.Aggregate(new StringBuilder(), (x, y) => x.AppendFormat("{0} ", y.ToString("X2")));
        return sb.ToString().Trim();
    }
    #endregion
}

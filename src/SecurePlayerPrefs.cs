/*
 * Stores strings in PlayerPrefs under the MD5 hash of their key, with the value encrypted by
 * DESEncryption using a password. Readers must pass the same password that was used for writing.
 * HasKey hashes the key the same way, so it only finds entries written through this class.
 */
using System.Security.Cryptography;
using UnityEngine;
using System.Text;

public static class SecurePlayerPrefs
{
    internal readonly static string passwordDefault = "YOUR_PASSWORD_HERE";

    public static void SetString(string key, string value, string password)
    {
        DESEncryption encryption = new DESEncryption();

        string hashedKey = GenerateMD5(key);

        string encryptedValue = encryption.Encrypt(value, password);
        PlayerPrefs.SetString(hashedKey, encryptedValue);
    }

    public static string GetString(string key, string password)
    {
        string hashedKey = GenerateMD5(key);

        // A missing entry gives an empty string rather than an error.
        if (!PlayerPrefs.HasKey(hashedKey))
        {
            return string.Empty;
        }

        DESEncryption encryption = new DESEncryption();

        string encryptedValue = PlayerPrefs.GetString(hashedKey);

        string decryptedValue;

        encryption.TryDecrypt(encryptedValue, password, out decryptedValue);

        return decryptedValue;
    }

    public static string GetString(string key, string defaultValue, string password)
    {
        if (HasKey(key))
        {
            string result = SecurePlayerPrefs.GetString(key, password);
            
            return result;
        }

        return defaultValue;
    }

    public static bool HasKey(string key)
    {
        string hashedKey = GenerateMD5(key);

        return PlayerPrefs.HasKey(hashedKey);
    }

    private static string GenerateMD5(string text)
    {
        MD5 md5 = MD5.Create();
        byte[] byte_text = Encoding.UTF8.GetBytes(text);
        byte[] byte_hash = md5.ComputeHash(byte_text);

        StringBuilder result = new StringBuilder();

        for (int i = 0; i < byte_hash.Length; i++)
        {
            // Each hash byte becomes two uppercase hex digits, so every hashed key is 32
            // characters long.
            result.Append(byte_hash[i].ToString("X2"));
        }

        return result.ToString();
    }
}

using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// DES with a key and IV made from the MD5 of the password; the cipher text is Base64, so
/// PlayerPrefs can store it as a string.
/// </summary>
public class DESEncryption : IEncryption
{
    public string Encrypt(string plainText, string password)
    {
        using (DES des = CreateDes(password))
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(des.EncryptCbc(plain, des.IV));
        }
    }

    /// <summary>
    /// False for a wrong password or damaged text, with plainText null.
    /// </summary>
    public bool TryDecrypt(string cipherText, string password, out string plainText)
    {
        plainText = null;
        try
        {
            using (DES des = CreateDes(password))
            {
                byte[] plain = des.DecryptCbc(Convert.FromBase64String(cipherText), des.IV);
                plainText = new UTF8Encoding(false, true).GetString(plain);
                return true;
            }
        }
        catch (Exception e) when (e is CryptographicException || e is FormatException || e is ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Lower-case hex MD5 of the UTF-8 bytes of the text.
    /// </summary>
    public static string Md5Sum(string text)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    private static DES CreateDes(string password)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(password));
        DES des = DES.Create();
        des.Key = hash[..8];
        des.IV = hash[8..];
        return des;
    }
}

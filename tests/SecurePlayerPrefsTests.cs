/*
 * Checks the encrypted prefs wrapper and the DES helper: values are stored under a key other than
 * the plain one and read back with the same password. A wrong password or text that isn't Base64
 * fails, a default applies only to an absent key, and Md5Sum returns a lowercase hex digest.
 */
using UnityEngine;
using Xunit;

public class SecurePlayerPrefsTests
{
    public SecurePlayerPrefsTests()
    {
        // Reloading with null gives each test empty prefs.
        PlayerPrefs.Load(null);
    }

    [Fact]
    public void ValueIsStoredEncryptedAndReadBack()
    {
        SecurePlayerPrefs.SetString("RegUserName", "Anna", "secret");

        // The plain key is absent, so the value is not kept under its own name.
        Assert.False(PlayerPrefs.HasKey("RegUserName"));
        Assert.Equal("Anna", SecurePlayerPrefs.GetString("RegUserName", "secret"));
    }

    [Fact]
    public void WrongPasswordOrDamagedTextFails()
    {
        var des = new DESEncryption();
        string cipher = des.Encrypt("12345", "secret");

        Assert.False(des.TryDecrypt(cipher, "other", out string wrong));
        Assert.Null(wrong);
        Assert.False(des.TryDecrypt("not base64!", "secret", out _));
        SecurePlayerPrefs.SetString("InternalUserId", "12345", "secret");
        Assert.NotEqual("12345", SecurePlayerPrefs.GetString("InternalUserId", "other"));
    }

    [Fact]
    public void DefaultOnlyWhenTheKeyIsAbsent()
    {
        Assert.Equal("fallback", SecurePlayerPrefs.GetString("GamesWon", "fallback", "secret"));
        Assert.Equal(string.Empty, SecurePlayerPrefs.GetString("GamesWon", "secret"));
        SecurePlayerPrefs.SetString("GamesWon", "", "secret");
        Assert.Equal("", SecurePlayerPrefs.GetString("GamesWon", "fallback", "secret"));
    }

    [Fact]
    public void Md5SumIsTheHexDigest()
    {
        Assert.Equal("5d41402abc4b2a76b9719d911017c592", DESEncryption.Md5Sum("hello"));
    }
}

using System;
using System.Text;
using UnityEngine;

/// <summary>
/// PlayerPrefs strings kept in an encoded form with a checksum, for values the player should not
/// edit by hand (the store receipts ProductsManager keeps until the server accepts them). A value
/// whose checksum no longer matches reads as empty.
/// </summary>
public static class EncryptedPlayerPrefs
{
	private const char SEPARATOR = ':';

	public static void SetString(string key, string value)
	{
		string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
		PlayerPrefs.SetString(key, encoded + SEPARATOR + Checksum(key, encoded));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// The stored value, or "" when there is none or it was changed outside this class.
	/// </summary>
	public static string GetString(string key)
	{
		string stored = PlayerPrefs.GetString(key, string.Empty);
		int separator = stored.LastIndexOf(SEPARATOR);
		if (separator < 0)
		{
			return string.Empty;
		}
		string encoded = stored.Substring(0, separator);
		if (stored.Substring(separator + 1) != Checksum(key, encoded))
		{
			return string.Empty;
		}
		try
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
		}
		catch (FormatException)
		{
			return string.Empty;
		}
	}

	private static string Checksum(string key, string encoded)
	{
		return BELNEZA.Keystone.Utils.MD5Hash(key + SEPARATOR + encoded);
	}
}

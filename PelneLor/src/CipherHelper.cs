using System;
using System.IO;
using System.Security.Cryptography;

internal class CipherHelper
{
	private static object iv;

	private static object key;

	private static object instance;

	private string Unchecked
	{
		get
		{
			return SelectionHolder.Invoke(ImportHolder.Invoke(0, ImportHolder.Archive), null, SelectionHolder.Single);
		}
	}

	private string Checked => SelectionHolder.Invoke(ImportHolder.Invoke(26, ImportHolder.Archive), null, SelectionHolder.Single);

	internal static string EncryptText(object value, byte[] keyBytes = null)
	{
		if (ThemeHolder.Invoke((string)value, ThemeHolder.Dark))
		{
			return string.Empty;
		}
		byte[] array = CodeHolder.Invoke(QuotaHolder.Invoke(QuotaHolder.Soft), (string)value, CodeHolder.Sequence);
		SymmetricAlgorithm algorithm = SpanHolder.Invoke(SpanHolder.Window);
		try
		{
			MemoryStream memoryStream = new MemoryStream();
			try
			{
				byte[] rgbKey = (byte[])(keyBytes ?? key);
				CryptoStream cryptoStream = new CryptoStream(memoryStream, CursorHolder.Invoke(algorithm, rgbKey, (byte[])iv, CursorHolder.Forward), CryptoStreamMode.Write);
				BannerHolder.Invoke(cryptoStream, array, 0, array.Length, BannerHolder.Message);
				NoticeHolder.Invoke(cryptoStream, NoticeHolder.First);
				return SocketHolder.Invoke(RecordHolder.Invoke(memoryStream, RecordHolder.Draft), SocketHolder.Connection);
			}
			finally
			{
				if (memoryStream != null)
				{
					NoticeHolder.Invoke(memoryStream, NoticeHolder.Second);
				}
			}
		}
		finally
		{
			if (algorithm != null)
			{
				NoticeHolder.Invoke(algorithm, NoticeHolder.Second);
			}
		}
	}

	internal static byte[] EncryptBytes(object value, byte[] keyBytes = null)
	{
		if (value == null)
		{
			return null;
		}
		if (((Array)value).Length == 0)
		{
			return null;
		}
		byte[] result;
		SymmetricAlgorithm algorithm = SpanHolder.Invoke(SpanHolder.Window);
		try
		{
			MemoryStream memoryStream = new MemoryStream();
			try
			{
				byte[] rgbKey = (byte[])(keyBytes ?? key);
				CryptoStream cryptoStream = new CryptoStream(memoryStream, CursorHolder.Invoke(algorithm, rgbKey, (byte[])iv, CursorHolder.Forward), CryptoStreamMode.Write);
				BannerHolder.Invoke(cryptoStream, (byte[])value, 0, ((Array)value).Length, BannerHolder.Message);
				NoticeHolder.Invoke(cryptoStream, NoticeHolder.First);
				result = RecordHolder.Invoke(memoryStream, RecordHolder.Draft);
			}
			finally
			{
				if (memoryStream != null)
				{
					NoticeHolder.Invoke(memoryStream, NoticeHolder.Second);
				}
			}
		}
		finally
		{
			if (algorithm != null)
			{
				NoticeHolder.Invoke(algorithm, NoticeHolder.Second);
			}
		}
		return result;
	}

	internal static string DecryptText(object value, byte[] keyBytes = null)
	{
		if (ThemeHolder.Invoke((string)value, ThemeHolder.Dark))
		{
			return string.Empty;
		}
		byte[] array = CanvasHolder.Invoke((string)value, CanvasHolder.Surface);
		string result;
		MemoryStream memoryStream = new MemoryStream();
		try
		{
			SymmetricAlgorithm algorithm = SpanHolder.Invoke(SpanHolder.Window);
			try
			{
				byte[] rgbKey = (byte[])(keyBytes ?? key);
				CryptoStream cryptoStream = new CryptoStream(memoryStream, CursorHolder.Invoke(algorithm, rgbKey, (byte[])iv, CursorHolder.Backward), CryptoStreamMode.Write);
				BannerHolder.Invoke(cryptoStream, array, 0, array.Length, BannerHolder.Message);
				NoticeHolder.Invoke(cryptoStream, NoticeHolder.First);
			}
			finally
			{
				if (algorithm != null)
				{
					NoticeHolder.Invoke(algorithm, NoticeHolder.Second);
				}
			}
			result = LocaleHolder.Invoke(QuotaHolder.Invoke(QuotaHolder.Soft), RecordHolder.Invoke(memoryStream, RecordHolder.Draft), LocaleHolder.English);
		}
		finally
		{
			if (memoryStream != null)
			{
				NoticeHolder.Invoke(memoryStream, NoticeHolder.Second);
			}
		}
		return result;
	}

	internal static byte[] EncryptBytesOrEmpty(object value, byte[] keyBytes = null)
	{
		if (value == null)
		{
			return null;
		}
		if (((Array)value).Length == 0)
		{
			return null;
		}
		byte[] result;
		MemoryStream memoryStream = new MemoryStream();
		try
		{
			SymmetricAlgorithm algorithm = SpanHolder.Invoke(SpanHolder.Window);
			try
			{
				byte[] rgbKey = (byte[])(keyBytes ?? key);
				CryptoStream cryptoStream = new CryptoStream(memoryStream, CursorHolder.Invoke(algorithm, rgbKey, (byte[])iv, CursorHolder.Backward), CryptoStreamMode.Write);
				BannerHolder.Invoke(cryptoStream, (byte[])value, 0, ((Array)value).Length, BannerHolder.Message);
				NoticeHolder.Invoke(cryptoStream, NoticeHolder.First);
			}
			finally
			{
				if (algorithm != null)
				{
					NoticeHolder.Invoke(algorithm, NoticeHolder.Second);
				}
			}
			result = RecordHolder.Invoke(memoryStream, RecordHolder.Draft);
		}
		finally
		{
			if (memoryStream != null)
			{
				NoticeHolder.Invoke(memoryStream, NoticeHolder.Second);
			}
		}
		return result;
	}

	public CipherHelper()
	{
		CredentialHolder.Invoke(CredentialHolder.Login);
	}

	static CipherHelper()
	{
		CredentialHolder.Invoke(CredentialHolder.Login);
		iv = CodeHolder.Invoke(QuotaHolder.Invoke(QuotaHolder.Hard), ImportHolder.Invoke(46, ImportHolder.Archive), CodeHolder.Sequence);
		key = CodeHolder.Invoke(QuotaHolder.Invoke(QuotaHolder.Hard), ImportHolder.Invoke(82, ImportHolder.Archive), CodeHolder.Sequence);
	}

	internal static bool IsInstanceNull()
	{
		return instance == null;
	}

	internal static CipherHelper GetInstance()
	{
		return (CipherHelper)instance;
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RalsaRo.Util
{
	/// <summary>
	/// Hash helpers that return base64 or hex text. Every overload except CalculateMD5HexString and
	/// CalculateFromFilesAndPaths returns null for null input.
	/// </summary>
	public class MD5Tool
	{
		// Transforms the standard base64 to a modified version which works as
		// part of url, that is no +,/,= in the url
		private static string UrlTransform(string hash)
		{
			// MD5 gives 16 bytes, which is 24 base64 chars ending in "==", so the URL form is 22
			// chars. SHA-256 gives 44 chars with one "=", which leaves 43.
			return hash.Replace('+', '-').Replace('/', '_').Replace("=", "");
		}

		public static string UrlSafe(string data)
		{
			if (data == null)
			{
				return null;
			}
			return UrlTransform(Calculate(data));
		}

		public static string UrlSafe(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return UrlTransform(Calculate(data));
		}

		public static string Calculate(string data)
		{
			if (data == null)
			{
				return null;
			}
			// Text is hashed as UTF-16 bytes, so the result differs from hashing the same text as
			// UTF-8 or ASCII.
			return Calculate(Encoding.Unicode.GetBytes(data));
		}

		public static string Calculate(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			return Convert.ToBase64String(md5.ComputeHash(data));
		}

		/// <summary>
		/// Calculates the MD5 of the given string and returns the result as a hex string
		/// </summary>
		public static string CalculateMD5HexString(string data)
		{
			using (MD5 md5Hash = MD5.Create())
			{
				// This hashes ASCII bytes, so the result differs from Calculate(string) for the
				// same text. Null data throws here instead of returning null.
				var bytes = Encoding.ASCII.GetBytes(data);
				// Convert the input string to a byte array and compute the hash.
				byte[] hash = md5Hash.ComputeHash(bytes);

				// Create a new Stringbuilder to collect the bytes
				// and create a string.
				StringBuilder sBuilder = new StringBuilder();

				// Loop through each byte of the hashed data 
				// and format each one as a hexadecimal string.
				for (int i = 0; i < hash.Length; i++)
				{
					sBuilder.Append(hash[i].ToString("x2"));
				}

				// Return the hexadecimal string.
				return sBuilder.ToString();
			}
		}

		public static string UrlSafeSHA256(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return UrlTransform(CalculateSHA256(data));
		}

		public static string CalculateSHA256(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
			return Convert.ToBase64String(sha256.ComputeHash(data));
		}

		public static string UrlSafeSHA256(Stream stream)
		{
			if (stream == null)
			{
				return null;
			}
			return UrlTransform(CalculateSHA256(stream));
		}

		public static string CalculateSHA256(Stream stream)
		{
			if (stream == null)
			{
				return null;
			}
			SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
			return Convert.ToBase64String(sha256.ComputeHash(stream));
		}

		/// <summary>
		/// Creates a guid then converts it to a string. Removes all '-' and '_'.
		/// </summary>
		/// <returns></returns>
		public static string UrlSafeGuid()
		{
			// The guid bytes are hashed, not encoded. Stripping '-' and '_' leaves only letters
			// and digits, so the length varies up to 22.
			return UrlSafe(Guid.NewGuid().ToByteArray()).Replace("-", "").Replace("_", "");
		}

		public static string CalculateFromFilesAndPaths(IEnumerable<string> filePaths)
		{
			// Sorting makes the hash independent of input order.
			filePaths = filePaths.OrderBy(f => f).ToList();
			MD5 md5 = MD5.Create();
			int n = filePaths.Count();
			int i = 0;
			foreach (var f in filePaths)
			{
				string path = f;
				// Each lowercased path goes in before its file's bytes. Renaming a file or moving
				// content between files changes the hash, but a case-only path change does not.
				byte[] buffer = Encoding.UTF8.GetBytes(path.ToLower());
				md5.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
				var fileData = File.ReadAllBytes(f);
				// The last file's bytes close the hash, and md5.Hash is only available after
				// TransformFinalBlock.
				if (i == n - 1)
				{
					md5.TransformFinalBlock(fileData, 0, fileData.Length);
				}
				else
				{
					md5.TransformBlock(fileData, 0, fileData.Length, fileData, 0);
				}
				i++;
			}
			// With no paths the loop never finalizes, so an empty block does, giving the MD5 of
			// zero bytes.
			if (n == 0)
			{
				md5.TransformFinalBlock(new byte[0], 0, 0);
			}
			return Convert.ToBase64String(md5.Hash);

		}
	}
}

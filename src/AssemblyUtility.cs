/*
 * Caches three facts about the entry assembly's file: its location, the lowercase hex MD5 of its
 * bytes and its length in bytes. The hash and the size both read the file at the cached location.
 */
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace LicenseManager
{
	internal class AssemblyUtility
	{
		public static string GetAssemblyPath()
		{
			if (assemblyPath != null)
			{
				return assemblyPath;
			}
			assemblyPath = Assembly.GetEntryAssembly().Location;
			return assemblyPath;
		}

		public static string GetAssemblyHash()
		{
			if (assemblyHash != null)
			{
				return assemblyHash;
			}
			byte[] hash;
			using (MD5 md5 = MD5.Create())
			using (FileStream fileStream = File.OpenRead(AssemblyUtility.GetAssemblyPath()))
			{
				hash = md5.ComputeHash(fileStream);
			}
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				// The x2 format gives two lowercase hex digits per byte, so the 16-byte MD5
				// becomes a 32-character string; for example, a byte of 10 becomes 0a.
				stringBuilder.Append(hash[i].ToString("x2"));
			}
			assemblyHash = stringBuilder.ToString();
			return assemblyHash;
		}

		public static long GetAssemblySize()
		{
			// -1 marks the size as not yet read, so any real length, including 0, is cached.
			if (AssemblyUtility.assemblySize >= 0L)
			{
				return AssemblyUtility.assemblySize;
			}
			AssemblyUtility.assemblySize = new FileInfo(AssemblyUtility.GetAssemblyPath()).Length;
			return AssemblyUtility.assemblySize;
		}

		private static long assemblySize = -1L;

		private static string assemblyPath;

		private static string assemblyHash;
	}
}

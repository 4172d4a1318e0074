/*
 * Keeps proxy settings, a client GUID and any other lines in a text file with one setting per
 * line, each a tag such as <ProxyPort> followed directly by its value. The constructor loads the
 * file at once. Load calls Save when the file is missing or holds no GUID, and Save creates the
 * GUID before it writes, so the GUID is set after construction even if the file cannot be written.
 * Only the proxy password is transformed: it is Rijndael-encrypted and Base64-encoded on save, and
 * decrypted on load. GetProxy turns the loaded fields into an IWebProxy for callers.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace LicenseManager
{
	public class InternetInfos
	{
		public InternetInfos(string filename)
		{
			this.path = filename;
			this.Load();
		}

		public void Load()
		{
			bool rewrite = true;
			if (File.Exists(this.path))
			{
				StreamReader streamReader = null;
				try
				{
					streamReader = new StreamReader(this.path, Encoding.UTF8);
					// Line collects every non-empty line without a known tag, each followed by a
					// newline, so that Save can write these lines back. It starts as null, and
					// string += treats null as empty.
					this.Line = null;
					while (streamReader.Peek() >= 0)
					{
						string line = streamReader.ReadLine();
						if (!string.IsNullOrEmpty(line))
						{
							if (line.StartsWith("<IsProxy>"))
							{
								// Only the exact text true counts; any other value, including
								// True, reads as false.
								this.IsProxy = this.GetVal(line, "<IsProxy>") == "true";
							}
							else if (line.StartsWith("<ProxyType>"))
							{
								this.ProxyType = this.GetVal(line, "<ProxyType>");
							}
							else if (line.StartsWith("<ProxyAddress>"))
							{
								this.ProxyAddress = this.GetVal(line, "<ProxyAddress>");
							}
							else if (line.StartsWith("<ProxyPort>"))
							{
								this.ProxyPort = this.GetVal(line, "<ProxyPort>");
							}
							else if (line.StartsWith("<ProxyUserName>"))
							{
								this.ProxyUserName = this.GetVal(line, "<ProxyUserName>");
							}
							else if (line.StartsWith("<ProxyUserPswd>"))
							{
								// A stored value that is not valid Base64 or does not decrypt
								// throws here, so the lines after it are never read.
								this.ProxyUserPswd = this.CodeLock(this.GetVal(line, "<ProxyUserPswd>"), false);
							}
							else if (line.StartsWith("<ProxyScript>"))
							{
								this.ProxyScript = this.GetVal(line, "<ProxyScript>");
							}
							else if (line.StartsWith("<GUID>"))
							{
								this.GUID = this.GetVal(line, "<GUID>");
							}
							else
							{
								this.Line += line + "\n";
							}
						}
					}
					streamReader.Close();
					streamReader = null;
					// If the read throws, rewrite keeps its value of true, so the file is saved
					// again from whatever fields were already read.
					rewrite = string.IsNullOrEmpty(this.GUID);
				}
				catch (Exception)
				{
					streamReader?.Dispose();
				}
				if (!rewrite)
				{
					return;
				}
			}
			this.Save();
		}

		public void Save()
		{
			try
			{
				if (string.IsNullOrEmpty(this.GUID))
				{
					// The N format gives 32 hex digits with no hyphens.
					this.GUID = Guid.NewGuid().ToString("N");
				}
				// The false argument overwrites the file instead of appending to it.
				StreamWriter streamWriter = new StreamWriter(this.path, false, Encoding.UTF8);
				streamWriter.WriteLine("<IsProxy>" + (this.IsProxy ? "true" : "false"));
				streamWriter.WriteLine("<ProxyType>" + this.ProxyType);
				streamWriter.WriteLine("<ProxyAddress>" + this.ProxyAddress);
				streamWriter.WriteLine("<ProxyPort>" + this.ProxyPort);
				streamWriter.WriteLine("<ProxyUserName>" + this.ProxyUserName);
				// The password is encrypted again, into the same Base64 form that Load decrypts.
				streamWriter.WriteLine("<ProxyUserPswd>" + this.CodeLock(this.ProxyUserPswd, true));
				streamWriter.WriteLine("<ProxyScript>" + this.ProxyScript);
				streamWriter.WriteLine("<GUID>" + this.GUID);
				// Line already ends in a newline, so WriteLine adds an empty line after it, and a
				// null Line writes just an empty line. Load skips empty lines, so these do not
				// build up over repeated saves.
				streamWriter.WriteLine(this.Line);
				streamWriter.Close();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// ProxyType selects the proxy: "0" uses the system proxy, "1" uses an explicit address
		/// with an optional port and credentials, and "2" uses the proxy that the automatic
		/// configuration script at ProxyScript chooses. Any other value, or IsProxy being false,
		/// returns null.
		/// </summary>
		public IWebProxy GetProxy()
		{
			IWebProxy result = null;
			if (this.IsProxy)
			{
				if (this.ProxyType == "0")
				{
					result = WebRequest.GetSystemWebProxy();
				}
				else if (this.ProxyType == "1")
				{
					if (!string.IsNullOrEmpty(this.ProxyAddress))
					{
						string address = this.ProxyAddress;
						if (!string.IsNullOrEmpty(this.ProxyPort))
						{
							// For example, host h with port 8080 gives the address h:8080; with an
							// empty port, only the host is used.
							address += ":" + this.ProxyPort;
						}
						result = new WebProxy(address);
						if (!string.IsNullOrEmpty(this.ProxyUserName))
						{
							// Credentials are attached only when a user name is set, and the
							// password may be empty.
							result.Credentials = new NetworkCredential(this.ProxyUserName, this.ProxyUserPswd);
						}
					}
				}
				else if (this.ProxyType == "2")
				{
					result = new ScriptWebProxy(this.ProxyScript);
				}
			}
			return result;
		}

		private string GetVal(string line, string key)
		{
			// Returns everything after the tag, with no trimming, so <ProxyPort>8080 gives 8080
			// and a bare tag gives an empty string.
			return line.Substring(key.Length);
		}

		private string CodeLock(string str, bool enc)
		{
			// Null or empty input gives empty text in both directions, so an unset password is
			// saved as an empty <ProxyUserPswd> line and loads back as empty.
			if (string.IsNullOrEmpty(str))
			{
				return "";
			}
			byte[] salt = Encoding.UTF8.GetBytes("PLACEHOLDER_SALT");
			Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes("PLACEHOLDER_PASSWORD", salt);
			deriveBytes.IterationCount = 1000;
			RijndaelManaged rijndael = new RijndaelManaged();
			// The key and the IV come from one derived byte stream, in this order. With the
			// default sizes, the first 32 bytes form the key and the next 16 form the IV, so
			// swapping these two calls would stop older saved passwords from decrypting.
			rijndael.Key = deriveBytes.GetBytes(rijndael.KeySize / 8);
			rijndael.IV = deriveBytes.GetBytes(rijndael.BlockSize / 8);
			byte[] input;
			ICryptoTransform cryptoTransform;
			if (enc)
			{
				input = Encoding.UTF8.GetBytes(str);
				cryptoTransform = rijndael.CreateEncryptor();
			}
			else
			{
				input = Convert.FromBase64String(str);
				cryptoTransform = rijndael.CreateDecryptor();
			}
			byte[] output = cryptoTransform.TransformFinalBlock(input, 0, input.Length);
			// Encryption returns Base64 text and decryption returns UTF-8 text, which mirrors the
			// input handling above.
			return enc ? Convert.ToBase64String(output) : Encoding.UTF8.GetString(output);
		}

		private string path;

		public bool IsProxy;

		public string ProxyType;

		public string ProxyAddress;

		public string ProxyPort;

		public string ProxyUserName;

		public string ProxyUserPswd;

		public string ProxyScript;

		public string GUID;

		public string Line;
	}
}

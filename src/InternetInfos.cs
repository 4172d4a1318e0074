using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace LicenseManager
{
	/// <summary>
	/// Reads and writes a line-based file in which each line starts with a tag. Lines without a
	/// recognised tag are kept in Line and written back on save.
	/// </summary>
	public class InternetInfos
	{
		public InternetInfos(string filename)
		{
			this.path = filename;
			this.Load();
		}

		public void Load()
		{
			// The file is rewritten when it is missing, when it cannot be read, or when it has no
			// GUID. Saving creates a GUID, so after construction the object has one unless Save
			// fails.
			bool flag = true;
			if (File.Exists(this.path))
			{
				StreamReader streamReader = null;
				try
				{
					streamReader = new StreamReader(this.path, Encoding.UTF8);
					this.Line = null;
					while (streamReader.Peek() >= 0)
					{
						string text = streamReader.ReadLine();
						if (!string.IsNullOrEmpty(text))
						{
							if (text.StartsWith("<IsProxy>"))
							{
								this.IsProxy = this.GetVal(text, "<IsProxy>") == "true";
							}
							else if (text.StartsWith("<ProxyType>"))
							{
								this.ProxyType = this.GetVal(text, "<ProxyType>");
							}
							else if (text.StartsWith("<ProxyAddress>"))
							{
								this.ProxyAddress = this.GetVal(text, "<ProxyAddress>");
							}
							else if (text.StartsWith("<ProxyPort>"))
							{
								this.ProxyPort = this.GetVal(text, "<ProxyPort>");
							}
							else if (text.StartsWith("<ProxyUserName>"))
							{
								this.ProxyUserName = this.GetVal(text, "<ProxyUserName>");
							}
							else if (text.StartsWith("<ProxyUserPswd>"))
							{
								// The password is stored as Base64 AES ciphertext. A corrupt value
								// throws here, which ends the read and triggers a rewrite.
								this.ProxyUserPswd = this.CodeLock(this.GetVal(text, "<ProxyUserPswd>"), false);
							}
							else if (text.StartsWith("<ProxyScript>"))
							{
								this.ProxyScript = this.GetVal(text, "<ProxyScript>");
							}
							else if (text.StartsWith("<GUID>"))
							{
								this.GUID = this.GetVal(text, "<GUID>");
							}
							else
							{
								this.Line += text + "\n";
							}
						}
					}
					streamReader.Close();
					streamReader?.Dispose();
					streamReader = null;
					// If the read throws, flag keeps its value of true, so the file is saved again
					// from whatever fields were already read.
					flag = string.IsNullOrEmpty(this.GUID);
				}
				catch (Exception ex)
				{
					string message = ex.Message;
					streamReader?.Dispose();
				}
				if (!flag)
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
					Guid guid = Guid.NewGuid();
					this.GUID = guid.ToString("N");
				}
				StreamWriter streamWriter = new StreamWriter(this.path, false, Encoding.UTF8);
				string text = this.IsProxy ? "true" : "false";
				streamWriter.WriteLine("<IsProxy>" + text);
				streamWriter.WriteLine("<ProxyType>" + this.ProxyType);
				streamWriter.WriteLine("<ProxyAddress>" + this.ProxyAddress);
				streamWriter.WriteLine("<ProxyPort>" + this.ProxyPort);
				streamWriter.WriteLine("<ProxyUserName>" + this.ProxyUserName);
				streamWriter.WriteLine("<ProxyUserPswd>" + this.CodeLock(this.ProxyUserPswd, true));
				streamWriter.WriteLine("<ProxyScript>" + this.ProxyScript);
				streamWriter.WriteLine("<GUID>" + this.GUID);
				// Line already ends with "\n", so an extra blank line is written. Load skips empty
				// lines when reading back.
				streamWriter.WriteLine(this.Line);
				streamWriter.Close();
				streamWriter?.Dispose();
				streamWriter = null;
			}
			catch (Exception ex)
			{
				string message = ex.Message;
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
						string text = this.ProxyAddress;
						if (!string.IsNullOrEmpty(this.ProxyPort))
						{
							// For example, an address of "proxy" and a port of "8080" give
							// "proxy:8080".
							text += ":" + this.ProxyPort;
						}
						result = new WebProxy(text);
						if (!string.IsNullOrEmpty(this.ProxyUserName))
						{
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
			return line.Substring(key.Length);
		}

		/// <summary>
		/// The key and IV come from PBKDF2 with 1000 iterations and default AES sizes, a 32-byte
		/// key and a 16-byte IV, so the same input always encrypts the same way. An empty input
		/// returns "" in both directions.
		/// </summary>
		private string CodeLock(string str, bool enc)
		{
			if (string.IsNullOrEmpty(str))
			{
				return "";
			}
			byte[] bytes = UTF8Encoding.UTF8.GetBytes("PLACEHOLDER_SALT");
			Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes("PLACEHOLDER_PASSWORD", bytes);
			rfc2898DeriveBytes.IterationCount = 1000;
			RijndaelManaged rijndaelManaged = new RijndaelManaged();
			rijndaelManaged.Key = rfc2898DeriveBytes.GetBytes(rijndaelManaged.KeySize / 8);
			rijndaelManaged.IV = rfc2898DeriveBytes.GetBytes(rijndaelManaged.BlockSize / 8);
			byte[] bytes2;
			ICryptoTransform cryptoTransform;
			if (enc)
			{
				bytes2 = UTF8Encoding.UTF8.GetBytes(str);
				cryptoTransform = rijndaelManaged.CreateEncryptor();
			}
			else
			{
				bytes2 = Convert.FromBase64String(str);
				cryptoTransform = rijndaelManaged.CreateDecryptor();
			}
			byte[] array = cryptoTransform.TransformFinalBlock(bytes2, 0, bytes2.Length);
			return enc ? Convert.ToBase64String(array) : UTF8Encoding.UTF8.GetString(array);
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

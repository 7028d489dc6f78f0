/*
 * Serializes a derived type to an XML file and reads it back, returning null instead of throwing
 * when the file is missing or unreadable. When the derived type's Crypt is true, the serialized
 * bytes are AES-encrypted under the shared static key and prefixed with the IV. Reading asks a
 * fresh default instance for Crypt, so that answer must not depend on loaded data.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Common
{
	/// <summary>
	/// Reads and writes a class as an XML file; a class whose Crypt is true is kept encrypted on disk.
	/// </summary>
	public abstract class XmlParser<T> where T : XmlParser<T>, new()
	{
		private static readonly byte[] CryptKey = Encoding.ASCII.GetBytes("SearchHelperXmlP");

		[XmlIgnore]
		public virtual bool Crypt
		{
			get { return false; }
		}

		/// <summary>
		/// Reads the file; null when it is missing or unreadable.
		/// </summary>
		public static T TryFromXmlFile(string path)
		{
			try
			{
				if (!File.Exists(path))
				{
					return null;
				}

				byte[] data = File.ReadAllBytes(path);
				bool crypt = new T().Crypt;
				using (Stream stream = crypt ? Decrypt(data) : new MemoryStream(data))
				using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
				{
					return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
				}
			}
			catch
			{
				// Any failure, such as a wrong key, bad padding, too short a file or malformed
				// XML, yields null just like a missing file.
				return null;
			}
		}

		public void ToXmlFile(string path)
		{
			var stream = new MemoryStream();
			new XmlSerializer(typeof(T)).Serialize(stream, this);
			byte[] data = stream.ToArray();

			if (Crypt)
			{
				using (var aes = Aes.Create())
				{
					aes.Key = CryptKey;
					using (var output = new MemoryStream())
					{
						// The IV is written unencrypted ahead of the ciphertext so Decrypt can
						// recover it from the first block-size bytes, 16 for AES.
						output.Write(aes.IV, 0, aes.IV.Length);
						using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
						{
							crypto.Write(data, 0, data.Length);
						}
						data = output.ToArray();
					}
				}
			}

			File.WriteAllBytes(path, data);
		}

		private static Stream Decrypt(byte[] data)
		{
			using (var aes = Aes.Create())
			{
				byte[] iv = new byte[aes.BlockSize / 8];
				// Copies the leading IV bytes; the ciphertext starts right after them, at offset
				// iv.Length.
				System.Array.Copy(data, iv, iv.Length);
				aes.Key = CryptKey;
				aes.IV = iv;
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					return new MemoryStream(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
				}
			}
		}
	}
}

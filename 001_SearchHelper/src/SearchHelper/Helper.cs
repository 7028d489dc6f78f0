/*
 * Static helpers used by the finders: read one INI value through the Win32 GetPrivateProfileString
 * call, total file and folder sizes recursively, and convert between string dictionaries and JSON
 * text that can be wrapped as Base64 of its UTF-8 bytes. The size methods return 0 instead of
 * throwing when a path is missing or unreadable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Net.Json;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Windows;

namespace SearchHelper
{
	/// <summary>
	/// This class offers some basic sevices for the cleaner. Most of the methods are static.
	/// </summary>
	public static class Helper {

		/// <summary>
		/// Unicode entry point, so all strings are UTF-16. GetIniValue passes a preallocated string
		/// as lpReturnString and reads back the returned number of characters.
		/// </summary>
		[DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault,
			string lpReturnString, int nSize, string lpFilename);

		/// <summary>
		/// Reads a value from an Ini file.
		/// </summary>
		/// <param name="filename">The file to read from.</param>
		/// <param name="section">The section in which the value lies.</param>
		/// <param name="paramName">The key.</param>
		/// <returns>A string value</returns>
		public static string GetIniValue(string filename, string section, string paramName)
		{
			// The buffer is 255 characters. The return value is the count of characters copied, so
			// a missing key gives the "" default and a count of 0, which yields "". For example, a
			// 20-character value returns Substring(0, 20).
			string buffer = new string(' ', 255);
			int retSize = GetPrivateProfileString(section, paramName, "", buffer, 255, filename);
			return buffer.Substring(0, retSize);
		}

		/// <summary>
		/// Adds up file lengths recursively, skipping files and subfolders that throw. A failure
		/// listing dirInfo itself propagates, and GetSize(string) turns that into 0.
		/// </summary>
		public static long GetSize(DirectoryInfo dirInfo)
		{
			long size = 0;

			FileInfo[] files = dirInfo.GetFiles();
			foreach (FileInfo file in files)
			{
				try
				{
					size += file.Length;
				}
				catch { }
			}


			DirectoryInfo[] dirs = dirInfo.GetDirectories();
			foreach (DirectoryInfo dir in dirs)
			{
				try
				{
					size += GetSize(dir);
				}
				catch { }
			}

			return size;
		}

		public static long GetSize(String path)
		{
			if (path == null)
				return 0;

			// "a;b" is split and each part is sized recursively; an empty part matches neither
			// File.Exists nor Directory.Exists and counts 0.
			if (path.Contains(";"))
			{
				string[] paths = path.Split(new char[] { ';' });

				long size = 0;

				foreach (string pPath in paths)
					size += GetSize(pPath);

				return size;
			}

			try
			{
				if (File.Exists(path))
				{
					return (new FileInfo(path).Length);
				}
				else if (Directory.Exists(path))
				{
					return GetSize(new DirectoryInfo(path));
				}
				else
					return 0;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Each pair becomes a JSON string member. If serialization throws or yields nothing, "" is
		/// returned without Base64 even when convertToBase64 is true.
		/// </summary>
		public static string ConvertToJson(Dictionary<string, string> values, bool convertToBase64 = true)
		{
			JsonObjectCollection _collection = new JsonObjectCollection();

			foreach (KeyValuePair<string, string> _value in values)
			{
				_collection.Add(new JsonStringValue(_value.Key, _value.Value));
			}


			String json = String.Empty;

			try
			{
				json = _collection.ToString();
			}
			catch { }


			if (json == String.Empty)
				return json;

			if (!convertToBase64)
				return json;

			byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(json);

			return System.Convert.ToBase64String(plainTextBytes);
		}

		public static string ConvertToJsonArray(List<string> values, bool convertToBase64 = true)
		{
			// Each input string is parsed and cast to a JSON object, and the parsed objects are
			// collected into one JSON array.
			JsonArrayCollection _collection = new JsonArrayCollection();

			foreach (string value in values)
			{
				JsonTextParser parser = new JsonTextParser();
				_collection.Add((parser.Parse(value)) as JsonObjectCollection);
			}

			string json = _collection.ToString();

			if (!convertToBase64)
				return json;

			byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(json);

			return System.Convert.ToBase64String(plainTextBytes);
		}

		public static Dictionary<string, string> ConvertFromJson(string value, bool convertFromBase64 = true)
		{
			Dictionary<string, string> _outDict = new Dictionary<string, string>();

			// Reverses ConvertToJson. Each member's value is stored through ToString, so a
			// duplicate member name makes Dictionary.Add throw. If the parsed root is not a
			// List<JsonObject>, the result is an empty dictionary.
			string result = convertFromBase64 ? System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(value)) : value;

			JsonTextParser parser = new JsonTextParser();
			var pairs = parser.Parse(result).GetValue() as List<JsonObject>;

			if (pairs != null)
			{
				foreach (JsonObject obj in pairs)
				{
					_outDict.Add(obj.Name, obj.GetValue().ToString());
				}
			}

			return _outDict;
		}

		public static string ConvertFromJsonToString(string value)
		{
			// Always decodes Base64 first, then re-serializes the parsed JSON as plain text.
			string result = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(value));

			JsonTextParser parser = new JsonTextParser();
			return parser.Parse(result).ToString();
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Common;
using Xunit;

namespace SearchHelper.Tests
{
	public class ProgramDefinitionTests
	{
		static string NewTempFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "sh-programs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		static ProgramBase NewDefinitions(string path, string notIncluded)
		{
			var program = XmlProgram.Create("Firefox", "Cache|Cookies|", "The browser", new List<XmlPath>
			{
				XmlPath.Create(path, "*.tmp", true, new List<XmlNotIcludeFile> { XmlNotIcludeFile.Create(notIncluded, true, false) }, true, "")
			}, true, "firefox.exe", null);
			var definitions = new ProgramBase { Version = "1.0" };
			definitions.Sections.Add(XmlSection.Create("Browsers", new List<XmlProgram> { program }));
			definitions.Pictures.Add(new Picture { Programs = { new XmlPicture { Name = "Firefox", PictureByteArray = "AAEC" } } });
			return definitions;
		}

		[Fact]
		public void ProgramDefinitionsAreSavedEncryptedAndReadBackWithExpandedPaths()
		{
			string dir = NewTempFolder();
			string variable = "SH_PROGRAMS_" + Guid.NewGuid().ToString("N");
			Environment.SetEnvironmentVariable(variable, dir);
			try
			{
				string file = Path.Combine(dir, "definitions.xml");
				NewDefinitions("%" + variable + "%\\cache", "%" + variable + "%\\keep.tmp").ToXmlFile(file);

				Assert.DoesNotContain("CmpData", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
				Assert.Throws<XmlException>(() => new XmlDocument().Load(file));

				ProgramBase loaded = XmlParser<ProgramBase>.TryFromXmlFile(file);
				ProgramBase.XmlProgramStructure listed = Assert.Single(loaded.GetAllPrograms());
				Assert.Equal("Browsers", listed.SectionName);
				Assert.Equal("Firefox", listed.ProgramName);
				Assert.Equal(new[] { "Cache", "Cookies" }, listed.SplittedType);
				XmlPath path = Assert.Single(loaded.Sections[0].Programs[0].Paths);
				Assert.Equal(dir + "\\cache", path.Path);
				Assert.Equal(dir + "\\keep.tmp", Assert.Single(path.NotIncludeList).Path);
				Assert.Equal("AAEC", loaded.Pictures[0].Programs[0].PictureByteArray);
			}
			finally
			{
				Environment.SetEnvironmentVariable(variable, null);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void DefinitionsWithoutSectionsListNoPrograms()
		{
			Assert.Empty(new ProgramBase().GetAllPrograms());
		}

		[Fact]
		public void PathsStayAsWrittenWhenDontUseGetFullPathIsSet()
		{
			XmlProgram.DontUseGetFullPath = true;
			try
			{
				Assert.Equal("%TEMP%\\a", new XmlPath { Path = "%TEMP%\\a" }.Path);
				Assert.Equal("%TEMP%\\b", new XmlNotIcludeFile { Path = "%TEMP%\\b" }.Path);
			}
			finally
			{
				XmlProgram.DontUseGetFullPath = false;
			}
		}

		[Fact]
		public void MissingOrDamagedDefinitionsFileGivesNull()
		{
			string dir = NewTempFolder();
			try
			{
				Assert.Null(XmlParser<ProgramBase>.TryFromXmlFile(Path.Combine(dir, "missing.xml")));

				string cut = Path.Combine(dir, "cut.xml");
				NewDefinitions("c:\\cache", "c:\\keep.tmp").ToXmlFile(cut);
				byte[] saved = File.ReadAllBytes(cut);
				Array.Resize(ref saved, saved.Length - 5);
				File.WriteAllBytes(cut, saved);
				Assert.Null(XmlParser<ProgramBase>.TryFromXmlFile(cut));

				string plain = Path.Combine(dir, "plain.xml");
				File.WriteAllText(plain, "<?xml version=\"1.0\"?><CmpData Version=\"1.0\"><CleanerTypes /></CmpData>");
				Assert.Null(XmlParser<ProgramBase>.TryFromXmlFile(plain));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void JsonHelpersRoundTripAndGetSizeSumsFilesFoldersAndLists()
		{
			var values = new Dictionary<string, string> { { "id", "42" }, { "say \"hi\"", "C:\\Ünï" } };
			Assert.Equal(values, Helper.ConvertFromJson(Helper.ConvertToJson(values)));
			Assert.Equal("{\"id\":\"42\",\"say \\\"hi\\\"\":\"C:\\\\Ünï\"}", Helper.ConvertToJson(values, false));
			Assert.Equal(values, Helper.ConvertFromJson(Helper.ConvertToJson(values, false), false));

			string dir = NewTempFolder();
			try
			{
				string file = Path.Combine(dir, "a.bin");
				File.WriteAllBytes(file, new byte[10]);
				Directory.CreateDirectory(Path.Combine(dir, "sub", "deeper"));
				File.WriteAllBytes(Path.Combine(dir, "sub", "deeper", "b.bin"), new byte[7]);
				Assert.Equal(10, Helper.GetSize(file));
				Assert.Equal(17, Helper.GetSize(dir));
				Assert.Equal(17 + 7, Helper.GetSize(dir + ";" + Path.Combine(dir, "sub") + ";" + Path.Combine(dir, "missing")));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void JsonTextWithEveryValueKindSurvivesParseAndToString()
		{
			string first = "{\"s\":\"q\\\"b\\\\Ünï\\n\",\"n\":-1500.25,\"i\":42,\"t\":true,\"f\":false,\"z\":null,\"a\":[1,[2,\"x\",[]],{}]}";
			string second = "{\"o\":{\"k\":[null,false]}}";
			string array = Helper.ConvertToJsonArray(new List<string> { first, " " + second.Replace(":", " : ") + "\n" });
			Assert.Equal("[" + first + "," + second + "]", Helper.ConvertFromJsonToString(array));
		}
	}
}

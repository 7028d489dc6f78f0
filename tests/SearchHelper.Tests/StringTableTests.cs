using Xunit;

namespace SearchHelper.Tests
{
	public class StringTableTests
	{
		[Fact]
		public void EntriesTheCodeReadsComeOutAsWritten()
		{
			Assert.Equal("\\", EmbeddedStrings.StringTable.Get(187));
			Assert.Equal("HKEY_USERS\\", EmbeddedStrings.StringTable.Get(190));
			Assert.Equal("hkey", EmbeddedStrings.StringTable.Get(403));
			Assert.Equal("(DEFAULT)", EmbeddedStrings.StringTable.Get(579));
			Assert.Equal("", EmbeddedStrings.StringTable.Get(598));
			Assert.Equal("{0}\\RegistryCleaner", EmbeddedStrings.StringTable.Get(728));
			Assert.Equal("{0}\\Backup\\", EmbeddedStrings.StringTable.Get(767));
			Assert.Equal("", EmbeddedStrings.StringTable.Get(790));
			Assert.Equal("\\", EmbeddedStrings.StringTable.Get(950));
			foreach (int log in new[] { 1, 96, 213, 310, 839 })
			{
				Assert.NotEmpty(EmbeddedStrings.StringTable.Get(log));
			}
		}
	}
}

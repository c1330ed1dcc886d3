/*
 * Checks that a strings file loaded from disk skips comment and blank lines, accepts both line
 * endings and turns an escaped n into a line break, and that a repository registered under one
 * case is found under another.
 */
using System.IO;
using Xunit;

public class TextRepositoryTests : Game {
	[Fact]
	public void ReadsAFileAndFormatsAString() {
		string path = Path.Combine(DataPath, "strings.txt");
		File.WriteAllText(path, "// comment\r\n1\tHello\n\n2\t{0} ships left\\nin {1}\n");
		TextRepository repository = new TextRepository();
		repository.LoadFromFile(path);

		Assert.Equal("Hello", repository.GetString(1));
		Assert.Equal("3 ships left\nin Hub 2", repository.GetStringFormatted(2, 3, "Hub 2"));
	}

	[Fact]
	public void RepositoryNamesAreNotCaseSensitive() {
		TextRepository repository = new TextRepository();
		repository.LoadFromResource("GeneralStrings");
		RepositoryManager<TextRepository>.Instance.RegisterRepository("generalStrings", repository);

		Assert.Same(repository, RepositoryManager<TextRepository>.Instance.GetRepository("GeneralStrings"));
		Assert.Equal("Loading...", repository.GetString(33));
	}
}

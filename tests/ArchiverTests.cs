/*
 * Runs Program.Main end to end against folders under a fresh temp root and captures its console
 * output. Fake music files are 300 zero bytes, optionally ending in a hand-built ID3v1 tag.
 * Dispose deletes the whole root.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace MP3Archiver.Tests
{
	// Each test runs the program as its start does, on folders it makes under a temp folder.
	public class ArchiverTests : IDisposable
	{
		/// <summary>
		/// A random name per test-class instance keeps tests from sharing folders.
		/// </summary>
		private string mRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		
		public void Dispose() {
			Directory.Delete(mRoot, true);
		}
		
		private string Folder(string name) {
			return Directory.CreateDirectory(Path.Combine(mRoot, name)).FullName;
		}
		
		// writes a small file that ends in an ID3v1 tag when an artist is given
		private string Write(string folder, string name, string artist = null, string album = "", char pad = '\0') {
			byte[] data = new byte[300];
			if(artist != null) {
				// Offset 172 is 300 − 128, so the tag fills the last 128 bytes. The 30-byte empty
				// title puts the artist at offset 33 and the album at 63, matching what
				// ID3v1.ReadField reads. Without an artist, the file stays all zeros and has no
				// "TAG" marker.
				Encoding.Latin1.GetBytes("TAG" + new string(pad, 30) + artist.PadRight(30, pad) + album.PadRight(30, pad)).CopyTo(data, 172);
			}
			string file = Path.Combine(folder, name);
			File.WriteAllBytes(file, data);
			return file;
		}
		
		// returns what the program printed, line by line
		private string[] Run(int exitCode, params string[] args) {
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			Assert.Equal(exitCode, Program.Main(args));
			// RemoveEmptyEntries drops the empty piece after the trailing newline.
			return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
		}
		
		[Fact]
		public void ArchivesMp3sByArtistAndAlbum() {
			string music = Folder("music"), dest = Folder("dest");
			string acdc = Write(music, "a.mp3", "AC/DC", "Back in Black");
			// Space padding and an upper-case extension check that both are still handled.
			string other = Write(music, "b.MP3", "Artist", "Album", ' ');
			string dots = Write(music, "c.mp3", "..", "Album");
			string[] lines = Run(0, dest, music, "-mp3");
			// The expected folder name shows "/" in a tag turned into a space, and ".." into two
			// spaces.
			Assert.Equal(File.ReadAllBytes(acdc), File.ReadAllBytes(Path.Combine(dest, "AC DC", "Back in Black", "a.mp3")));
			Assert.Equal(File.ReadAllBytes(other), File.ReadAllBytes(Path.Combine(dest, "Artist", "Album", "b.MP3")));
			Assert.Equal(File.ReadAllBytes(dots), File.ReadAllBytes(Path.Combine(dest, "  ", "Album", "c.mp3")));
			// The output is sorted because file order isn't fixed; the next line checks that
			// "done" really came last.
			Assert.Equal(new[] {"archived " + acdc, "archived " + other, "archived " + dots, "done"}, lines.Order());
			Assert.Equal("done", lines[3]);
		}
		
		[Fact]
		public void ArchivesWmasByTheirTags() {
			string music = Folder("music"), dest = Folder("dest");
			string song = Path.Combine(music, "song.wma");
			File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "song.wma"), song);
			// An all-zero .wma has no readable tag, so it is expected in problemfiles.
			string fake = Write(music, "x.wma");
			string[] lines = Run(0, dest, music, "-wma");
			Assert.Equal(File.ReadAllBytes(song), File.ReadAllBytes(Path.Combine(dest, "Some Artist", "Some Album", "song.wma")));
			Assert.True(File.Exists(Path.Combine(dest, "problemfiles", "x.wma")));
			Assert.Equal(new[] {"archived " + song, "done", "problem " + fake}, lines.Order());
		}
		
		[Fact]
		public void ArchivesOnlyTheTypesAndFoldersGiven() {
			string a = Folder("a"), b = Folder("b"), dest = Folder("dest");
			string first = Write(a, "1.mp3", "A", "X");
			string second = Write(b, "2.mp3", "B", "Y");
			// Under -norecurse the "sub" folder is expected to be skipped.
			Write(Folder("a/sub"), "3.mp3", "C", "Z");
			Write(a, "4.Mp3", "D", "W");
			Write(a, "song.wma");
			Write(a, "notes.txt");
			string[] lines = Run(0, dest, a, b, "-mp3", "-norecurse");
			// Left unsorted: folder a's file is printed before folder b's, following the argument
			// order.
			Assert.Equal(new[] {"archived " + first, "archived " + second, "done"}, lines);
			// No problemfiles folder is expected, since none of the matching files failed.
			Assert.Equal(new[] {"A", "B"}, Directory.GetFileSystemEntries(dest).Select(Path.GetFileName).Order());
		}
		
		[Fact]
		public void LogsAndCopiesAnMp3WithNoTag() {
			string music = Folder("music"), dest = Folder("dest");
			string file = Write(music, "untagged.mp3");
			string locked = Write(Folder("locked"), "locked.mp3", "A", "X");
			string[] lines;
			string message;
			// a file held open by another program can't be copied to problemfiles either, and the next folder is still handled
			using(File.Open(locked, FileMode.Open, FileAccess.Read, FileShare.None)) {
				// Captures the platform's own sharing-violation message, because the log line
				// repeats it word for word.
				message = Assert.Throws<IOException>(() => File.OpenRead(locked)).Message;
				lines = Run(0, dest, Path.GetDirectoryName(locked), music, "-mp3");
			}
			Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(dest, "problemfiles", "untagged.mp3")));
			// Log entries take the form "path Exception: message" plus CRLF, in processing order.
			Assert.Equal(locked + " Exception: " + message + "\r\n" + file + " Exception: File has no ID3v1 tag\r\n", File.ReadAllText(Path.Combine(dest, "problemlog.txt")));
			Assert.Equal(new[] {"problem " + locked, "problem " + file, "done"}, lines);
		}
		
		[Fact]
		public void RemovesOnlyArchivedSources() {
			string music = Folder("music"), dest = Folder("dest");
			string tagged = Write(Folder("music/sub"), "a.mp3", "A", "X");
			string untagged = Write(music, "b.mp3");
			// Recursion is on by default, so the tagged file in "sub" is archived and removed,
			// while the untagged one stays.
			Run(0, dest, music, "-mp3", "-remove");
			Assert.True(File.Exists(Path.Combine(dest, "A", "X", "a.mp3")));
			Assert.False(File.Exists(tagged));
			Assert.True(File.Exists(untagged));
		}
		
		[Fact]
		public void RefusesAnEmptyDestination() {
			string music = Folder("music");
			Write(music, "a.mp3", "A", "X");
			// An empty string passes Main's argument count check, so the error comes from Process
			// and is printed on its own.
			Assert.Equal(new[] {"Destination folder not set"}, Run(1, "", music, "-mp3"));
		}
	}
}

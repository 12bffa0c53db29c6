/*
 * Parses the command line into an Archiver and runs it: the first argument is the destination, and
 * every later argument is either one of four switches or a source folder. Console handlers are
 * attached before Process runs, so each processed file and the final completion get printed. The
 * exit code is 1 for a usage error or any exception, otherwise 0.
 */
using System;

namespace MP3Archiver
{
	internal class Program
	{
		public static int Main(string[] args) {
			if(args.Length < 2) {
				Console.WriteLine("usage: MP3Archiver <destination> <folder>... [-mp3] [-wma] [-norecurse] [-remove]");
				return 1;
			}
			Archiver archiver = new Archiver();
			archiver.SetDestinationFolder(args[0]);
			for(int i = 1; i < args.Length; i++) {
				switch(args[i]) {
					case "-mp3":
						archiver.AddMusicTypeToProcess(Archiver.MusicType.MP3);
						break;
					case "-wma":
						archiver.AddMusicTypeToProcess(Archiver.MusicType.WMA);
						break;
					case "-norecurse":
						archiver.SetRecurse(false);
						break;
					case "-remove":
						archiver.SetRemoveSourceFile(true);
						break;
					// An unrecognised switch, such as a misspelling, is taken as a folder.
					default:
						archiver.AddFolder(args[i]);
						break;
				}
			}
			archiver.processedFile += delegate(object sender, ProcessedEventArgs e) {
				Console.WriteLine((e.Problem ? "problem " : "archived ") + e.File);
			};
			archiver.completed += delegate(object sender, EventArgs e) {
				Console.WriteLine("done");
			};
			try {
				archiver.Process();
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
				return 1;
			}
			return 0;
		}
	}
}

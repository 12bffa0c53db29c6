using System;
using System.IO;
using System.Collections;

namespace MP3Archiver
{
	internal class Archiver
	{
		
		public enum MusicType {
			MP3,
			WMA,
			NONMUSICFILE
		}
		
		public delegate void ProcessedFileEventHandler(object sender, ProcessedEventArgs e);
		public delegate void CompleteEventHandler(object sender, System.EventArgs e);
		public event ProcessedFileEventHandler processedFile;
		public event CompleteEventHandler completed;
		
		/// <summary>
		/// These folders (and their subfolders) are the folders that will be processed
		/// by the archiver
		/// </summary>
		private ArrayList mFolders;
		
		/// <summary>
		/// This is the folder where the sorted music will end up
		/// </summary>
		private string mDestinationFolder;
		
		/// <summary>
		/// If set to true, the Archiver will traverse recursively through the 
		/// folders to find music files
		/// </summary>
		private bool mRecurse = true;
		
		private bool mRemoveSourceFile;
		
		/// <summary>
		/// Holds all of the music types that should be processed
		/// </summary>
		private ArrayList mMusicTypesToProcess;
		
		private string PROBLEM_LOG;
		
		public Archiver(string destinationFolder, bool recurse) {
			mDestinationFolder = destinationFolder;
			mRecurse = recurse;
			mFolders = new ArrayList();
			mMusicTypesToProcess = new ArrayList();
		}
		
		public Archiver() {
			mFolders = new ArrayList();
			mMusicTypesToProcess = new ArrayList();
		}
		
		public void AddMusicTypeToProcess(MusicType type) {
			mMusicTypesToProcess.Add(type);
		}
		
		public void AddFolder(string path) {
			mFolders.Add(path);
		}
		
		public void SetDestinationFolder(string destinationFolder) {
			mDestinationFolder = destinationFolder;
		}
		
		public void SetRecurse(bool recurse) {
			mRecurse = recurse;
		}
		
		public void SetRemoveSourceFile(bool removeSourceFile) {
			mRemoveSourceFile = removeSourceFile;
		}
		
		public void Process() {
			// A destination that is empty or was never set is rejected here.
			if(string.IsNullOrEmpty(mDestinationFolder)) {
				throw new Exception("Destination folder not set");
			}
			// The log path is fixed here for each run, before any file is handled, because the
			// catch block in ProcessFile appends to it.
			PROBLEM_LOG = mDestinationFolder + Path.DirectorySeparatorChar + "problemlog.txt";
			foreach (string folder in mFolders) {
				ProcessDirectory(folder);
			}
			completed(this, null);
		}
		
		private void ProcessDirectory(string dir) {
			foreach (string file in Directory.GetFiles(dir)) {
				ProcessFile(file);
			}
			// A folder's own files are handled before any of its subfolders.
			if(mRecurse) {
				foreach (string subDir in Directory.GetDirectories(dir)) {
					ProcessDirectory(subDir);
				}
			}
		}
		
		private void ProcessFile(string file) {
			MusicType type = MusicFileType(file);
			// Files of a type never added with AddMusicTypeToProcess are skipped silently, and no
			// processedFile event is raised for them.
			if(type != MusicType.NONMUSICFILE && mMusicTypesToProcess.Contains(type)) {
				try {
					string path;
					switch(type) {
						case MusicType.MP3:
							ID3v1 id3mp3 = new ID3v1(file);
							id3mp3.Read();
							path = mDestinationFolder + Path.DirectorySeparatorChar + CleanDirectoryName(id3mp3.Artist) + Path.DirectorySeparatorChar + CleanDirectoryName(id3mp3.Album);
							break;
						case MusicType.WMA:
							WMAID3.WMAID3Tag id3wma = new WMAID3.WMAID3Tag(file);
							path = mDestinationFolder + Path.DirectorySeparatorChar + CleanDirectoryName(id3wma.artist) + Path.DirectorySeparatorChar + CleanDirectoryName(id3wma.album);
							break;
						default:
							throw new Exception("Cannot handle music type: " + type.ToString());
					}
					TryCreatingFolder(path);
					// Overwrite is on, so a later file with the same name under the same artist
					// and album replaces the earlier copy.
					File.Copy(file, path + Path.DirectorySeparatorChar + GetFileName(file), true);
					if(mRemoveSourceFile) {
						File.Delete(file);
					}
					processedFile(this, new ProcessedEventArgs(file, false));
				}
				catch (Exception ex) {
					LogProblemFile(ex, file);
					// The problem is logged before the copy, so the log entry stays even if
					// copying to the problem folder throws. Then the file stays only where it was,
					// and the rest of the files are still handled.
					try {
						HandleProblemFile(file);
					}
					catch (Exception) {
					}
					processedFile(this, new ProcessedEventArgs(file, true));
				}
			}
		}
		
		private void TryCreatingFolder(string dir) {
			if(!Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
		}
		
		private string GetFileName(string filePath) {
			// "C:\music\a.mp3" gives "a.mp3". With no separator, LastIndexOf returns -1 and the
			// whole string is returned.
			return filePath.Substring(filePath.LastIndexOf(Path.DirectorySeparatorChar)+1);
		}
		
		private void HandleProblemFile(string file) {
			string path = mDestinationFolder + Path.DirectorySeparatorChar + "problemfiles";
			TryCreatingFolder(path);
			File.Copy(file, path + Path.DirectorySeparatorChar + GetFileName(file), true);
		}
		
		private void LogProblemFile(Exception ex, string file) {
			string problem = file + " Exception: " + ex.Message + "\r\n";
			File.AppendAllText(PROBLEM_LOG, problem);
		}
		
		// removes bad characters from a string to ensure the directory will be legal
		private string CleanDirectoryName(string dir) {
			
			// Each listed character becomes a space, so "AC/DC" gives "AC DC". Different tags can
			// therefore end up in one folder.
			dir = dir.Replace(@"\", " ");
			dir = dir.Replace("/", " ");
			dir = dir.Replace(":", " ");
			dir = dir.Replace("*", " ");
			dir = dir.Replace("?", " ");
			dir = dir.Replace(">", " ");
			dir = dir.Replace("<", " ");
			dir = dir.Replace("|", " ");
			// "." or ".." would name this folder or the one above it, so their dots become spaces too
			if(dir == "." || dir == "..") {
				dir = dir.Replace(".", " ");
			}
			return dir;
		}
		
		// will figure out what type of music file we are dealing with
		// currently only dealing with MP3 and WMA
		public static MusicType MusicFileType(string file) {
			// The extension is the text after the last dot, so "a.b.mp3" gives "mp3". A name with
			// no dot yields the whole string. Only all-lowercase or all-uppercase forms match, so
			// "Mp3" is not treated as music.
			string ext = file.Substring(file.LastIndexOf(".")+1);
			if(ext == "mp3" || ext == "MP3") {
				return MusicType.MP3;
			}
			if(ext == "wma" || ext == "WMA") {
				return MusicType.WMA;
			}
			else {
				return MusicType.NONMUSICFILE;
			}
		}
	}
}

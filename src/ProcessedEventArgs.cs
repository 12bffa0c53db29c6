using System;

namespace MP3Archiver
{
	internal class ProcessedEventArgs : EventArgs
	{
		private string mFile;
		private bool mProblem;
		
		public ProcessedEventArgs(string file, bool problem) {
			mFile = file;
			mProblem = problem;
		}
		
		public string File {
			get { return mFile; }
		}
		
		/// <summary>
		/// True when the file's tag could not be read and it went to the problem folder
		/// </summary>
		public bool Problem {
			get { return mProblem; }
		}
	}
}

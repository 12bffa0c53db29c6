using System;
using System.IO;
using System.Text;

namespace MP3Archiver
{
	internal class ID3v1
	{
		private string mFile;
		private string mArtist;
		private string mAlbum;
		
		public ID3v1(string file) {
			mFile = file;
		}
		
		public string Artist {
			get { return mArtist; }
		}
		
		public string Album {
			get { return mAlbum; }
		}
		
		// the tag is the last 128 bytes of the file: "TAG", then 30 bytes each of title,
		// artist and album, then year, comment and genre, which we don't need
		public void Read() {
			byte[] tag = new byte[128];
			using(FileStream stream = File.OpenRead(mFile)) {
				if(stream.Length >= 128) {
					stream.Seek(-128, SeekOrigin.End);
					stream.ReadExactly(tag);
				}
			}
			if(Encoding.Latin1.GetString(tag, 0, 3) != "TAG") {
				throw new Exception("File has no ID3v1 tag");
			}
			mArtist = ReadField(tag, 33);
			mAlbum = ReadField(tag, 63);
		}
		
		// taggers pad a field with NULs or spaces
		private string ReadField(byte[] tag, int offset) {
			return Encoding.Latin1.GetString(tag, offset, 30).TrimEnd('\0', ' ');
		}
	}
}

// Stands in for the WMAID3 tag reader, which can't be had here: it hands the reading
// of a WMA file's artist and album to TagLibSharp.
namespace WMAID3
{
	public class WMAID3Tag
	{
		public string artist;
		public string album;
		
		public WMAID3Tag(string file) {
			using(TagLib.File tagFile = TagLib.File.Create(file)) {
				artist = tagFile.Tag.FirstPerformer;
				album = tagFile.Tag.Album;
			}
		}
	}
}

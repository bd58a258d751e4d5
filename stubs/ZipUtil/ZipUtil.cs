// Stand-in for the zip plug-in's ZipUtil: hands unzipping on to System.IO.Compression.
using System.IO;
using System.IO.Compression;

public class ZipUtil
{
	public static void Unzip(string zipFilePath, string location)
	{
		Directory.CreateDirectory(location);
		using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
		{
			foreach (ZipArchiveEntry entry in archive.Entries)
			{
				string target = Path.Combine(location, entry.FullName);
				if (string.IsNullOrEmpty(entry.Name))
				{
					Directory.CreateDirectory(target);
					continue;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				entry.ExtractToFile(target, true);
			}
		}
	}
}

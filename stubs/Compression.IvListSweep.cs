// Stand-in for the host framework's compression (Agilent.B1500.Compression.Zip): a stream packed as the one named entry of
// a zip archive, and unpacked from it, through System.IO.Compression. Written from how the primitive tests plug-in calls it.
using System;
using System.IO;
using System.IO.Compression;

namespace Agilent.B1500.Compression.Zip
{
	public class ZipCompressor
	{
		// Writes to target a zip archive that holds source, from its position to its end, as the entry named name.
		public void Compress(Stream source, Stream target, string name)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (target == null) throw new ArgumentNullException("target");
			if (name == null) throw new ArgumentNullException("name");
			using (ZipArchive archive = new ZipArchive(target, ZipArchiveMode.Create, true))
			{
				ZipArchiveEntry entry = archive.CreateEntry(name);
				// A fixed time stamp: the same values always pack to the same bytes.
				entry.LastWriteTime = new DateTimeOffset(1980, 1, 1, 0, 0, 0, TimeSpan.Zero);
				using (Stream data = entry.Open())
				{
					source.CopyTo(data);
				}
			}
		}

		// Writes to target the entry named name of the zip archive that source holds; InvalidDataException when
		// source is not a zip archive or has no such entry.
		public void Decompress(Stream source, string name, Stream target)
		{
			if (source == null) throw new ArgumentNullException("source");
			if (name == null) throw new ArgumentNullException("name");
			if (target == null) throw new ArgumentNullException("target");
			using (ZipArchive archive = new ZipArchive(source, ZipArchiveMode.Read, true))
			{
				ZipArchiveEntry entry = archive.GetEntry(name);
				if (entry == null) throw new InvalidDataException("No entry " + name + " in the archive.");
				using (Stream data = entry.Open())
				{
					data.CopyTo(target);
				}
			}
		}
	}
}

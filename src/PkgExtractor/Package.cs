using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using static Byte_Array.ByteArrayRocks;

namespace PkgExtractor
{
    public class Package
    {
        private List<Entry> entries = new List<Entry>();
        private string Magic;
        private string path;

        public void ReadFromFile(string path)
        {
            // The reader closes the package file when done, whether the read succeeds or throws.
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                this.path = path;
                int strLength = reader.ReadInt32();
                // The header string length must fit in the bytes that remain, so a corrupt length
                // fails here instead of causing a huge read.
                if (strLength < 0 || strLength > reader.BaseStream.Length - reader.BaseStream.Position)
                    throw new InvalidDataException("Invalid header length.");
                Magic = Encoding.UTF8.GetString(reader.ReadBytes(strLength));

                GetEntriesFromFile(reader);
                ReadDataFromFile(reader);
            }
        }

        private void GetEntriesFromFile(BinaryReader reader)
        {
            int entryCount = reader.ReadInt32();
            if (entryCount < 0)
                throw new InvalidDataException("Invalid entry count.");

            for (int i = 0; i < entryCount; i++)
            {
                Entry entry = new Entry();

                int strLength = reader.ReadInt32();

                // The whole name is read, so the offset and length after it are read from the right
                // place; like the header, a name longer than the bytes that remain is corrupt.
                if (strLength < 0 || strLength > reader.BaseStream.Length - reader.BaseStream.Position)
                    throw new InvalidDataException("Invalid entry name length.");

                entry.path = Encoding.UTF8.GetString(reader.ReadBytes(strLength));

                if (entry.path.EndsWith(".tex"))
                {
                    entry.isImage = true;
                }

                entry.offset = reader.ReadInt32();
                entry.length = reader.ReadInt32();
                entries.Add(entry);
            }
        }

        private void ReadDataFromFile(BinaryReader reader)
        {
            long baseOffset = reader.BaseStream.Position;
            long streamLength = reader.BaseStream.Length;
            for (int i = 0; i < entries.Count; i++)
            {
                string filePath = Path.GetFileName(entries[i].path);
                // Entry offsets count from the end of the entry table, not from the start of the
                // file. If the table ends at byte 400, an offset of 16 is read from byte 416.
                long start = baseOffset + entries[i].offset;
                if (entries[i].offset < 0 || entries[i].length < 0 || start > streamLength)
                    throw new InvalidDataException("Invalid entry offset or length.");
                reader.BaseStream.Seek(start, SeekOrigin.Begin);
                // The read is clamped to the bytes left in the stream, so a stated length past the
                // end yields a shorter array instead of a read past the end.
                entries[i].data = reader.ReadBytes((int)Math.Min(entries[i].length, streamLength - start));
            }
        }

        public void ExtractToLocation(string path)
        {
            if (!path.EndsWith("\\")) path += "\\";
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].isImage)
                {
                    ImageInfo img = GetImage(entries[i].data, i);
                    // The ".tex" extension from GetImage means no picture signature matched, so
                    // the entry is skipped.
                    if (img.fileExtension == ".tex") continue; //file was not an image
                    // Entries that System.Drawing cannot decode are skipped. A successful check
                    // also replaces the data with the re-encoded bytes.
                    if (!IsValidImage(img)) continue;

                    string newFilename = Path.GetFileName(entries[i].path);
                    // The extension is removed before the name is cut to 50 characters, so the cut
                    // can't leave a part of it behind.
                    newFilename = newFilename.Replace(".tex", ""); //remove tex extension
                    if (newFilename.Length > 50) newFilename = newFilename.Substring(0, 50);
                    newFilename += img.fileExtension;
                    File.WriteAllBytes(path + newFilename, img.data);
                }
                else if (entries[i].path.EndsWith(".mp3"))
                {
                    string filename = Path.GetFileName(entries[i].path);
                    File.WriteAllBytes(path + filename, entries[i].data);
                }
            }
        }

        private class ImageInfo
        {
            public byte[] data;
            public string fileExtension;
        }

        private class Entry
        {
            public string path;
            public int offset;
            public int length;
            public byte[] data;
            public bool isImage;
            public string format;
        }

        private ImageInfo GetImage(byte[] data, int index)
        {
            int[] found = data.Locate(Encoding.ASCII.GetBytes("JFIF"), 0, -1, 300);
            if (found.Length > 0)
            {
                // The JPEG start-of-image marker FF D8 is searched from 10 bytes before the JFIF
                // tag, since the tag sits a little after that marker.
                int[] soi = data.Locate(new byte[] { 0xFF, 0xD8 }, Math.Max(found[0] - 10, 0), -1, -1);
                if (soi.Length > 0)
                {
                    byte[] saveData = Copy(data, soi[0]);
                    return new ImageInfo(){data = saveData, fileExtension = ".jfif" };
                }
            }

            found = data.Locate(Encoding.ASCII.GetBytes("PNG"), 0, -1, 300);
            if (found.Length > 0)
            {
                // The PNG signature starts one byte before the ASCII "PNG" (the 0x89 byte), so the
                // copy begins there.
                byte[] saveData = Copy(data, Math.Max(found[0] - 1, 0));
                return new ImageInfo() { data = saveData, fileExtension = ".png" };
            }

            found = data.Locate(Encoding.ASCII.GetBytes("Exif"), 0, -1, 300);
            if (found.Length > 0)
            {
                int searchStart = Math.Max(found[0] - 100, 0);
                int[] soi = data.Locate(new byte[] { 0xFF, 0xD8 }, searchStart, -1, found[0]);
                if (soi.Length > 0)
                {
                    // The last start-of-image marker before the Exif tag is the one closest to it,
                    // so the copy begins there.
                    byte[] saveData = Copy(data, soi.Last());
                    return new ImageInfo() { data = saveData, fileExtension = ".jfif" };
                }
            }

            found = data.Locate(new byte[] { 0xFF, 0xD8 }, 0, -1, 300);
            if (found.Length > 0)
            {
                byte[] saveData = Copy(data, found[0]);
                return new ImageInfo() { data = saveData, fileExtension = ".jfif" };
            }

            // Keeping ".tex" signals to the caller that no known image signature was found.
            return new ImageInfo() { data = data, fileExtension = ".tex" };
        }

        private byte[] Copy(byte[] data, int start)
        {
            // The copy takes everything from start to the end of the array. For a length of 100
            // and a start of 20, it returns 80 bytes.
            byte[] saveData = new byte[data.Length - start];
            for (int i = start; i < data.Length; i++)
            {
                saveData[i - start] = data[i];
            }
            return saveData;
        }

        private bool IsValidImage(ImageInfo info)
        {
            try
            {
                Stream stream = new MemoryStream(info.data);
                // Passing true for image data validation makes a corrupt image fail here instead
                // of later.
                Image image = Image.FromStream(stream, true, true);

                CompressImage(info, image);

                image.Dispose();
            }
            catch (OutOfMemoryException)
            {
                return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        private void CompressImage(ImageInfo info, Image img)
        {
            MemoryStream memoryStream = new MemoryStream();
            if (info.fileExtension == ".jfif")
            {
                img.Save(memoryStream, ImageFormat.Jpeg);
                // Re-encoded JPEG output is written with a ".jpeg" extension rather than ".jfif".
                info.fileExtension = ".jpeg";
            }
            else if (info.fileExtension == ".png")
            {
                img.Save(memoryStream, ImageFormat.Png);
            }

            // If neither format applied, nothing was written to the stream and the original bytes
            // are kept.
            if (memoryStream.Length > 0)
                info.data = memoryStream.ToArray();
        }

        /// <summary>
        /// remove all Shaders
        /// </summary>
        public void FilterAllShaders()
        {
            string[] allFiles = GetAllFiles();
            List<Entry> entriesToDelete = new List<Entry>();
            // The index i lines up with entries only because GetAllFiles lists names in entry
            // order. Removal waits until after the loop so that this alignment holds throughout.
            for (int i = 0; i < allFiles.Length; i++)
            {
                if (Path.GetExtension(allFiles[i]) == ".tex")
                {
                    // A texture is dropped when a .vert or .frag file with the same base name
                    // exists anywhere in the package.
                    if (allFiles.Contains(Path.GetFileNameWithoutExtension(allFiles[i]) + ".vert") ||
                        allFiles.Contains(Path.GetFileNameWithoutExtension(allFiles[i]) + ".frag"))
                        entriesToDelete.Add(entries[i]);
                    else if (allFiles[i].Contains("_mask_"))
                    {
                        int[] found = entries[i].data.Locate(Encoding.ASCII.GetBytes("PNG"), 0, -1, 300);
                        if (found.Length > 0) entriesToDelete.Add(entries[i]);
                    }
                }
            }

            foreach (var item in entriesToDelete)
            {
                entries.Remove(item);
            }
        }

        public string[] GetAllFiles()
        {
            string[] data = new string[entries.Count];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Path.GetFileName(entries[i].path);
            }
            return data;
        }
    }
}

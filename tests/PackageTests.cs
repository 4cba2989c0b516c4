using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using PkgExtractor;
using Xunit;

namespace Wallpaper_Animator.Tests
{
    public class PackageTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public PackageTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The layout that Package.ReadFromFile reads: header, entry table, then the data, with
        /// offsets counted from the end of the table.
        /// </summary>
        private string writePackage(string fileName, int entryCount, params (string name, int offset, byte[] data)[] entries)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(8);
            writer.Write(Encoding.ASCII.GetBytes("PKGV0001"));
            writer.Write(entryCount);
            foreach (var entry in entries)
            {
                writer.Write(Encoding.UTF8.GetByteCount(entry.name));
                writer.Write(Encoding.UTF8.GetBytes(entry.name));
                writer.Write(entry.offset);
                writer.Write(entry.data.Length);
            }
            foreach (var entry in entries)
                writer.Write(entry.data);
            string path = Path.Combine(folder, fileName);
            File.WriteAllBytes(path, stream.ToArray());
            return path;
        }

        private static byte[] texture(ImageFormat format)
        {
            MemoryStream stream = new MemoryStream();
            // A texture header in front of the image, as in a .tex file.
            stream.Write(Encoding.ASCII.GetBytes("TEXV0005\0TEXI0001\0"), 0, 18);
            stream.Write(new byte[40], 0, 40);
            using (Bitmap bitmap = new Bitmap(12, 8))
                bitmap.Save(stream, format);
            return stream.ToArray();
        }

        [Fact]
        public void ImagesAndAudioAreUnpackedAndShadersFiltered()
        {
            byte[] sound = Encoding.ASCII.GetBytes("ID3 some audio");
            // A name of over 255 bytes is read whole, so the entries after it still line up, and a
            // file name of 52 characters keeps none of ".tex" when it is cut to 50.
            string longName = new string('d', 250) + "/" + new string('l', 48) + ".tex";
            var files = new List<(string name, byte[] data)>
            {
                (longName, texture(ImageFormat.Png)),
                ("materials/picture.tex", texture(ImageFormat.Png)),
                ("materials/photo.tex", texture(ImageFormat.Jpeg)),
                ("sounds/music.mp3", sound),
                ("materials/nothing.tex", new byte[400]),
                ("materials/effect.tex", texture(ImageFormat.Png)),
                ("shaders/effect.frag", Encoding.ASCII.GetBytes("void main() {}")),
                ("materials/water_mask_1.tex", texture(ImageFormat.Png)),
            };
            int offset = 0;
            var entries = files.Select(file => { offset += file.data.Length; return (file.name, offset - file.data.Length, file.data); }).ToArray();
            Package package = new Package();
            package.ReadFromFile(writePackage("scene.pkg", entries.Length, entries));
            package.FilterAllShaders();
            string output = Path.Combine(folder, "out");
            Directory.CreateDirectory(output);
            package.ExtractToLocation(output);

            Assert.Equal(new[] { new string('l', 48) + ".png", "music.mp3", "photo.jpeg", "picture.png" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(name => name));
            Assert.Equal(sound, File.ReadAllBytes(Path.Combine(output, "music.mp3")));
            foreach (string name in new[] { "photo.jpeg", "picture.png" })
            {
                using (Image image = Image.FromFile(Path.Combine(output, name)))
                    Assert.Equal(new Size(12, 8), image.Size);
            }
        }

        [Fact]
        public void DamagedPackagesAreRejected()
        {
            string headerPastEnd = Path.Combine(folder, "header.pkg");
            File.WriteAllBytes(headerPastEnd, BitConverter.GetBytes(1000).Concat(new byte[16]).ToArray());
            string negativeCount = writePackage("count.pkg", -1);
            string offsetPastEnd = writePackage("offset.pkg", 1, ("a.tex", 1000, new byte[8]));

            foreach (string path in new[] { headerPastEnd, negativeCount, offsetPastEnd })
            {
                Assert.Throws<InvalidDataException>(() => new Package().ReadFromFile(path));
            }
        }
    }
}

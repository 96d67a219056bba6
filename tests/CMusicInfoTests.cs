/*
 * Builds a one-second WAV file in the temp folder and writes title, artist and album into it with
 * TagLib. It then checks that CMusicInfo reads those three tags and the length back, and that it
 * returns an empty title for a path with no file.
 */
using System;
using System.IO;
using Xunit;

namespace Qualeno.FileSelect.Tests
{
    public class CMusicInfoTests
    {
        [Fact]
        public void ReadsTheTagsOfAFileAndNothingOfAMissingOne()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".wav");
            // One second of 8 kHz, 16-bit mono silence.
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is the file length less its first 8 bytes: the 36 header bytes
                // that follow plus 16000 data bytes. BinaryWriter writes ints little-endian and
                // these chars as single bytes, as the format needs.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + 16000); writer.Write("WAVEfmt ".ToCharArray());
                // A byte rate of 16000 is 8000 samples a second times 2 bytes a sample, so the
                // 16000 data bytes last exactly the one second asserted below.
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000);
                writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(16000);
                writer.Write(new byte[16000]);
            }
            using (var file = TagLib.File.Create(path))
            {
                file.Tag.Title = "Title 1";
                file.Tag.Performers = new[] { "Artist 1" };
                file.Tag.Album = "Album 1";
                file.Save();
            }
            try
            {
                using (var info = new CMusicInfo(path))
                {
                    Assert.Equal("Title 1", info.GetProperty(MusicInfoPropertyID.Title));
                    Assert.Equal("Artist 1", info.GetProperty(MusicInfoPropertyID.Artist));
                    Assert.Equal("Album 1", info.GetProperty(MusicInfoPropertyID.Album));
                    Assert.Equal(TimeSpan.FromSeconds(1), info.GetProperty(MusicInfoPropertyID.Duration));
                }
                using (var missing = new CMusicInfo(path + ".missing"))
                {
                    Assert.Equal(String.Empty, missing.GetProperty(MusicInfoPropertyID.Title));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

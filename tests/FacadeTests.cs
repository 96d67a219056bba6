/*
 * Checks three things about the managed wrappers. The error handler turns each native code into a
 * FacadeException with its ErrorId and message, the native types fit the blocks allocated for
 * them, and a file-select option accepts only usable filters and existing folders before it lists
 * the matching files.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Qualeno.FileSelect.Tests
{
    public class FacadeTests
    {
        [Fact]
        public void EachNativeCodeIsThrownAsItsFacadeException()
        {
            var handler = new ErrorNotifyHandler();
            var cases = new[]
            {
                Tuple.Create(0x80044100u, ErrorId.PB_MSG_SEARCH_FILE_ERROR, "Failed to Open VepDB."),
                Tuple.Create(0x80044101u, ErrorId.PB_MSG_FILE_FILTER_ERROR, "Failed to Get Vep channel Data."),
                Tuple.Create(0x80044102u, ErrorId.PB_MSG_CHANGE_DIRECTORY_ERROR, "Failed to Connect Samurai."),
                Tuple.Create(0x80044103u, ErrorId.PB_MSG_LOAD_FILE_MANAGER_ERROR, "Failed to Get data from Samurai."),
                Tuple.Create(0x12345678u, ErrorId.PB_MSG_UNEXPECTED_ERROR, "An unknown error occurred."),
            };
            foreach (var c in cases)
            {
                var param = new ErrorEventArgs { ErrorId = c.Item1 };
                var ex = Assert.Throws<FacadeException>(() => handler.raise_OnErrorHandler(this, param));
                Assert.Equal(c.Item2, ex.ErrorID);
                Assert.Equal(c.Item3, ex.Param.What);
                Assert.Equal(c.Item1, ex.Param.ErrorId);
            }
        }

        // The managed classes allocate 12 bytes for a CCreateWindow and 68 for a CFileSelectOpetion,
        // and a std.wstring keeps its capacity at byte 20, as the native string does.
        [Fact]
        public unsafe void NativeObjectsFitTheBlocksAllocatedForThem()
        {
            // In an unsafe context sizeof gives the unmanaged size; the less-or-equal check lets
            // the type be smaller than its 12-byte block but never larger.
            Assert.True(sizeof(CCreateWindow) <= 12);
            Assert.True(sizeof(CFileSelectOpetion) <= 68);
            Assert.Equal(20, (int)Marshal.OffsetOf(typeof(std.wstring), "m_nCapacity"));
        }

        // Before the load there are no windows: the option keeps the folder and the filter, and
        // refuses the ones that can't be used.
        [Fact]
        public unsafe void TheOptionTakesUsableFoldersAndFiltersOnly()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            foreach (string name in new[] { "b.wav", "a.mp3", "c.txt" })
            {
                File.WriteAllText(Path.Combine(dir, name), "");
            }
            // The option lives in a raw 68-byte block from Module1.@new, so the finally below must
            // release it and then free it by hand.
            var pOption = Module1.InitOption((CFileSelectOpetion*)Module1.@new(68u));
            try
            {
                // A filter of only blanks and separators, or one in name|pattern form, is refused
                // with the code the table above maps to PB_MSG_FILE_FILTER_ERROR.
                Assert.Equal(0x80044101u, Module1.ChangeFileFilter(pOption, " ; "));
                Assert.Equal(0x80044101u, Module1.ChangeFileFilter(pOption, "Music|*.mp3"));
                Assert.Equal(0x80044102u, Module1.ChangeDirectory(pOption, Path.Combine(dir, "missing")));
                Assert.Equal(0u, Module1.ChangeFileFilter(pOption, "*.mp3; *.wav;a*"));
                Assert.Equal(0u, Module1.ChangeDirectory(pOption, dir));
                // c.txt matches none of the three patterns, and the array comparison is ordered,
                // so a.mp3 must come first although b.wav was written first.
                Assert.Equal(new[] { "a.mp3", "b.wav" }, Module1.FindFiles(pOption));
            }
            finally
            {
                // ReleaseOption runs before delete because it still reads the block that delete
                // frees.
                Module1.ReleaseOption(pOption);
                Module1.delete(pOption);
                Directory.Delete(dir, true);
            }
        }
    }
}

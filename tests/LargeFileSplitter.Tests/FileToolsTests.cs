/*
 * Checks that FileTools.GetEncoding names a file's encoding from its leading bytes. Each case
 * overwrites one shared temporary file with its bytes and compares the result with the expected
 * encoding.
 */
using System.IO;
using System.Text;
using JALNOTIA.Tools.LargeFileSplitter;
using Xunit;

namespace JALNOTIA.Tools.LargeFileSplitter.Tests
{
    public class FileToolsTests
    {
        [Fact]
        public void GetEncoding_NamesEncodingFromByteOrderMark()
        {
            var cases = new (byte[] Bytes, Encoding Expected)[]
            {
                (new byte[] {0x2b, 0x2f, 0x76, 0x38}, Encoding.UTF7),
                (new byte[] {0xef, 0xbb, 0xbf, 0x41}, Encoding.UTF8),
                (new byte[] {0xff, 0xfe, 0, 0}, Encoding.UTF32),
                (new byte[] {0xff, 0xfe, 0x41, 0}, Encoding.Unicode),
                (new byte[] {0xfe, 0xff, 0, 0x41}, Encoding.BigEndianUnicode),
                (new byte[] {0, 0, 0xfe, 0xff}, new UTF32Encoding(true, true)),
                (new byte[] {0x41, 0x42, 0x43, 0x44}, Encoding.ASCII)
            };
            // GetTempFileName creates an empty file, and the finally block deletes it even when an
            // assertion fails partway through the cases.
            var path = Path.GetTempFileName();
            try
            {
                foreach (var (bytes, expected) in cases)
                {
                    File.WriteAllBytes(path, bytes);
                    // Assert.Equal compares with Encoding.Equals, so the case built with new
                    // UTF32Encoding(true, true) must match on byte order and mark setting.
                    Assert.Equal(expected, FileTools.GetEncoding(path));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

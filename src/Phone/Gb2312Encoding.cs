/*
 * Exposes the code page 936 encoding from the code pages provider as an Encoding type of its own,
 * handing each of the six counting and conversion overrides unchanged to one shared instance.
 */
using System.Text;

namespace ElmeLin.Phone
{
    /// <summary>
    /// GB2312 (code page 936), which the site's pages are written in.
    /// </summary>
    public class Gb2312Encoding : Encoding
    {
        /// <summary>
        /// Set once by the static constructor before any member can run, and shared by every
        /// instance.
        /// </summary>
        private static readonly Encoding Gb2312;

        static Gb2312Encoding()
        {
            // Without this registration, .NET Core and later have no code page 936 and
            // GetEncoding(936) throws NotSupportedException.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Gb2312 = Encoding.GetEncoding(936);
        }

        public override int GetByteCount(char[] chars, int index, int count)
        {
            return Gb2312.GetByteCount(chars, index, count);
        }

        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex)
        {
            return Gb2312.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        }

        public override int GetCharCount(byte[] bytes, int index, int count)
        {
            return Gb2312.GetCharCount(bytes, index, count);
        }

        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex)
        {
            return Gb2312.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        }

        public override int GetMaxByteCount(int charCount)
        {
            return Gb2312.GetMaxByteCount(charCount);
        }

        public override int GetMaxCharCount(int byteCount)
        {
            return Gb2312.GetMaxCharCount(byteCount);
        }
    }
}

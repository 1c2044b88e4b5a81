// Stand-in for the SmartFox 2X client (Sfs2X): ByteArray, a byte buffer held as an SFS value.
namespace Sfs2X.Util
{
    public class ByteArray
    {
        public ByteArray()
        {
            Bytes = new byte[0];
        }

        public ByteArray(byte[] buf)
        {
            Bytes = buf ?? new byte[0];
        }

        public byte[] Bytes { get; set; }

        public int Length
        {
            get { return Bytes.Length; }
        }
    }
}

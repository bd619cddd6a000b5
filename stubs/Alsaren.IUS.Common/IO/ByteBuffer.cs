// Stand-in for the Alsaren.IUS.Common byte buffer that carries file data in vCloud messages.
namespace Alsaren.IUS.Common.IO
{
    public class ByteBuffer
    {
        public ByteBuffer()
        {
        }

        public ByteBuffer(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; set; }
    }
}

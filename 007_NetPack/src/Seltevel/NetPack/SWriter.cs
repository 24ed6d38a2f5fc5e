using System.IO;
using System.Text;
using AlvoVel;

namespace Seltevel.NetPack
{
    /// <summary>
    /// A pooled packet writer over a MemoryStream (UTF-8): taken with its first two bytes kept for the length
    /// header and the position after them; Release gives it back.
    /// </summary>
    public class SWriter : BinaryWriter
    {
        public const int HeaderSize = 2;

        static readonly DelegatePool<SWriter> pool = new DelegatePool<SWriter>
        {
            initializeCount = 4,
            useWarning = false,
            onCreate = () => new SWriter(),
        };

        SWriter() : base(new MemoryStream(), Encoding.UTF8) { }

        public static SWriter Take()
        {
            var writer = pool.Take();
            writer.BaseStream.SetLength(HeaderSize);
            writer.BaseStream.Position = HeaderSize;
            return writer;
        }

        public void Release() => pool.Release(this);
    }

    /// <summary>The base of the packets: each packet's Take writes it into a writer from here.</summary>
    public abstract class NetworkPacket<TSelf> where TSelf : NetworkPacket<TSelf>
    {
        protected static SWriter TakeWriter() => SWriter.Take();
    }
}

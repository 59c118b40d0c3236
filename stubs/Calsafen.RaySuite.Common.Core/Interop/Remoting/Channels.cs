// Stand-in for the vendor's Calsafen.RaySuite.Common library: message channels over a connection.
// Wire format: frames of a 4-byte little-endian length and that many bytes. A message is two frames:
// its type name ("Namespace.Type, Assembly", UTF-8) and its System.Text.Json body. A stream is a run
// of data frames ended by an empty frame.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Calsafen.RaySuite.Common.Interop.Remoting.Messenging
{
    /// <summary>
    /// Sends to the other end of a connection.
    /// </summary>
    public interface ISendingChannel
    {
        void Send(object message);

        void SendStream(Stream stream);
    }

    /// <summary>
    /// Receives from the other end of a connection.
    /// </summary>
    public interface IReceivingChannel
    {
        object Receive();

        /// <summary>
        /// Receives the next message; throws InvalidCastException if it is not a T.
        /// </summary>
        T Receive<T>();

        /// <summary>
        /// Receives a whole stream sent with SendStream.
        /// </summary>
        Stream ReceiveStream();
    }

    /// <summary>
    /// Both channels over one connection stream.
    /// </summary>
    public class MessageChannel : ISendingChannel, IReceivingChannel
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        private readonly Stream stream;

        public MessageChannel(Stream stream)
        {
            this.stream = stream;
        }

        public void Send(object message)
        {
            var type = message.GetType();
            this.WriteFrame(Encoding.UTF8.GetBytes(type.FullName + ", " + type.Assembly.GetName().Name));
            this.WriteFrame(JsonSerializer.SerializeToUtf8Bytes(message, type, Options));
            this.stream.Flush();
        }

        public void SendStream(Stream stream)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                this.WriteFrame(buffer.AsSpan(0, read));
            }

            this.WriteFrame(ReadOnlySpan<byte>.Empty);
            this.stream.Flush();
        }

        public object Receive()
        {
            var type = Type.GetType(Encoding.UTF8.GetString(this.ReadFrame()), true);
            return JsonSerializer.Deserialize(this.ReadFrame(), type, Options);
        }

        public T Receive<T>()
        {
            return (T)this.Receive();
        }

        public Stream ReceiveStream()
        {
            var result = new MemoryStream();
            byte[] chunk;
            while ((chunk = this.ReadFrame()).Length > 0)
            {
                result.Write(chunk, 0, chunk.Length);
            }

            result.Position = 0;
            return result;
        }

        private void WriteFrame(ReadOnlySpan<byte> data)
        {
            Span<byte> length = stackalloc byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(length, data.Length);
            this.stream.Write(length);
            this.stream.Write(data);
        }

        private byte[] ReadFrame()
        {
            var length = new byte[4];
            this.stream.ReadExactly(length);
            var data = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
            this.stream.ReadExactly(data);
            return data;
        }
    }
}

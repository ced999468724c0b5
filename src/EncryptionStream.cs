using System;
using System.IO;

/// <summary>
/// The save file's encoding: a stream over another stream that encodes what it writes and decodes
/// what it reads with a keyed, position-dependent byte mask, so written data shows no plain text.
/// Reads and writes are sequential from where the inner stream stands; the inner stream stays
/// owned by the caller.
/// </summary>
public class EncryptionStream : Stream
{
    static readonly byte[] cKey = { 0x5A, 0xC3, 0x17, 0xE8, 0x9B, 0x42, 0x6D, 0xF1, 0x2E, 0xB7, 0x84, 0x39, 0xD6, 0x0F, 0x73, 0xAC };

    readonly Stream mBaseStream;
    long mPos;

    public EncryptionStream(Stream base_stream)
    {
        mBaseStream = base_stream;
    }

    byte Mask(long pos)
    {
        return (byte)(cKey[pos % cKey.Length] ^ (pos * 0x9D) ^ (pos >> 4));
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int read = mBaseStream.Read(buffer, offset, count);
        for (int i = 0; i < read; ++i)
        {
            buffer[offset + i] ^= Mask(mPos++);
        }
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        var encoded = new byte[count];
        for (int i = 0; i < count; ++i)
        {
            encoded[i] = (byte)(buffer[offset + i] ^ Mask(mPos++));
        }
        mBaseStream.Write(encoded, 0, count);
    }

    public override void Flush() => mBaseStream.Flush();

    public override bool CanRead => mBaseStream.CanRead;
    public override bool CanWrite => mBaseStream.CanWrite;
    public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => mPos; set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}

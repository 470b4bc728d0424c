/*
 * Declares small contracts and holders: a release hook, a transform over input and output buffers
 * with offsets, a count and a random source, a byte producer, a state-handle factory, a
 * timestamped buffer slice and an index pair.
 */
using System;
using System.Security.Cryptography;

internal interface IInitializable
{
    void Release();
}

internal interface ICipherTransform
{
    int Start();
    int Finish();
    int Transform(byte[] input, int inputOffset, int count, byte[] output,
        int outputOffset, RandomNumberGenerator random);
}

internal abstract class ByteSource
{
    public abstract byte NextByte();
}

internal interface IStateProvider
{
    IStateHandle CreateHandle();
}

internal interface IStateHandle
{
    bool IsValid();
    object GetValue();
    void Activate();
}

internal sealed class TimestampedBuffer
{
    public byte[] Data;
    public int Offset;
    public int Length;
    public DateTime Timestamp;
}

internal struct IndexPair
{
    public int First;
    public int Second;
}

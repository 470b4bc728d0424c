/*
 * Wraps a stream so its content is read through a public-key transform whose modulus is the key
 * prefix followed by the Base64-decoded suffix, with exponent 65537.
 */
using System;
using System.IO;

internal static class StreamWrapper
{
    private static readonly BufferSegment exponent = BufferSegment.ccz(65537ul);
    private static readonly CipherOptions options = new CipherOptions();

    public static Stream WrapWithDecryption(Stream input, byte[] keyPrefix, string keySuffix)
    {
        // Invalid Base64 in keySuffix throws FormatException before any stream is built.
        byte[] suffix = Convert.FromBase64String(keySuffix);
        byte[] key = new byte[keyPrefix.Length + suffix.Length];
        Buffer.BlockCopy(keyPrefix, 0, key, 0, keyPrefix.Length);
        Buffer.BlockCopy(suffix, 0, key, keyPrefix.Length, suffix.Length);

        BufferSegment modulus = new BufferSegment(1, key);
        ServerPair keyPair = new ServerPair(false, modulus, exponent);
        PaddedStreamReader reader = new PaddedStreamReader(new LazyTransform(false, keyPair, false));

        ScanThresholds thresholds = new ScanThresholds();
        // The value returned by reader.Finish() is passed into the thresholds that the combined
        // stream uses.
        thresholds.GetMaxCount(reader.Finish());

        return new CombinedStream(new FileBackedStream(input, reader), thresholds, options, false);
    }
}

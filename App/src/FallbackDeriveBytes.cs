/*
 * Derives key bytes with Rfc2898DeriveBytes and, once that fails anywhere in the process, with
 * HmacKeyDeriver over the same password, salt and iteration count.
 */
using System;
using System.Security.Cryptography;

/// <summary>
/// 优先使用 Rfc2898DeriveBytes 派生密钥，不可用时改用 HmacKeyDeriver
/// </summary>
internal sealed class FallbackDeriveBytes : DeriveBytes
{
    /// <summary>
    /// Static and never reset: after one failure every instance built or called later uses
    /// HmacKeyDeriver.
    /// </summary>
    private static volatile bool rfcUnavailable;
    private DeriveBytes inner;
    private readonly byte[] password;
    private readonly byte[] salt;
    private readonly int iterations;

    public FallbackDeriveBytes(byte[] password, byte[] salt, int iterations)
    {
        this.password = password;
        this.salt = salt;
        this.iterations = iterations;

        if (!rfcUnavailable)
        {
            try
            {
                inner = new Rfc2898DeriveBytes(password, salt, iterations);
            }
            catch
            {
                rfcUnavailable = true;
            }
        }

        if (inner == null)
        {
            inner = new HmacKeyDeriver(password, salt, iterations);
        }
    }

    public override byte[] GetBytes(int cb)
    {
        byte[] bytes = null;
        if (!rfcUnavailable)
        {
            try
            {
                bytes = inner.GetBytes(cb);
            }
            catch
            {
                rfcUnavailable = true;
            }
        }

        if (bytes == null)
        {
            // A fresh HmacKeyDeriver starts its output from the beginning, so bytes after a switch
            // do not continue the stream that earlier calls returned.
            if (!(inner is HmacKeyDeriver))
            {
                inner = new HmacKeyDeriver(password, salt, iterations);
            }
            bytes = inner.GetBytes(cb);
        }

        return bytes;
    }

    public override void Reset()
    {
        // Rewinding is not supported; create a new instance to derive again.
        throw new NotSupportedException();
    }
}

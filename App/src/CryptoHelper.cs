/*
 * AES-encrypts a string as UTF-8 bytes and decrypts such bytes back with the caller's key and IV.
 * Each method builds and disposes its own provider and streams, and turns any exception into an
 * empty result.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class CryptoHelper
{
    #region Public Methods

    /// <summary>
    /// 把一个字符串进行AES加密
    /// </summary>
    public static byte[] Encrypt(string toEncrypt, byte[] key, byte[] iv)
    {
        AesCryptoServiceProvider aes = null;
        MemoryStream mStream = null;
        CryptoStream cStream = null;
        try
        {
            try
            {
                aes = new AesCryptoServiceProvider
                {
                    Key = key,
                    IV = iv
                };

                mStream = new MemoryStream();
                cStream = new CryptoStream(mStream, aes.CreateEncryptor(),
                    CryptoStreamMode.Write);

                // Disposing the writer at the end of this block flushes it and closes the
                // CryptoStream, which writes the final padded block, so the array read next holds
                // the whole ciphertext; MemoryStream.ToArray still works on a closed stream.
                using (var sw = new StreamWriter(cStream, Encoding.UTF8))
                {
                    sw.Write(toEncrypt);
                }

                return mStream.ToArray();
            }
            finally
            {
                cStream?.Dispose();
                mStream?.Dispose();
                aes?.Dispose();
            }
        }
        catch { }
        // Reached on any exception, for example a key that is not 16, 24 or 32 bytes; an empty
        // array means failure, since even an empty string encrypts to one 16-byte padded block.
        return new byte[0];
    }

    /// <summary>
    /// 把一个字符串进行AES解密
    /// </summary>
    public static string Decrypt(byte[] toDecrypt, byte[] key, byte[] iv)
    {
        AesCryptoServiceProvider aes = null;
        MemoryStream mStream = null;
        CryptoStream cStream = null;
        try
        {
            try
            {
                aes = new AesCryptoServiceProvider
                {
                    Key = key,
                    IV = iv
                };
                mStream = new MemoryStream(toDecrypt);
                cStream = new CryptoStream(mStream, aes.CreateDecryptor(), CryptoStreamMode.Read);

                using (var sr = new StreamReader(cStream, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            finally
            {
                cStream?.Dispose();
                mStream?.Dispose();
                aes?.Dispose();
            }
        }
        catch { }
        // A wrong key or IV usually fails as a padding error while reading, which also ends here
        // with an empty string.
        return string.Empty;
    }
    #endregion
}

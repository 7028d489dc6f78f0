/*
 * Turns an embedded resource stream into plain bytes. A leading flag byte picks the steps. Bit
 * 0x01 means DES decryption using an IV and key read from the stream header. Bit 0x02 means
 * Deflate decompression of whatever the previous step produced, and both bits can apply in that
 * order. Output is built in two static MemoryStreams that are created on first use and reused by
 * later calls, so the whole of Decode runs under one static lock. When no step yields a stream,
 * the bytes still unread in the input are returned as they are.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;

namespace EmbeddedStrings
{
    internal class ResourceDecoder
    {
        /// <summary>
        /// Sentinels: int.MaxValue here and int.MinValue below mean no fixed capacity was chosen,
        /// so the buffers are sized from the input length on first use instead.
        /// </summary>
        static int bufferZipDesSize = int.MaxValue; 
        static int bufferZipCompSize=int.MinValue;
        static System.IO.MemoryStream memoryStreamDES = null;
        static System.IO.MemoryStream memoryStreamCompresedDESStream = null;
        static object _readerStreamLock = new object();
    
        static ResourceDecoder()
        {
            memoryStreamDES = null;
            memoryStreamCompresedDESStream = null;
            _readerStreamLock = new object();
        }

        /// <summary>
        /// Reads from the current position of _baseStream and needs a seekable stream, since Length
        /// and Position are used to find where the ciphertext ends. Each call returns a new array,
        /// while the shared buffers behind it stay in this class.
        /// </summary>
        internal static byte[] Decode(System.IO.Stream _baseStream)
        {
            lock (_readerStreamLock)
            {
                System.IO.Stream _postConversionStream = _baseStream;
                System.IO.MemoryStream _intermediateStream = null;

                // When encrypted, the header is laid out as this flag byte, 8 IV bytes and 8 key
                // bytes, followed by ciphertext up to the end of the stream.
                byte _formatFlags = (byte)_baseStream.ReadByte();

                if ((_formatFlags & 0x01) != 0)
                {
                    SymmetricAlgorithm descsp = new DESCryptoServiceProvider();

                    byte[] IV = new byte[8];
                    _baseStream.Read(IV, 0, 8);
                    descsp.IV = IV;

                    byte[] PublicKey = new byte[8];
                    _baseStream.Read(PublicKey, 0, 8);

                    bool usingDefaultKey = true;
                    // An all-zero key field means no key was stored, and the executing assembly's
                    // public key token is used as the key instead, so decryption depends on how
                    // the assembly is signed.
                    foreach (byte b in PublicKey) if (b != 0) { usingDefaultKey = false; break; }
                    if (usingDefaultKey) PublicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();

                    descsp.Key = PublicKey;

                    if (memoryStreamDES == null)
                    {
                        // Capacity equals the whole input length, which is enough room for the
                        // plaintext because DES output is never longer than its ciphertext.
                        if (bufferZipDesSize == int.MaxValue) memoryStreamDES = new System.IO.MemoryStream((int)_baseStream.Length);
                        else memoryStreamDES = new System.IO.MemoryStream(bufferZipDesSize);
                    }

                    // Rewinds the reused buffer so a new result is written from the start.
                    memoryStreamDES.Position = 0;

                    ICryptoTransform des_transform = descsp.CreateDecryptor();

                    int inputBlockSize = des_transform.InputBlockSize;

                    byte[] output_block = new byte[des_transform.OutputBlockSize];
                    byte[] input_block = new byte[des_transform.InputBlockSize];

                    int i = (int)_baseStream.Position;
                    // Feeds whole blocks while at least one byte would remain after the block, so
                    // the last block's worth of bytes, or less, goes to TransformFinalBlock, which
                    // strips padding. Example: a 57-byte stream with ciphertext starting at
                    // position 17 runs the loop for i = 17, 25, 33 and 41, leaving bytes 49 to 56
                    // as the final block.
                    while ((i + inputBlockSize) < _baseStream.Length)
                    {
                        _baseStream.Read(input_block, 0, inputBlockSize);
                        // bytesDecrypted can be smaller than the block, even zero, because a
                        // padding decryptor may hold back its latest block until the final call.
                        int bytesDecrypted = des_transform.TransformBlock(input_block, 0, inputBlockSize, output_block, 0);
                        memoryStreamDES.Write(output_block, 0, bytesDecrypted);

                        i += inputBlockSize;
                    }

                    _baseStream.Read(input_block, 0, (int)(_baseStream.Length - i));
                    byte[] final_block = des_transform.TransformFinalBlock(input_block, 0, (int)(_baseStream.Length - i));
                    memoryStreamDES.Write(final_block, 0, final_block.Length);

                    _intermediateStream = memoryStreamDES;
                    // Rewound so the Deflate step below reads the plaintext from its start.
                    _intermediateStream.Position = 0;

                    _postConversionStream = memoryStreamDES;
                }
                // Works on the decrypted buffer when 0x01 was set, and otherwise directly on the
                // input after the flag byte.
                if ((_formatFlags & 0x2) != 0)
                {
                    // If decompression throws, the exception is dropped and the result stays
                    // whatever came before: the decrypted bytes when 0x01 was set, or else
                    // whatever input is still unread.
                    try
                    {
                        if (memoryStreamCompresedDESStream == null)
                        {
                            // First-use capacity is twice the compressed size, as a starting
                            // guess; the MemoryStream grows past it when needed.
                            if (bufferZipCompSize == int.MinValue) memoryStreamCompresedDESStream = new System.IO.MemoryStream((int)_postConversionStream.Length * 2);
                            else memoryStreamCompresedDESStream = new System.IO.MemoryStream(bufferZipCompSize);
                        }
                        memoryStreamCompresedDESStream.Position = 0;


                        System.IO.Compression.DeflateStream zipStream = new System.IO.Compression.DeflateStream(_postConversionStream, System.IO.Compression.CompressionMode.Decompress);

                        const int bufferSize = 1000;
                        byte[] buffer = new byte[bufferSize];
                        int size;
                        // Reads in 1000-byte chunks and stops after the first read that returns
                        // fewer than 1000 bytes.
                        do
                        {
                            size = zipStream.Read(buffer, 0, bufferSize);
                            if (size > 0)
                                memoryStreamCompresedDESStream.Write(buffer, 0, size);
                        } while (size >= bufferSize);

                        _intermediateStream = memoryStreamCompresedDESStream;
                    }
                    catch (Exception)
                    {
                    }
                }

                if (_intermediateStream != null)
                {
                    return _intermediateStream.ToArray();
                }

                // Reached when no flag bit was set, or when decompression failed without
                // encryption.
                byte[] retData = new byte[_baseStream.Length - _baseStream.Position];
                _baseStream.Read(retData, 0, retData.Length);

                return retData;
            }
        }
    }
}

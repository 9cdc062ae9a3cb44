/*
 * Encrypts or decrypts with AES in counter mode, building counter blocks from a nonce and a
 * running 64-bit counter. The counter starts at zero and keeps rising across Transform calls, so
 * successive calls continue one key stream. Decryption therefore needs a fresh instance with the
 * same key and nonce, fed the same sequence of inputs.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace MegaDownloaderAdvanced.MegaApi
{
    internal class AesCtrCipher
    {
        private long counter;
        private byte[] key;
        private byte[] nonce;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AesCtrCipher(byte[] key, byte[] nonce)
        {
            this.key = key;
            this.nonce = nonce;
        }

        // AES in counter mode: ECB-encrypted counter blocks XORed with the input
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Transform(byte[] input)
        {
            byte[] output = new byte[input.Length];
            using (var aes = new RijndaelManaged())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = key;
                // BlockSize is in bits, so the default 128 gives 16 bytes.
                int blockSize = aes.BlockSize / 8;

                using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                {
                    // Rounds the block count up: for 33 input bytes, 33/16 gives 2, and the
                    // remainder adds 1, so 3 blocks.
                    long blockCount = (input.Length / blockSize + (input.Length % blockSize > 0 ? 1 : 0));
                    for (long blockIndex = 0; blockIndex < blockCount; blockIndex++)
                    {
                        byte[] keyStream = new byte[blockSize];

                        byte[] counterBlock = new byte[blockSize];
                        // The nonce must be no longer than the block, or CopyTo throws.
                        nonce.CopyTo(counterBlock, 0);
                        byte[] counterBytes = BitConverter.GetBytes(counter);
                        // BitConverter returns the host byte order, so on little-endian hardware
                        // the reversal makes the counter big-endian.
                        Array.Reverse(counterBytes);
                        // The counter fills the last 8 bytes of the block, overwriting any nonce
                        // bytes there.
                        counterBytes.CopyTo(counterBlock, blockSize - 8);

                        encryptor.TransformBlock(counterBlock, 0, blockSize, keyStream, 0);
                        counter++;

                        int offset = (int)blockIndex * blockSize;
                        XorBlock(input, offset, keyStream).CopyTo(output, offset);
                    }
                }
                aes.Clear();
            }
            return output;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] XorBlock(byte[] data, int offset, byte[] keyStream)
        {
            // Trims the final partial block: for 33 bytes at offset 32, only 1 byte is XORed.
            int length = Math.Min(data.Length - offset, keyStream.Length);
            byte[] result = new byte[length];
            for (int index = 0; index < length; index++)
            {
                result[index] = (byte)(data[offset + index] ^ keyStream[index]);
            }
            return result;
        }
    }
}

/*
 * Internal contract for a block transform: it reports block sizes and whether it can be reused,
 * writes whole transformed blocks into a caller's buffer, and returns the final block as a new
 * array.
 */
using System;
namespace DorteTia.Mobile.Crypto
{
    interface ICryptoTransform : IDisposable
    {
        bool CanReuseTransform { get; }
        bool CanTransformMultipleBlocks { get; }
        int InputBlockSize { get; }
        int OutputBlockSize { get; }
        int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
        byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
    }
}

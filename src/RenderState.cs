/*
 * Holds the shader bound in the current frame; NewFrame resets it to null.
 */
using System;
using Sce.PlayStation.Core.Graphics;

namespace LorvaRia {
    public static class RenderState {
        public static Shader CurrentShader;
        public static void NewFrame() {
            ClearStreams();
            CurrentShader = null;
        }
        static long fillValue;
        static RenderState() {
            // Repeats the two bytes of a 16-bit -1 four times, so each 16-bit lane of fillValue
            // holds -1.
            byte[] bufferz = BitConverter.GetBytes((short)(-1));
            fillValue = BitConverter.ToInt64(new byte[] { bufferz[0], bufferz[1], bufferz[0], bufferz[1], bufferz[0], bufferz[1], bufferz[0], bufferz[1] }, 0);
        }
        private static void ClearStreams() {
        }
    }
}

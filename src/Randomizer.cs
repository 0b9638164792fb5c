/*
 * Supplies random bytes, doubles and integers from a platform cryptographic generator, making each
 * call under a lock. The generator field is static, so each new Randomizer replaces the one that
 * Main and every other instance share.
 */
using System;
using System.Security.Cryptography;

namespace LorvaRia {
    public class Randomizer : RandomNumberGenerator {
        public static Randomizer Main = new Randomizer();
        private static RandomNumberGenerator r;
        private object Locker = new object();
        public Randomizer() {
            r = RandomNumberGenerator.Create();
        }
        public override void GetBytes(byte[] buffer) {
            lock (Locker) { r.GetBytes(buffer); }
        }

        public double NextDouble() {
            byte[] b = new byte[4];
            lock (Locker) { r.GetBytes(b); }
            return (double)BitConverter.ToUInt32(b, 0) / UInt32.MaxValue;
        }

        public int Next(int minValue, int maxValue) {
            // Scales a double in [0, 1] by max - min - 1 and rounds it, so Next(0, 10) gives
            // values from 0 to 9 inclusive; the nested locks on Locker are allowed because Monitor
            // locks are reentrant.
            lock (Locker) { return (int)Math.Round(NextDouble() * (maxValue - minValue - 1)) + minValue; }
        }

        public int Next() {
            lock (Locker) { return Next(0, Int32.MaxValue); }
        }

        public int Next(int maxValue) {
            lock (Locker) { return Next(0, maxValue); }
        }

        public override void GetNonZeroBytes(byte[] data) {
            lock (Locker) { r.GetNonZeroBytes(data); }
        }
    }
}

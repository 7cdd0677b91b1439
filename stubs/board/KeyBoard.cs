// STAND-IN for the touch keyboard board on COM4, 9600 baud (src/VMCcom.cs, "Tastiera").
// Program -> board: '*', letter, total length, payload, checksum ('P' set-up, 'I' LEDs).
// Board -> program: fixed 8-byte frames '#', letter, 8, [3], [4], [5], [6], checksum.
//   'P' frame: [3] major, [4] minor, [5] pad count.
//   key frame (letter 'K' here; the program only treats 'P', 'D', 'd' specially):
//   [3],[4],[5] = keys 1-8, 9-16, 17-24, bit b of a group is key {1,2,3,4,8,7,6,5}[b] + 8*group;
//   [6] bit0 sugar+, bit1 sugar-. An all-zero key frame is a release.
// Every key frame reaches the current form once, so a tap is one key frame then, after a short
// pause, one all-zero frame; a held key repeats its frame every 100 ms until the release.
using System;
using System.Collections.Generic;
using System.Threading;

namespace BoardStandIn
{
    partial class KeyBoard
    {
        readonly Pty port;
        readonly bool verbose;
        static readonly int[] keyOfBit = { 1, 2, 3, 4, 8, 7, 6, 5 };
        public byte LedA, LedB, LedC, LedState;

        public KeyBoard(Pty port, bool verbose)
        {
            this.port = port; this.verbose = verbose;
            port.StartReader(0x2A, Handle);
        }

        void Handle(byte[] f)
        {
            if (verbose) Program.Log("COM4 -> " + (char)f[1] + " " + Program.Hex(f));
            switch ((char)f[1])
            {
                case 'P': SendFrame('P', 1, 0, 24, 0); break;   // version 1.0, 24 pads
                case 'I':
                    if (f.Length >= 8) { LedA = f[3]; LedB = f[4]; LedC = f[5]; LedState = f[6]; ShowLeds(); }
                    break;
                default:
                    Program.Log("COM4: frame '" + (char)f[1] + "' not handled by the stand-in");
                    break;
            }
        }

        void SendFrame(char letter, byte b3, byte b4, byte b5, byte b6)
        {
            var f = new byte[] { 0x23, (byte)letter, 8, b3, b4, b5, b6, 0 };
            for (int i = 0; i < 7; i++) f[7] += f[i];
            if (verbose) Program.Log("COM4 <- " + Program.Hex(f));
            port.Write(f);
        }

        /// <summary>Key frame bytes [3..5] for selection key 1..24.</summary>
        static byte[] KeyBits(int key)
        {
            var g = new byte[3];
            int group = (key - 1) / 8, pos = (key - 1) % 8 + 1;
            g[group] = (byte)(1 << Array.IndexOf(keyOfBit, pos));
            return g;
        }

        /// <summary>Presses key 1..24 (or only sugar bits if key is 0) for holdMs, then releases.
        /// holdMs below 100 sends one frame (a tap); the release comes 150 ms after the last frame.</summary>
        public void Press(int key, byte sugarBits, int holdMs)
        {
            byte[] g = key > 0 ? KeyBits(key) : new byte[3];
            var th = new Thread(() =>
            {
                int elapsed = 0;
                do
                {
                    SendFrame('K', g[0], g[1], g[2], sugarBits);
                    Thread.Sleep(100);
                    elapsed += 100;
                } while (elapsed < holdMs);
                Thread.Sleep(150);                        // a tap lasts 250 ms in all
                SendFrame('K', 0, 0, 0, 0);              // release
            });
            th.IsBackground = true;
            th.Start();
        }
    }
}

// STAND-IN for the machine's controller board ("CPU") on COM2, 115200 baud.
// Framing (src/VMCcom.cs): the program sends '#', command letter, total length, payload,
// checksum (8-bit sum of the preceding bytes). The board answers one frame per request:
// '*', total length, body, checksum. The reply's letter is not checked by the program; it
// matches a reply to the last command it sent.
using System;
using System.Collections.Generic;

namespace BoardStandIn
{
    /// <summary>The machine as the controller board knows it. Everything is guarded by lock(this).</summary>
    partial class Machine
    {
        // eVMCState values fixed by the team (Disponibile = 2 ready, InitialCheck = 5, ...)
        public byte State = StateReady;
        public byte ErrorCode = 0;
        public char ErrorType = ' ';
        public int Credit = 0;             // cents
        public byte CreditType = 0;        // R[8]: 1 coin, 2 bill, 4 cashless ...
        public byte StatusFlagsA = 0x01;   // R[9]: bit0 = 1 change can be given
        public byte StatusFlagsB = 0;      // R[27]
        public byte XtraStatus = 0;        // R[26]: 0 no Xtra unit (so no Z 0x01 polling)
        public byte PendingKeypad = 0;     // R[21]: reported once, then cleared (1 = Prog)
        public byte[] PendingMessage = null; // R[32..]: sent once ('M', 'S', ...), null = none
        public byte CurrentForm = 0;       // last F frame
        public byte CmdA = 0;              // last R command byte A (door, cashbox, free vend ...)
        public int[] EvaParams = new int[3];   // EVA-DTS params 0..2 as last received in p
        public int[] EvaParamsForP = new int[3]; // sent in the P reply; all 0 = the program keeps its own
                                                 // (non-zero and different: it saves them and wipes its audit)
        public TimeSpan ClockOffset = TimeSpan.Zero; // set by C
        public DateTime ResetUntil = DateTime.MinValue; // after U: InitialCheck until then
        public Dictionary<int, string> SelNames = new Dictionary<int, string>();
        public ushort[][] Prices = { new ushort[0], new ushort[0], new ushort[0], new ushort[0] }; // lists 0-3, from p and a
        public Dictionary<int, byte> RBytes = new Dictionary<int, byte>(); // R reply byte overrides (typed rbyte)
        public DateTime Now => DateTime.Now + ClockOffset;
    }

    partial class CpuBoard
    {
        readonly Pty port;
        readonly Machine m;
        readonly bool verbose;

        public CpuBoard(Pty port, Machine m, bool verbose)
        {
            this.port = port; this.m = m; this.verbose = verbose;
            port.StartReader(0x23, Handle);
        }

        static byte Sum(byte[] b, int count)
        {
            byte s = 0;
            for (int i = 0; i < count; i++) s += b[i];
            return s;
        }

        void Send(params byte[] body)
        {
            var f = new byte[body.Length + 3];
            f[0] = 0x2A;
            f[1] = (byte)f.Length;
            Array.Copy(body, 0, f, 2, body.Length);
            f[f.Length - 1] = Sum(f, f.Length - 1);
            if (verbose) Program.Log("COM2 <- " + Program.Hex(f));
            port.Write(f);
        }

        static readonly byte Y = (byte)'Y';

        void Handle(byte[] f)
        {
            if (verbose) Program.Log("COM2 -> " + (char)f[1] + " " + Program.Hex(f));
            if (Sum(f, f.Length - 1) != f[f.Length - 1])
                Program.Log("COM2: bad checksum in '" + (char)f[1] + "' frame (answered anyway)");
            if (m.Muted) return;   // typed mute: CpuBoard.Background.cs
            lock (m)
            {
                switch ((char)f[1])
                {
                    case 'R': DescalingBeforeStatus(); m.AuditFold(); VendBeforeStatus(f); Send(StatusBody(f)); break;
                    case 'F': m.CurrentForm = f[3]; Send(Y); break;
                    case 'P': Send(InitialParametersReply()); break;
                    case 'p': StoreEvaParams(f); StorePrices(f, 61, 0); Send(Y); break;
                    case 'a': StorePrices(f, 6, 2); Send(Y); break;
                    case 'B': Send(VersionReply()); break;
                    case 'Z': HandleZ(f); break;
                    case 'N': StoreSelName(f); Send(Y); break;
                    case 'U':
                        // the board resets: credit gone, InitialCheck for a moment, then ready
                        Send(Y);
                        m.Credit = 0; m.CreditType = 0;
                        m.StatusFlagsB &= 0x7F;          // new prices (if any) have been read
                        m.ResetUntil = DateTime.Now.AddSeconds(1.5);
                        break;
                    case 'C': SetClock(f); Send(Y); break;
                    case 'G': HandleG(f); break;
                    case 'X': HandleX(f); break;
                    case 'V': HandleSellRequest(f); break;
                    case 'v': HandleSellRequestCheck(f); break;
                    case 'J': HandleSellRequestDeny(f); break;
                    case 'S': HandleStartSelection(f); break;
                    case 'K': HandleWarmup(f); break;
                    default:
                        Program.Log("COM2: command '" + (char)f[1] + "' not handled by the stand-in yet, answered 'N'");
                        Send((byte)'N');
                        break;
                }
            }
        }

        /// <summary>R reply body ([2] onwards of the frame); see VMCstatus.SetVMCstatus.</summary>
        byte[] StatusBody(byte[] f)
        {
            m.CmdA = f[3];
            byte state = m.State;
            if (DateTime.Now < m.ResetUntil) state = 5;        // InitialCheck after U
            var b = new byte[30 + (m.PendingMessage?.Length ?? 1)]; // frame bytes [2]..[32+], total >= 34
            b[0] = state;                       // [2] VMC state
            b[1] = m.ErrorCode;                 // [3] error code
            b[2] = (byte)m.ErrorType;           // [4] error type
            b[3] = (byte)m.Credit;              // [5..7] credit LE
            b[4] = (byte)(m.Credit >> 8);
            b[5] = (byte)(m.Credit >> 16);
            b[6] = m.Credit > 0 ? (m.CreditType == 0 ? (byte)1 : m.CreditType) : (byte)0; // [8]
            b[7] = m.StatusFlagsA;              // [9]
            b[8] = 0; b[9] = 0;                 // [10],[11] DB1, DB2 OK
            b[10] = 100; b[11] = 100;           // [12] cover, [13] tea bag OK
            b[12] = 0; b[13] = 0;               // [14] espresso error, [15] ice module
            // [16..19] sensors (cup, person, -, free vend key), [20] pastille height: 0
            b[19] = m.PendingKeypad;            // [21] keypad: 1 = Prog
            m.PendingKeypad = 0;
            b[20] = 85; b[21] = 95; b[22] = 0; b[23] = 0; // [22..25] temperatures
            b[24] = m.XtraStatus;               // [26]
            b[25] = m.StatusFlagsB;             // [27]
            // [28] printer, [29] TMON request, [30] TMON selection, [31] cashless bits: 0
            foreach (var kv in m.RBytes)        // typed overrides of bytes [2..31]
                if (kv.Key >= 2 && kv.Key <= 31) b[kv.Key - 2] = kv.Value;
            if (m.PendingMessage != null)       // [32..] message
            {
                Array.Copy(m.PendingMessage, 0, b, 30, m.PendingMessage.Length);
                m.PendingMessage = null;
            }
            return b;
        }

        /// <summary>P reply: 'Y', date/time (board clock), versions, the three EVA-DTS params (len 34 > 22).</summary>
        byte[] InitialParametersReply()
        {
            DateTime t = m.Now;
            var b = new byte[31];               // frame bytes [2]..[32]
            b[0] = Y;                           // [2]
            b[1] = (byte)(t.Year - 2000); b[2] = (byte)t.Month; b[3] = (byte)t.Day;   // [3..5]
            b[4] = (byte)t.Hour; b[5] = (byte)t.Minute; b[6] = (byte)t.Second;      // [6..8]
            // [9..12] spare; [13..20] version pairs: number + letter ("1A"), 0,0 = absent
            b[11] = 1; b[12] = (byte)'A';       // [13,14] CPU
            b[13] = 1; b[14] = (byte)'B';       // [15,16] power board
            // [17..20] espresso, ice: absent
            for (int i = 0; i < 3; i++)         // [21..32] EVA params LE; all 0 = keep the GPU's
            {
                int v = m.EvaParamsForP[i];
                for (int k = 0; k < 4; k++) b[19 + 4 * i + k] = (byte)(v >> (8 * k));
            }
            return b;
        }

        /// <summary>p frame: EVA-DTS params 0..2 are int32 LE at [47..58] (PrepareInitialParameters_B).</summary>
        void StoreEvaParams(byte[] f)
        {
            if (f.Length < 60) return;
            for (int i = 0; i < 3; i++)
                m.EvaParams[i] = BitConverter.ToInt32(f, 47 + 4 * i);
        }

        /// <summary>Price lists from p (lists 0,1 after the format byte at [61], at most 46
        /// selections) or a (lists 2,3 after the format byte at [6]): n u16 LE prices each, with
        /// n = (bytes up to the checksum, less 2 washing bytes for p) / 4.</summary>
        void StorePrices(byte[] f, int formatAt, int firstList)
        {
            int start = formatAt + 1;
            int bytes = f.Length - 1 - start - (firstList == 0 ? 2 : 0);
            if (bytes < 0) return;
            int n = bytes / 4;
            for (int l = 0; l < 2; l++)
            {
                var list = new ushort[n];
                for (int i = 0; i < n; i++)
                    list[i] = BitConverter.ToUInt16(f, start + 2 * (l * n + i));
                m.Prices[firstList + l] = list;
            }
        }

        byte[] VersionReply()
        {
            var text = System.Text.Encoding.ASCII.GetBytes("CPU 1A STAND-IN");
            var b = new byte[2 + text.Length];
            b[0] = Y;                            // [2]
            b[1] = 0;                            // [3] (not read)
            Array.Copy(text, 0, b, 2, text.Length); // [4..len-2] shown as CPUVersionModules
            return b;
        }

        void HandleZ(byte[] f)
        {
            switch (f[3])
            {
                case 0x03: Send(0x03); break;    // additional init params: reply ignored
                case 0x01: Send(SnackReply()); break;   // snack availability: CpuBoard.Background.cs
                case 0x02:                       // price list [4] (0-3): [2]=2, [3]=list, [4]=n, u16 prices
                    {
                        int l = f[4] & 3;
                        ushort[] list = m.Prices[l];
                        var b = new byte[3 + 2 * list.Length];
                        b[0] = 2; b[1] = (byte)l; b[2] = (byte)list.Length;
                        for (int i = 0; i < list.Length; i++)
                        {
                            b[3 + 2 * i] = (byte)list[i];
                            b[4 + 2 * i] = (byte)(list[i] >> 8);
                        }
                        Send(b);
                    }
                    break;
                default:
                    Program.Log("COM2: Z 0x" + f[3].ToString("X2") + " not handled by the stand-in yet, answered 'N'");
                    Send((byte)'N');
                    break;
            }
        }

        /// <summary>G frame: [3] type, [4] 0, params. The program reads the reply from [4] on.</summary>
        void HandleG(byte[] f)
        {
            switch (f[3])
            {
                case 12: Send(12, 0, m.XtraMask); break;   // Xtra units connected: [4] mask
                case 16: case 17: case 18: HandleTmonG(f); break;   // TMON: CpuBoard.Background.cs
                case 2: case 3: case 4: case 8: case 11: case 13: case 19: case 20: HandleAuditG(f); break;   // CpuBoard.Audit.cs
                default:
                    Program.Log("COM2: G type " + f[3] + " not handled by the stand-in yet, answered 'N'");
                    Send((byte)'N');
                    break;
            }
        }

        void StoreSelName(byte[] f)
        {
            if (f[3] == 0 || f.Length < 6) return;   // [3] = 0: end of the list
            int len = Math.Min(f[4], f.Length - 6);
            m.SelNames[f[3]] = System.Text.Encoding.ASCII.GetString(f, 5, len);
        }

        void SetClock(byte[] f)
        {
            try
            {
                var t = new DateTime(2000 + f[3], f[4], f[5], f[6], f[7], f[8]);
                m.ClockOffset = t - DateTime.Now;
            }
            catch (ArgumentException) { Program.Log("COM2: C frame with an invalid date"); }
        }
    }
}

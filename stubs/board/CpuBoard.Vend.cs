// STAND-IN for the controller board's vending (part of the board stand-in, see CpuBoard.cs). Not
// the machine's firmware: it keeps its own state for the selection in progress, the credit and
// its own sales counters, so that galneTra's user screen (src/Form40LuceX2.cs) and the
// programming menu's tests (washing, device tests, free vend, warm-up) can be run.
//   V [35,'V',38,sel,price LE,...]  -> [42,7,'Y'|'W'|'N',price LE,state,cs]
//       'N': the selection is refused (typed "refuse N"), the machine is not ready (state != 2)
//            or the credit is below the price; 'W': the credit is on a cashless key (typed
//            "cashless N": R byte 31 bit 0, cashless 1 present) and the reader approves the
//            vend a second later; else 'Y'.
//       In programming (F frame form 2) or with free vend on (R command byte A bit 4) the
//       credit is not asked for.
//   v [35,'v',7,sel,price LE,cs]    -> [42,12,answer,price LE,state,credit LE 3 bytes,0,0,cs]
//   J [35,'J',8,sel,price LE,reason,cs] -> [42,4,'Y',cs]: the pending request is dropped.
//   S [35,'S',len,type,flags,sugar,arm delay,sel|list<<6,preinfusion,n,n x 6 bytes,...]
//       (VMCdataFile.PrepareSelTiming / PrepareSelTimingTestSel) -> [42,4,3,cs]. Each ignition
//       is device, delay low, delay high (low nibble) + duration high (high nibble) <<4, duration
//       low, param1, param2; delay and duration in tenths of a second. The board reports
//       PreparazioneBevanda (3) until the last ignition ends (delay + duration, at least
//       MinPreparation), then Disponibile (2) with the credit lowered by the accepted price.
//       (It does not report SelectionAlmostFinished: the status text reads that as ComErr.)
//   K [35,'K',11,0x30,6 warm-up tenths of a second,cs] -> [42,6,'K',0x30,0,cs]; the board
//       reports SelWarmupInProgress (25) for the longest of them, then Disponibile.
//   Typed "door CODE": one R reply carries the message 'E' at [32..43]: [33] length 10,
//   [34..41] card id, [42..43] CODE LE. An R frame with command byte A bit 0 unlocks the door.
//   Sales: the board's own counters per selection (paid count and money, free vends, tests),
//   kept for an EVA-DTS audit text; typed "sales" lists them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BoardStandIn
{
    /// <summary>One selection's sales as the board counts them.</summary>
    class SelectionSales
    {
        public int Count;      // paid vends
        public long Money;     // cents taken for them
        public int FreeCount;  // free vends (S type 10)
        public int TestCount;  // device tests, washings, test vends (S types 11, 12, 254)
    }

    partial class Machine
    {
        public const byte StateReady = 2, StatePreparation = 3, StateWarmup = 25;
        public const byte CreditTypeCashless = 4;

        /// <summary>The board's sales counters per selection number (1-based); S frames of tests
        /// without a selection count under 0.</summary>
        public readonly SortedDictionary<int, SelectionSales> Sales = new SortedDictionary<int, SelectionSales>();
        public readonly HashSet<int> RefusedSelections = new HashSet<int>(); // typed "refuse N"

        // The request accepted by V/v, waiting for its S frame.
        public int RequestSel = 0;
        public int RequestPrice = 0;
        public DateTime RequestApprovedAt = DateTime.MaxValue; // cashless approval ('W' until then)

        // The selection in progress (after S).
        public bool Vending = false;
        public int VendSel, VendPrice;
        public byte VendType;
        public DateTime VendEnd, WarmupEnd;

        public int DoorUnlocks = 0;
        public static readonly TimeSpan MinPreparation = TimeSpan.FromSeconds(2);

        public SelectionSales SalesOf(int sel)
        {
            if (!Sales.TryGetValue(sel, out SelectionSales s)) Sales[sel] = s = new SelectionSales();
            return s;
        }
    }

    partial class CpuBoard
    {
        const byte FormProg = 2;
        const byte TypeNormal = 0, TypeFreeVend = 10, TypeMenu = 13;

        /// <summary>V and v: the answer letter for a request of price cents for selection sel.</summary>
        byte VendAnswer(int sel, int price, bool first)
        {
            bool free = m.CurrentForm == FormProg || (m.CmdA & 0x04) != 0;
            if (m.State != Machine.StateReady || m.Vending || m.RefusedSelections.Contains(sel) || (!free && m.Credit < price))
            {
                m.RequestSel = 0;
                return (byte)'N';
            }
            if (first || m.RequestSel != sel)
            {
                m.RequestSel = sel;
                m.RequestPrice = price;
                m.RequestApprovedAt = !free && m.CreditType == Machine.CreditTypeCashless ? DateTime.Now.AddSeconds(1) : DateTime.MinValue;
            }
            return DateTime.Now >= m.RequestApprovedAt ? Y : (byte)'W';
        }

        /// <summary>V frame: [3] selection, [4..5] price LE.</summary>
        void HandleSellRequest(byte[] f)
        {
            int price = f[4] | f[5] << 8;
            byte a = VendAnswer(f[3], price, true);
            Program.Log("vend: V selection " + f[3] + " price " + price + " -> '" + (char)a + "'");
            Send(a, f[4], f[5], m.State);
        }

        /// <summary>v frame: as V, the reply also carries the credit at [6..8].</summary>
        void HandleSellRequestCheck(byte[] f)
        {
            byte a = VendAnswer(f[3], f[4] | f[5] << 8, false);
            Send(a, f[4], f[5], m.State, (byte)m.Credit, (byte)(m.Credit >> 8), (byte)(m.Credit >> 16), 0, 0);
        }

        /// <summary>J frame: the program gives up the request.</summary>
        void HandleSellRequestDeny(byte[] f)
        {
            Program.Log("vend: J selection " + f[3] + " reason " + f[6] + ", request dropped");
            m.RequestSel = 0;
            Send(Y);
        }

        /// <summary>S frame: the selection starts; its time is the end of its last ignition.</summary>
        void HandleStartSelection(byte[] f)
        {
            if (m.State != Machine.StateReady || m.Vending)
            {
                Program.Log("vend: S while in state " + m.State + ", not started");
                Send(m.State);
                return;
            }
            int tenths = 0, n = f.Length > 10 ? f[9] : 0;
            for (int i = 0, p = 10; i < n && p + 5 < f.Length; i++, p += 6)
            {
                int delay = f[p + 1] | (f[p + 2] & 0x0F) << 8;
                int duration = f[p + 3] | (f[p + 2] >> 4) << 8;
                tenths = Math.Max(tenths, delay + duration);
            }
            TimeSpan time = TimeSpan.FromMilliseconds(100.0 * tenths);
            if (time < Machine.MinPreparation) time = Machine.MinPreparation;

            m.Vending = true;
            m.VendType = f[3];
            m.VendSel = f[7] & 0x3F;
            m.VendPrice = m.RequestSel == m.VendSel ? m.RequestPrice : 0;
            m.RequestSel = 0;
            m.VendEnd = DateTime.Now + time;
            m.State = Machine.StatePreparation;
            Program.Log("vend: S type " + m.VendType + " selection " + m.VendSel + ", " + n + " ignitions, " + time.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture) + " s");
            Send(m.State);
        }

        /// <summary>K frame, sub-command 0x30: warm-up of the espresso group ([4]) and hot valves ([5..9]).</summary>
        void HandleWarmup(byte[] f)
        {
            if (f[3] != 0x30 || f.Length < 11)
            {
                Send((byte)'K', f[3], 1);
                return;
            }
            int tenths = 0;
            for (int i = 4; i < 10; i++) tenths = Math.Max(tenths, f[i]);
            if (tenths > 0 && m.State == Machine.StateReady)
            {
                TimeSpan time = TimeSpan.FromMilliseconds(100.0 * tenths);
                m.WarmupEnd = DateTime.Now + (time < Machine.MinPreparation ? Machine.MinPreparation : time);
                m.State = Machine.StateWarmup;
                Program.Log("vend: warm-up " + (tenths / 10.0).ToString("0.0", CultureInfo.InvariantCulture) + " s");
            }
            Send((byte)'K', 0x30, 0);
        }

        /// <summary>Before each R reply: the door, the end of a selection or warm-up.</summary>
        void VendBeforeStatus(byte[] f)
        {
            if ((f[3] & 0x01) != 0)
            {
                m.DoorUnlocks++;
                Program.Log("vend: door unlocked (R command byte A bit 0), " + m.DoorUnlocks + " times");
            }
            DateTime now = DateTime.Now;
            if (m.State == Machine.StateWarmup && now >= m.WarmupEnd)
            {
                m.State = Machine.StateReady;
                Program.Log("vend: warm-up finished");
            }
            if (!m.Vending) return;
            if (m.State != Machine.StatePreparation)
            {
                Program.Log("vend: state changed to " + m.State + ", selection " + m.VendSel + " abandoned");
                m.Vending = false;
                return;
            }
            if (now < m.VendEnd) return;
            bool sale = m.VendType == TypeNormal || m.VendType == TypeMenu;
            m.Vending = false;
            m.State = Machine.StateReady;
            SelectionSales s = m.SalesOf(m.VendSel);
            if (sale && (m.CmdA & 0x04) == 0 && m.CurrentForm != FormProg)
            {
                m.Credit = Math.Max(0, m.Credit - m.VendPrice);
                if (m.Credit == 0 && m.CreditType == Machine.CreditTypeCashless) m.RBytes.Remove(31);   // key taken out
                if (m.Credit == 0) m.CreditType = 0;
                s.Count++;
                s.Money += m.VendPrice;
            }
            else if (sale || m.VendType == TypeFreeVend) s.FreeCount++;
            else s.TestCount++;
            Program.Log("vend: selection " + m.VendSel + " done, credit " + m.Credit);
        }

        /// <summary>The 'E' message of one R reply: [33] length 10, [34..41] card id, [42..43] code LE.</summary>
        public static void QueueDoorRequest(Machine m, int code, ulong card)
        {
            var e = new byte[12];
            e[0] = (byte)'E';
            e[1] = 10;
            for (int i = 0; i < 8; i++) e[2 + i] = (byte)(card >> (8 * i));
            e[10] = (byte)code;
            e[11] = (byte)(code >> 8);
            m.PendingMessage = e;
        }
    }

    /// <summary>The typed commands of vending: refuse, cashless, door, sales.</summary>
    static class VendCommands
    {
        static int Arg(string[] w, int i, int def)
        {
            return w.Length > i && int.TryParse(w[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : def;
        }

        /// <summary>Runs one of the commands above; returns its acknowledgement.</summary>
        public static string Run(string[] w, Machine m)
        {
            lock (m)
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "refuse":
                        {
                            int sel = Arg(w, 1, -1);
                            if (sel < 0) return "refuse needs a selection number (0 = accept all)";
                            if (sel == 0) { m.RefusedSelections.Clear(); return "all selections accepted"; }
                            if (m.RefusedSelections.Remove(sel)) return "selection " + sel + " accepted again";
                            m.RefusedSelections.Add(sel);
                            return "selection " + sel + " refused";
                        }
                    case "cashless":
                        m.Credit = Math.Max(0, Arg(w, 1, 0));
                        m.CreditType = Machine.CreditTypeCashless;
                        m.RBytes[31] = 0x01;    // R[31] bit 0: cashless 1 present (its price list)
                        return "credit " + m.Credit + " (cashless)";
                    case "door":
                        {
                            int code = Arg(w, 1, -1);
                            if (code < 0 || code > 65535) return "door needs a code 0-65535";
                            ulong card = w.Length > 2 && ulong.TryParse(w[2], out ulong c) ? c : 0x0102030405060708UL;
                            CpuBoard.QueueDoorRequest(m, code, card);
                            return "card " + card + " asks to open the door with code " + code + " (next R reply)";
                        }
                    case "sales":
                        {
                            var sb = new StringBuilder("sales:");
                            foreach (var kv in m.Sales)
                                sb.AppendFormat(" sel {0}: {1} paid {2} cents, {3} free, {4} tests;", kv.Key, kv.Value.Count, kv.Value.Money, kv.Value.FreeCount, kv.Value.TestCount);
                            return m.Sales.Count == 0 ? "no sales yet" : sb.ToString();
                        }
                    default:
                        return "unknown command '" + w[0] + "'";
                }
            }
        }
    }
}

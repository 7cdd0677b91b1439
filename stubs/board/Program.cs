// STAND-IN for the coffee machine's boards, for running galneTra on a PC under Mono:
//   COM2 (115200): the controller board ("CPU"), CpuBoard.cs
//   COM4 (9600):   the touch keyboard board, KeyBoard.cs
// It makes two pseudo-terminals and links them as COM2 and COM4 in the folder given on the
// command line (the program's working folder: Mono opens a port name relative to it), answers
// the program's frames, and takes typed commands on standard input (see Help).
//   mono board.exe [-v] <folder>      (-v: print every frame to stderr)
using System;
using System.Globalization;
using System.Threading;

namespace BoardStandIn
{
    /// <summary>
    /// Main builds the one Machine first, because the CpuBoard and KeyBoard constructors start
    /// their reader threads at once and frames can arrive from then on. Typed lines are split on
    /// spaces and tabs and handed to Command, which changes the Machine only inside lock(m), the
    /// same lock CpuBoard.Handle holds while it builds a reply, so a typed change lands between two
    /// replies and never in the middle of one. A missing or unparsable number falls back to the
    /// default given to Arg. A null acknowledgement ends the loop, and the COM2 and COM4 links are
    /// then removed.
    /// </summary>
    static class Program
    {
        const string Help =
@"board stand-in commands:
  prog            press the Prog key once (R byte 21 = 1)
  key N [ms]      press selection key N (1-24) on the keyboard board, then release; held for
                  ms (repeating every 100 ms) or a 250 ms tap; descaling buttons want >= 400
  sugar+ | sugar- press a sugar key (a tap)
  credit N        set the credit to N cents (coin)
  state N         set the machine state byte (2 = ready, 6 = error, 21 = descaling ...)
  error N [C]     error N with type letter C (state 6); 'state 2' clears it
  eva A B C       EVA-DTS params the next P reply carries (0 0 0 = the program keeps its own)
  price S C [L]   selection S costs C cents in price list L (0-3; default all) on the board, and
                  the board asks the program to read its prices (R byte 27 bit 7 until U)
  rbyte I [V]     R reply byte I (2-31) is always V; without V the override is removed
  descaling       start a descaling cycle (state 21; buttons: key 1 / key 13 with 600 ms)
  refuse N        the board refuses selection N (again: accepts it; 'refuse 0' accepts all)
  cashless N      credit N cents on a cashless key (each vend approved 1 s later: V answer 'W')
  door CODE [ID]  an RFID card asks to open the door (R message 'E'); type CODE on the keys
  sales           the board's own sales counters per selection
" + AuditCommands.Help + @"
" + BackgroundCommands.Help + @"
  status          show the board's state
  help            this text
  quit            stop the stand-in";

        static readonly object logLock = new object();
        public static void Log(string s) { lock (logLock) Console.Error.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + s); }
        public static string Hex(byte[] b) => BitConverter.ToString(b).Replace('-', ' ');

        static int Main(string[] args)
        {
            bool verbose = false;
            string folder = null;
            foreach (var a in args)
                if (a == "-v") verbose = true; else folder = a;
            if (folder == null) { Console.Error.WriteLine("usage: mono board.exe [-v] <folder>"); return 2; }
            folder = System.IO.Path.GetFullPath(folder);

            var m = new Machine();
            var com2 = new Pty("COM2", folder);
            var com4 = new Pty("COM4", folder);
            var cpu = new CpuBoard(com2, m, verbose);
            var kb = new KeyBoard(com4, verbose);
            Console.WriteLine("board stand-in: COM2 -> " + com2.SlavePath + ", COM4 -> " + com4.SlavePath + " in " + folder);
            Console.WriteLine(Help);

            string line;
            while (true)
            {
                line = Console.ReadLine();
                if (line == null) { Thread.Sleep(Timeout.Infinite); }   // no terminal: keep serving
                string[] w = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                string ack = Command(w, m, kb);
                if (ack == null) break;
                Console.WriteLine("ok: " + ack);
            }
            Libc.unlink(System.IO.Path.Combine(folder, "COM2"));
            Libc.unlink(System.IO.Path.Combine(folder, "COM4"));
            return 0;
        }

        static int Arg(string[] w, int i, int def)
        {
            return w.Length > i && int.TryParse(w[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : def;
        }

        /// <summary>Runs one typed command; returns the acknowledgement, or null for quit.</summary>
        static string Command(string[] w, Machine m, KeyBoard kb)
        {
            switch (w[0].ToLowerInvariant())
            {
                case "quit": case "exit": return null;
                case "help": case "?": Console.WriteLine(Help); return "help";
                case "prog":
                    lock (m) m.PendingKeypad = 1;
                    return "Prog key pressed (next R reply)";
                case "key":
                    {
                        int n = Arg(w, 1, 0);
                        if (n < 1 || n > 24) return "key needs a number 1-24";
                        kb.Press(n, 0, Arg(w, 2, 0));
                        return "key " + n + " pressed and released";
                    }
                case "sugar+": kb.Press(0, 0x01, 0); return "sugar+ pressed and released";
                case "sugar-": kb.Press(0, 0x02, 0); return "sugar- pressed and released";
                case "credit":
                    lock (m) { m.Credit = Math.Max(0, Arg(w, 1, 0)); m.CreditType = 1; }
                    return "credit " + m.Credit;
                case "state":
                    lock (m) { m.State = (byte)Arg(w, 1, m.State); if (m.State != 6) m.ErrorCode = 0; }
                    return "state " + m.State;
                case "error":
                    lock (m)
                    {
                        m.State = 6; m.ErrorCode = (byte)Arg(w, 1, 1);
                        m.ErrorType = w.Length > 2 ? w[2][0] : ' ';
                        return "error " + m.ErrorCode + m.ErrorType;
                    }
                case "eva":
                    lock (m)
                    {
                        for (int i = 0; i < 3; i++) m.EvaParamsForP[i] = Arg(w, i + 1, 0);
                        return "next P reply carries EVA params " + string.Join(" ", m.EvaParamsForP);
                    }
                case "price":
                    {
                        int sel = Arg(w, 1, 0), cents = Arg(w, 2, -1), list = Arg(w, 3, -1);
                        lock (m)
                        {
                            for (int l = 0; l < 4; l++)
                            {
                                if (list >= 0 && l != list) continue;
                                if (sel < 1 || sel > m.Prices[l].Length || cents < 0 || cents > 65534)
                                    return "price needs a selection 1-" + m.Prices[l].Length + " and cents (prices are learned from the p and a frames)";
                                m.Prices[l][sel - 1] = (ushort)cents;
                            }
                            m.StatusFlagsB |= 0x80;
                        }
                        return "selection " + sel + " costs " + cents + (list >= 0 ? " in list " + list : " in all lists") + "; new prices flagged";
                    }
                case "rbyte":
                    {
                        int i = Arg(w, 1, -1);
                        if (i < 2 || i > 31) return "rbyte needs an index 2-31";
                        lock (m)
                        {
                            if (w.Length > 2) m.RBytes[i] = (byte)Arg(w, 2, 0); else m.RBytes.Remove(i);
                        }
                        return w.Length > 2 ? "R byte " + i + " = " + Arg(w, 2, 0) : "R byte " + i + " back to the board's value";
                    }
                case "descaling": lock (m) return m.DescalingStart();
                case "mute": case "unmute": case "snack": case "tmon": return BackgroundCommands.Run(w, m);   // CpuBoard.Background.cs
                case "coin": case "tubes": case "xtra": return AuditCommands.Command(w, m);   // CpuBoard.Audit.cs
                case "refuse": case "cashless": case "door": case "sales": return VendCommands.Run(w, m);
                case "status":
                    lock (m)
                        return string.Format("state {0}, credit {1}, form {2}, EVA {3}/{4}/{5}, {6} selection names, LEDs {7:X2} {8:X2} {9:X2}, clock {10:yyyy-MM-dd HH:mm:ss}, list 0 prices {11}",
                            m.State, m.Credit, m.CurrentForm, m.EvaParams[0], m.EvaParams[1], m.EvaParams[2],
                            m.SelNames.Count, kb.LedA, kb.LedB, kb.LedC, m.Now, string.Join(" ", m.Prices[0]));
                default:
                    return "unknown command '" + w[0] + "' (type help)";
            }
        }
    }
}

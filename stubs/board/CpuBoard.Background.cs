// STAND-IN (board stand-in, see Program.cs): the controller board's side of the program's
// background work, and the keyboard board's LEDs.
//   mute / unmute   the controller board stops answering on COM2 and comes back (the program's
//                   status polling times out: ComError), as if it were switched off and on.
//   Z 0x01          snack availability of the Xtra unit: [2]=1, [3]=0, [4] bit0 = full report
//                   (the board's first one; later ones report changes), [5..20] 2 bits a slot, A first,
//                   high bits first, 3 = available, 0 = sold out. Typed: snack N out|in.
//   TMON            the remote monitoring module behind the board. It asks through R bytes 29
//                   (3 = the whole settings XML, 2 = selection R[30], 1 = it has an XML to
//                   write) and 30; the program answers G18 chunks (seq LE [5..6], last [7],
//                   text [8..]) ending in <CRC>c=XXXX;</CRC>, CRC-16/CCITT-FALSE over the root's
//                   content (or from the first <VMCSel S= for a selection) up to <CRC>; it reads
//                   the module's XML with G16 (seq [5..6]; reply [4] last, [5..] text) and
//                   reports a failed merge with G17 ([5] code). Typed: tmon read | sel N |
//                   write S C (selection S costs C in price list 1; the XML also asks the
//                   program for that selection's display name, which comes back in G18).
//   'I' on COM4     LED bits of keys 1-24 and the program's state byte, printed when they change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BoardStandIn
{
    partial class Machine
    {
        public bool Muted = false;                  // typed mute: COM2 answers nothing
        public bool[] SnackSoldOut = new bool[64];  // Xtra snack slots A.. (typed snack N out|in)
        public bool SnackFullReportSent = false;    // Z 0x01 [4] bit0 on the first report only
        public byte TmonAsked = 0;                  // the request last put in R[29] (3, 2 or 1)
        public byte[] TmonOut = new byte[0];        // the module's XML, sent in G16 chunks
        public List<byte> TmonIn = new List<byte>(); // the program's XML, from G18 chunks
        public int TmonInChunks = 0;
        public const int TmonChunk = 200;           // G16 text bytes per reply
    }

    partial class CpuBoard
    {
        /// <summary>Z 0x01 reply body ([2] onwards): every slot's state, 2 bits each.</summary>
        byte[] SnackReply()
        {
            var b = new byte[19];
            b[0] = 0x01;                                    // [2] sub-command
            b[2] = (byte)(m.SnackFullReportSent ? 0 : 1);   // [4] full report
            m.SnackFullReportSent = true;
            for (int s = 0; s < 64; s++)
                if (!m.SnackSoldOut[s]) b[3 + s / 4] |= (byte)(3 << (6 - 2 * (s % 4)));
            return b;
        }

        /// <summary>G16/G17/G18: the monitoring module's XML exchange.</summary>
        void HandleTmonG(byte[] f)
        {
            int seq = f[5] | (f[6] << 8);
            switch (f[3])
            {
                case 16:   // the program reads the module's XML, chunk seq
                    {
                        int from = Math.Min(seq * Machine.TmonChunk, m.TmonOut.Length);
                        int n = Math.Min(Machine.TmonChunk, m.TmonOut.Length - from);
                        bool last = from + n >= m.TmonOut.Length;
                        var b = new byte[3 + n];
                        b[0] = 16; b[2] = (byte)(last ? 1 : 0);
                        Array.Copy(m.TmonOut, from, b, 3, n);
                        if (last)
                        {
                            m.RBytes.Remove(29); m.RBytes.Remove(30);
                            Program.Log("TMON: the module's XML sent to the program (" + m.TmonOut.Length + " bytes, " + (seq + 1) + " chunks)");
                        }
                        Send(b);
                    }
                    break;
                case 17:
                    m.RBytes.Remove(29); m.RBytes.Remove(30);
                    Program.Log("TMON: the program reports error " + f[5] + " on the module's XML");
                    Send(17, 0, 0);
                    break;
                case 18:   // the program sends its XML, chunk seq
                    if (seq == 0)
                    {
                        m.TmonIn.Clear(); m.TmonInChunks = 0;
                        if (m.TmonAsked != 1) { m.RBytes.Remove(29); m.RBytes.Remove(30); }   // request taken
                    }
                    for (int i = 8; i < f.Length - 1; i++) m.TmonIn.Add(f[i]);
                    m.TmonInChunks++;
                    if (f[7] != 0) Program.Log(TmonReceived());
                    Send(18, 0, 0);
                    break;
            }
        }

        /// <summary>The program's XML is complete: its CRC is checked and what it holds is told.</summary>
        string TmonReceived()
        {
            string xml = Encoding.ASCII.GetString(m.TmonIn.ToArray());
            Match crc = Regex.Match(xml, "<CRC>c=([0-9A-F]{4});</CRC>");
            string root = "<quaradexVMCSettings>";
            int start = m.TmonAsked == 2 ? xml.IndexOf("<VMCSel S=") : xml.IndexOf(root) + root.Length;
            int end = xml.IndexOf("<CRC>");
            string check = "no CRC";
            if (crc.Success && start >= 0 && end >= start)
            {
                ushort mine = Crc16(Encoding.ASCII.GetBytes(xml), start, end);
                check = "CRC " + crc.Groups[1].Value + (mine.ToString("X4") == crc.Groups[1].Value ? " ok" : " WRONG (board: " + mine.ToString("X4") + ")");
            }
            var sb = new StringBuilder("TMON: XML from the program, " + xml.Length + " bytes in " + m.TmonInChunks + " chunks, " + check + ";");
            foreach (Match sel in Regex.Matches(xml, "<VMCSel S=\"(\\d+)\">(.*?)</VMCSel>"))
            {
                Match dn = Regex.Match(sel.Groups[2].Value, "(?:^|;)DN=\"([^\"]*)\";");
                Match p1 = Regex.Match(sel.Groups[2].Value, "(?:^|;)P1=(\\d+);");
                sb.Append(" sel " + sel.Groups[1].Value + (dn.Success ? " '" + dn.Groups[1].Value + "'" : "") + (p1.Success ? " P1=" + p1.Groups[1].Value : ""));
            }
            if (verbose) sb.Append("\n" + xml.Replace("\r", "\n"));
            return sb.ToString();
        }

        /// <summary>CRC-16/CCITT-FALSE of b[start] up to, not including, b[end].</summary>
        static ushort Crc16(byte[] b, int start, int end)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < end; i++)
            {
                crc ^= (ushort)(b[i] << 8);
                for (int k = 0; k < 8; k++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }

    partial class KeyBoard
    {
        string ledsShown = "";

        /// <summary>An 'I' frame: LEDs of keys 1-24 ('*' lit) and the state byte, when changed.</summary>
        void ShowLeds()
        {
            var sb = new StringBuilder();
            byte[] g = { LedA, LedB, LedC };
            for (int k = 0; k < 24; k++)
                sb.Append((g[k / 8] & (1 << (k % 8))) != 0 ? '*' : '.').Append(k % 8 == 7 && k < 23 ? " " : "");
            string leds = sb + "  state " + LedState;
            if (leds == ledsShown) return;
            ledsShown = leds;
            Program.Log("COM4: LEDs 1-24 " + leds);
        }
    }

    static class BackgroundCommands
    {
        public const string Help =
@"  mute | unmute   the controller board stops answering (ComError) / answers again
  snack N out|in  Xtra snack slot N (1-64, A = 1) sold out / available (Z 0x01; needs xtra 1)
  tmon read       the monitoring module asks for the settings XML (R byte 29 = 3)
  tmon sel N      ... for selection N's XML (R bytes 29 = 2, 30 = N)
  tmon write S C  the module writes: selection S costs C in price list 1, and asks its name";

        static int Num(string[] w, int i, int def) =>
            w.Length > i && int.TryParse(w[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : def;

        public static string Run(string[] w, Machine m)
        {
            lock (m)
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "mute": m.Muted = true; return "the controller board is silent";
                    case "unmute": m.Muted = false; return "the controller board answers again";
                    case "snack":
                        {
                            int n = Num(w, 1, 0);
                            if (n < 1 || n > 64 || w.Length < 3 || (w[2] != "out" && w[2] != "in"))
                                return "snack needs a slot 1-64 and out or in";
                            m.SnackSoldOut[n - 1] = w[2] == "out";
                            return "snack slot " + (char)('A' + n - 1) + " (" + n + ") " + (w[2] == "out" ? "sold out" : "available");
                        }
                    case "tmon":
                        {
                            string what = w.Length > 1 ? w[1] : "";
                            if (what == "read") m.TmonAsked = 3;
                            else if (what == "sel" && Num(w, 2, 0) >= 1) m.TmonAsked = 2;
                            else if (what == "write" && Num(w, 2, 0) >= 1 && Num(w, 3, -1) >= 0)
                            {
                                m.TmonAsked = 1;
                                string xml = "<?xml version=\"1.0\"?>\r<quaradexVMCSettings>\r<VMCSel S=\"" + Num(w, 2, 0) + "\">P1=" + Num(w, 3, 0) + ";DN=?;</VMCSel>\r</quaradexVMCSettings>\r";
                                m.TmonOut = Encoding.ASCII.GetBytes(xml);
                            }
                            else return "tmon read | tmon sel N | tmon write S C";
                            m.RBytes[29] = m.TmonAsked;
                            m.RBytes[30] = (byte)(what == "sel" ? Num(w, 2, 0) : 0);
                            return "TMON request " + m.TmonAsked + " in R bytes 29-30";
                        }
                }
                return null;
            }
        }
    }
}

// STAND-IN support (board stand-in): a pseudo-terminal whose slave side the program opens as a
// serial port (COM2 / COM4 are symlinks to the slave device). The stand-in reads and writes the
// master side. It keeps its own slave fd open so the pty stays alive while the program closes
// and reopens the port (restart).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace BoardStandIn
{
    static class Libc
    {
        public const int O_RDWR = 2, O_NOCTTY = 0x100, TCSANOW = 0;
        [DllImport("libc", SetLastError = true)] public static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] public static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] public static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] public static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] public static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] public static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] public static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] public static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] public static extern int tcsetattr(int fd, int when, byte[] termios);
        [DllImport("libc")] public static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] public static extern int symlink(string target, string linkpath);
        [DllImport("libc", SetLastError = true)] public static extern int unlink(string path);
    }

    class Pty
    {
        public readonly string Name;      // "COM2"
        public readonly string SlavePath; // "/dev/pts/N"
        readonly int master, slave;
        readonly object writeLock = new object();

        public Pty(string name, string folder)
        {
            Name = name;
            master = Libc.posix_openpt(Libc.O_RDWR | Libc.O_NOCTTY);
            if (master < 0 || Libc.grantpt(master) != 0 || Libc.unlockpt(master) != 0)
                throw new Exception("posix_openpt failed, errno " + Marshal.GetLastWin32Error());
            SlavePath = Marshal.PtrToStringAnsi(Libc.ptsname(master));
            slave = Libc.open(SlavePath, Libc.O_RDWR | Libc.O_NOCTTY);
            if (slave < 0) throw new Exception("cannot open " + SlavePath);
            var t = new byte[256];   // struct termios, with room to spare
            Libc.tcgetattr(slave, t);
            Libc.cfmakeraw(t);
            Libc.tcsetattr(slave, Libc.TCSANOW, t);
            string link = System.IO.Path.Combine(folder, name);
            Libc.unlink(link);
            if (Libc.symlink(SlavePath, link) != 0)
                throw new Exception("cannot create link " + link);
        }

        /// <summary>Starts a thread that hands every received chunk to onData.</summary>
        /// <summary>Reads frames that begin with <paramref name="start"/> and carry their total
        /// length at [2]; bytes before a start byte are dropped.</summary>
        public void StartReader(byte start, Action<byte[]> onFrame)
        {
            var th = new Thread(() =>
            {
                var buf = new byte[4096];
                var rx = new List<byte>();
                while (true)
                {
                    long n = (long)Libc.read(master, buf, (IntPtr)buf.Length);
                    if (n <= 0) { Thread.Sleep(20); continue; }
                    for (int i = 0; i < n; i++)
                    {
                        if (rx.Count == 0 && buf[i] != start) continue;
                        rx.Add(buf[i]);
                        if (rx.Count == 3 && rx[2] < 4) { rx.Clear(); continue; }
                        if (rx.Count >= 3 && rx.Count == rx[2])
                        {
                            byte[] f = rx.ToArray();
                            rx.Clear();
                            onFrame(f);
                        }
                    }
                }
            });
            th.IsBackground = true;
            th.Name = Name;
            th.Start();
        }

        public void Write(byte[] data)
        {
            lock (writeLock)
            {
                int done = 0;
                while (done < data.Length)
                {
                    var chunk = new byte[data.Length - done];
                    Array.Copy(data, done, chunk, 0, chunk.Length);
                    long n = (long)Libc.write(master, chunk, (IntPtr)chunk.Length);
                    if (n <= 0) { Thread.Sleep(5); continue; }
                    done += (int)n;
                }
            }
        }
    }
}

/*
 * Starts the application: it prelinks the native calls declared on OSMemoryInformation, shows any
 * failure in a message box, then runs the main form.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using galneTra;
using System.Runtime.InteropServices;

namespace galneTra
{
    static class Program
    {
        [MTAThread]
        static void Main(string[] args)
        {
            try { var info = new OSMemoryInformation(); Marshal.PrelinkAll(info.GetType()); }
            catch(Exception ex) { MessageBox.Show(ex.Message); }

            Application.Run(new Form00Main());
        }
    }
}

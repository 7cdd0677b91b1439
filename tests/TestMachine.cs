using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using galneTra;
using galneTra.Prog;
using Xunit;

/// <summary>
/// What the tests share beside UserScreenTests' machine and loopback lines: their teardown, the
/// clock's loops, the shipped settings file with edits, reflection on the program's private
/// members, and the programming menu FormProg01 as the tests drive it.
/// </summary>
internal static class TestMachine
{
    // ---- the machine ----

    /// <summary>
    /// What UserScreenTests.InitMachine and NewComOnLines made: VMCcom's timer (when com was
    /// made), the two lines, and the machine's folder.
    /// </summary>
    internal static void TearDown(VMCcom com, UserScreenTests.Line cpuLine, UserScreenTests.Line touchLine, string root)
    {
        com?.myInterruptTimer.Dispose();
        cpuLine.Dispose();
        touchLine.Dispose();
        if (Directory.Exists(root))
        {
            Directory.Delete(root, true);
        }
    }

    // ---- the clock ----

    /// <summary>
    /// tick run n times.
    /// </summary>
    internal static void Ticks(int n, Action tick)
    {
        for (int i = 0; i < n; i++)
        {
            tick();
        }
    }

    /// <summary>
    /// tick run until done holds after one of them, at most max times; whether it did.
    /// </summary>
    internal static bool TickUntil(Func<bool> done, int max, Action tick)
    {
        for (int i = 0; i < max; i++)
        {
            tick();
            if (done())
            {
                return true;
            }
        }
        return false;
    }

    // ---- the settings file ----

    /// <summary>
    /// The shipped settings file, with each pair of texts in edits replaced.
    /// </summary>
    internal static string Shipped(params string[] edits)
    {
        string s = File.ReadAllText(SettingsFileTests.priv_shippedSettingsFile());
        for (int i = 0; i < edits.Length; i += 2)
        {
            Assert.Contains(edits[i], s);
            s = s.Replace(edits[i], edits[i + 1]);
        }
        return s;
    }

    /// <summary>
    /// The settings file as saved, loaded again.
    /// </summary>
    internal static VMCdataFile Reloaded()
    {
        VMCdataFile back = new VMCdataFile();
        Assert.Equal(0, back.loadFirstDA2FromCalvivelDataFolder(VMCdataFile.eReadOption.full));
        return back;
    }

    // ---- reflection ----

    internal static object Field(object o, string name)
    {
        return o.GetType().GetField(name, UserScreenTests.ANY).GetValue(o);
    }

    internal static object Call(object o, string name, params object[] args)
    {
        return o.GetType().GetMethod(name, UserScreenTests.ANY).Invoke(o, args);
    }

    // ---- the programming menu ----

    /// <summary>
    /// The menu's elements (its internal ProgEl), those of the tree it has built.
    /// </summary>
    internal static IEnumerable<Element> Elements(FormProg01 prog)
    {
        int n = (int)Field(prog, "numTotNodes");
        return ((Array)Field(prog, "myProgEl")).Cast<object>().Take(n).Where(e => e != null).Select(e => new Element(e));
    }

    /// <summary>
    /// An element of the menu, its fields read by reflection.
    /// </summary>
    internal sealed class Element
    {
        private readonly object el;

        public Element(object el)
        {
            this.el = el;
        }

        private T Get<T>(string field)
        {
            return (T)Field(el, field);
        }

        public TreeNode pNode => Get<TreeNode>("pNode");
        public string ParamKey => Get<string>("ParamKey");
        public byte SelNum => Get<byte>("SelNum");
        public byte ArrayIndex => Get<byte>("ArrayIndex");
        public decimal value => Get<decimal>("value");
        public decimal[] ComboValues => Get<decimal[]>("ComboValues");
        public string AdditionalParam1 => (string)Call(el, "getAdditionalParam1");
    }

    /// <summary>
    /// The menu disposed with its clock, which is not one of its components: left running, it
    /// would go on ticking in other tests' message loops. Nothing when there is no menu.
    /// </summary>
    internal static void CloseMenu(FormProg01 prog)
    {
        if (prog != null)
        {
            ((Timer)Field(prog, "myTimer")).Dispose();
            prog.Dispose();
        }
    }

    /// <summary>
    /// The button of the node selected.
    /// </summary>
    internal static void Click(FormProg01 prog)
    {
        Call(prog, "paramButton_Click", null, null);
    }

    internal static void Save(FormProg01 prog)
    {
        Call(prog, "buttonSave_Click", null, null);
    }

    internal static string Desc(FormProg01 prog)
    {
        return ((Label)Field(prog, "labelParamDesc")).Text;
    }

    /// <summary>
    /// The menu's timer task.
    /// </summary>
    internal static string Task(FormProg01 prog)
    {
        object task = Field(prog, "timerTask");
        return Call(task, "what").ToString();
    }

    /// <summary>
    /// One tick of the menu's 250 ms timer, then tick (VMCcom's 100 ms one).
    /// </summary>
    internal static void ProgTick(FormProg01 prog, Action tick)
    {
        Call(prog, "myTimerTick", null, null);
        tick();
    }
}

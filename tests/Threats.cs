using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The shared threats window as the tests read it.
/// </summary>
static class Threats
{
    public static List<string[]> Rows()
    {
        return GlobalClass.NewFrmthret == null ? new List<string[]>() : GlobalClass.NewFrmthret.lstvw1.Items.Cast<ListViewItem>()
            .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToList();
    }

    public static void Reset()
    {
        if (GlobalClass.NewFrmthret != null) GlobalClass.NewFrmthret.Dispose();
        GlobalClass.NewFrmthret = null;
        GlobalClass.BNewFrmthret = false;
    }

    /// <summary>
    /// Runs a scan that pumps while the threats window is open on a thread of its own, and lets it
    /// go once it has reported.
    /// </summary>
    public static void RunReleased(ThreadStart scan)
    {
        Thread thread = new Thread(scan);
        thread.Start();
        for (int i = 0; i < 200 && thread.IsAlive && !GlobalClass.BNewFrmthret; i++) Thread.Sleep(50);
        Thread.Sleep(300);
        GlobalClass.BNewFrmthret = false;
        Assert.True(thread.Join(20000));
    }
}

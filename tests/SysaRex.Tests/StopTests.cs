using System.IO;
using System.Threading;
using sysarex;
using Xunit;

// Under Mono, Application.Exit ends only the message loop of a process's first tray: tests/run runs
// this class in a process of its own, apart from the shared tray.
public class StopTests
{
    [Fact]
    public void StopEventFromAnotherProgramEndsTheTray()
    {
        Tray tray = new Tray();
        tray.Stop(() => new EventWaitHandle(false, EventResetMode.AutoReset, "StopFFtray").Set());
        Assert.False(tray.Icon.Visible);
        string log = File.ReadAllText(new SysaRexLog().LogPath());
        Assert.Contains("HTTP server stopped.", log.Substring(log.LastIndexOf("Exit request from outside detected.")));
    }
}

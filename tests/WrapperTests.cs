using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using RegWrapperP;
using SyD.Shareware;
using Xunit;

// The tests share the evaluation record, the thread's culture and the proxy: one class, so none runs in parallel.
public class WrapperTests
{
    static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    static readonly string Record = Path.Combine(AppData, "ShareIt", "{9A5EF40C-3B66-4aca-8CE1-66930D8C5747}");
    static readonly string BanList = Path.Combine(AppData, "CCDISP", "CCDISP_x2.dat");
    /// <summary>
    /// Port 0 lets the system pick a free port, which Port reads back. xUnit builds a new instance
    /// for each test, so each test has its own server and its own Refused count.
    /// </summary>
    readonly LicenceServer.Server server = new LicenceServer.Server(0, false);

    public WrapperTests()
    {
        Registration.PaidUser = null;
        File.Delete(Record);
        File.Delete(BanList);
        // The proxy stays on the stand-in, so a request sent while http_proxy is unset still stays here and is counted.
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.Port);
    }

    /// <summary>
    /// Gives a wrapper after Start(false), as the host runs it without --show.
    /// </summary>
    static IMyManagedInterface Started()
    {
        IMyManagedInterface w = new Wrapper();
        w.Start(false);
        return w;
    }

    [Fact]
    public void StartBeginsTheEvaluationInEnglishAndEndGivesTheCultureBack()
    {
        // The culture is set to de-DE before Start so that the switch to en-US, and back at End,
        // can be seen. The second Started() finds the record the first one wrote, so FirstTime is
        // false.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        IMyManagedInterface w = Started();
        Assert.True(w.FirstTime());
        Assert.Equal("en-US", Thread.CurrentThread.CurrentCulture.Name);
        w.End();
        Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
        Assert.False(Started().FirstTime());
    }

    [Fact]
    public void NewEvaluationIsUnpaidWithItsDaysLeft()
    {
        IMyManagedInterface w = Started();
        Assert.False(w.IsRegistered());
        Assert.Equal("Unregistered", w.RegisteredUser());
        Assert.False(w.IsExpired());
        // The record was created today, so DaysLeft is EvalDays - 0. The text reads 30 only if the
        // wrapper sets EvalDays to 30.
        Assert.Equal("30 evaluation days left.", w.RegistrationStatusText());
    }

    [Fact]
    public void RegisteredVersionIsReadBackInALaterSession()
    {
        Started().SetRegisteredVersion("2.1");
        // The setter writes the version as the record's second line, and the next wrapper's Check
        // reads it back from there.
        Assert.Equal("2.1", Started().GetRegisteredVersion());
    }

    [Fact]
    public void ShowOpensTheReminderWithTheStatusUntilItIsClosed()
    {
        IMyManagedInterface w = Started();
        string shown = null;
        // Show blocks in ShowDialog on this thread. The WinForms timer still ticks in the dialog's
        // message loop, reads the form's only Label, and closes the form so that Show returns.
        // This relies on the reminder being Application.OpenForms[0].
        using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 })
        {
            timer.Tick += delegate
            {
                timer.Stop();
                Form reminder = Application.OpenForms[0];
                shown = reminder.Controls.OfType<Label>().Single().Text;
                reminder.Close();
            };
            timer.Start();
            Assert.True(w.Show());
        }
        Assert.Equal(w.RegistrationStatusText(), shown);
    }

    [Fact]
    public void ConfirmAnswersTheChallengeAndTheAnswerGivesItBack()
    {
        IMyManagedInterface w = new Wrapper();
        // Confirm XORs the challenge with a fixed number, so applying it twice gives back 12345.
        Assert.Equal(12345L ^ 3141592653, w.Confirm(12345));
        Assert.Equal(12345, w.Confirm(w.Confirm(12345)));
    }

    [Fact]
    public void SetItIsRefusedByTheLicenceServerAndSendsNothingWithoutAProxy()
    {
        IMyManagedInterface w = new Wrapper();
        Assert.False(w.SetIt("PC1", "Jo Doe", "KEY-1", "2.1"));
        Assert.Equal(1, server.Refused);
        Environment.SetEnvironmentVariable("http_proxy", null);
        Assert.False(w.SetIt("PC1", "Jo Doe", "KEY-1", "2.1"));
        Assert.Equal(1, server.Refused);
    }

    [Fact]
    public void StartChecksAPaidUserWithTheLicenceServerOnlyThroughAProxy()
    {
        // With a paid user, Start contacts the licence server. Its 403 refusal leads the wrapper
        // to write the ban list file.
        Registration.PaidUser = "Jo Doe";
        Started();
        Assert.Equal(1, server.Refused);
        Assert.True(File.Exists(BanList));

        File.Delete(Record);
        File.Delete(BanList);
        // With both files gone and http_proxy cleared, Start sends nothing and writes no ban list.
        Environment.SetEnvironmentVariable("http_proxy", null);
        Started();
        Assert.Equal(1, server.Refused);
        Assert.False(File.Exists(BanList));
    }
}

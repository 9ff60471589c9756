/*
 * One test a job: each runs the app's own activities on the stand-in device, from its start.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Emulator;
using Project_Carma;
using Xamarin.Essentials;
using Xunit;

public class AppTests
{
    /// <summary>
    /// Standard output is redirected here so the mailed-code lines can be searched. It is
    /// synchronized because those lines are written on the UI thread while the test thread reads.
    /// </summary>
    private readonly StringWriter mail = new StringWriter();
    private readonly string accounts;

    public AppTests()
    {
        // xUnit builds a new instance for each test, so each test gets an empty temp folder for
        // preferences, secure storage and the accounts file.
        Device.DataDirectory = Directory.CreateTempSubdirectory().FullName;
        accounts = Path.Combine(Device.DataDirectory, "accounts.json");
        Environment.SetEnvironmentVariable("INSTA_ACCOUNTS", accounts);
        Accounts("secret");
        // Output is redirected before the first Launch, so everything the app prints from its
        // start lands in mail.
        Console.SetOut(TextWriter.Synchronized(mail));
        // Every test begins on the launcher's activity. Tests that need saved state write it and
        // then call Launch again.
        Device.Launch(typeof(MainActivity).Assembly);
    }

    private void Accounts(string alicePassword)
    {
        // The first account logs in directly with the given password. The second needs a challenge
        // and has an e-mail address; the third needs a challenge but has no address.
        File.WriteAllText(accounts, "[{\"UserName\":\"alice\",\"Password\":\"" + alicePassword + "\"},"
            + "{\"UserName\":\"bob\",\"Password\":\"hunter2\",\"Email\":\"bob@example.com\",\"Challenge\":true},"
            + "{\"UserName\":\"carl\",\"Password\":\"pw\",\"Challenge\":true}]");
    }

    /// <summary>
    /// Each Device call waits until the UI thread is idle, counting any async handler the tap
    /// starts, so the login's outcome is settled when this returns.
    /// </summary>
    private static void LogIn(string username, string password)
    {
        Device.Type("editText3", username);
        Device.Type("editText4", password);
        Device.Tap("textView14");
    }

    private static string Verify(string code)
    {
        Device.Type("editText1", code);
        Device.Tap("button4");
        return Device.Screen();
    }

    private string[] MailedCodes()
    {
        // Collects every code printed for the challenge account's address, in order: after a
        // resend there are two, and the newest is last.
        return Regex.Matches(mail.ToString(), @"mail to bob@example\.com: code (\d{6})").Select(match => match.Groups[1].Value).ToArray();
    }

    [Fact]
    public async Task StartRestoresSavedLoginAndMovesPasswordToSecureStorage()
    {
        Preferences.Set("username", "alice");
        Preferences.Set("password", "secret");
        // Launching again makes the start-up code read the preferences just written; the
        // constructor's launch ran before they existed.
        Device.Launch(typeof(MainActivity).Assembly);
        string screen = Device.Screen();
        Assert.Contains("editText3 visible \"alice\"", screen);
        Assert.Contains("editText4 visible \"secret\"", screen);
        Assert.Contains("imageView19 visible image http://help-site.example/add.jpg", screen);
        // The password must have left Preferences and moved to SecureStorage, while it still fills
        // the field.
        Assert.Equal("", Preferences.Get("password", ""));
        Assert.Equal("secret", await SecureStorage.GetAsync("password"));
    }

    [Fact]
    public async Task LoginOpensBotAndSavesLoginAndSession()
    {
        // The typed username contains a space and the saved one does not, so the app is expected
        // to drop spaces before logging in.
        LogIn("Al ice", "secret");
        Assert.IsType<BotActivity>(Device.Current);
        Assert.Equal("alice", Preferences.Get("username", ""));
        Assert.Equal("secret", await SecureStorage.GetAsync("password"));
        Assert.Equal("", Preferences.Get("session", ""));
        // The session's JSON state includes the password, so finding it shows the session went to
        // SecureStorage rather than Preferences.
        Assert.Contains("secret", await SecureStorage.GetAsync("session"));
    }

    [Fact]
    public void SavedSessionOpensBotWithoutLoggingInAgain()
    {
        LogIn("alice", "secret");
        // A fresh login with the old password would now fail, so reaching BotActivity shows the
        // saved session was used instead.
        Accounts("changed");
        Device.Launch(typeof(MainActivity).Assembly);
        Device.Tap("textView14");
        Assert.IsType<BotActivity>(Device.Current);
    }

    [Fact]
    public void RefusedLoginToastsServiceMessageAndHidesOverlays()
    {
        LogIn("alice", "wrong");
        string screen = Device.Screen();
        Assert.Contains("toast: The password is wrong", screen);
        Assert.Contains("frameLayout1 invisible", screen);
        Assert.Contains("frameLayout2 invisible", screen);
        // A second refused login on the same screen checks that an unknown username gets the
        // service's own message.
        LogIn("carol", "secret");
        Assert.Contains("toast: No account is named carol", Device.Screen());
        Assert.IsType<MainActivity>(Device.Current);
    }

    [Fact]
    public void HeadingGainsDotsOnceLoginStarts()
    {
        LogIn("alice", "wrong");
        string screen;
        // Polls every 100 ms for up to five seconds, so the test passes as soon as the dotted
        // heading shows once and fails only after the deadline.
        DateTime until = DateTime.UtcNow.AddSeconds(5);
        do
        {
            Thread.Sleep(100);
            screen = Device.Screen();
        }
        while (!screen.Contains("instagram visible \"Signing in.") && DateTime.UtcNow < until);
        Assert.Contains("instagram visible \"Signing in.", screen);
    }

    [Fact]
    public void ChallengeMailsCodeAndShowsCodeEntry()
    {
        // The challenge account without an e-mail address must leave the code-entry frame hidden.
        LogIn("carl", "pw");
        Assert.Contains("frameLayout1 invisible", Device.Screen());
        LogIn("bob", "hunter2");
        string screen = Device.Screen();
        // Exactly one line must be printed, so one challenge login must request exactly one code.
        Assert.Single(MailedCodes());
        Assert.Contains("toast: We sent verify code to this email:\nbob@example.com", screen);
        Assert.Contains("frameLayout2 visible", screen);
    }

    [Fact]
    public async Task VerifyChecksCodeThenOpensBot()
    {
        LogIn("bob", "hunter2");
        string code = MailedCodes().Single();
        Assert.Contains("toast: Verification code is numeric!!!", Verify("12a456"));
        Assert.Contains("toast: Verification code must be 6 digits!!!", Verify("12345"));
        // The wrong code can never match: it is 000000 unless the mailed code is 000000, and then
        // 111111.
        Assert.Contains("toast: Wrong Code", Verify(code == "000000" ? "111111" : "000000"));
        Assert.IsType<MainActivity>(Device.Current);
        // A space inside the code, as in 123 456, must still verify. The device's check compares
        // strings exactly, so the app has to drop the space first.
        Verify(code.Insert(3, " "));
        Assert.IsType<BotActivity>(Device.Current);
        Assert.Contains("bob", await SecureStorage.GetAsync("session"));
    }

    [Fact]
    public void ResendMailsNewCodeThatVerifies()
    {
        LogIn("bob", "hunter2");
        // The resend must print a second line. The newer code, at index 1, replaces the first on
        // the device side, so only that code verifies.
        Device.Tap("button5");
        Assert.Contains("toast: We sent verification code one more time", Device.Screen());
        Verify(MailedCodes()[1]);
        Assert.IsType<BotActivity>(Device.Current);
    }

    [Fact]
    public void AdTapOpensAdPageInBrowser()
    {
        Device.Tap("imageView19");
        Assert.Contains("browser: http://help-site.example/add.html", Device.Screen());
    }

    [Fact]
    public void HelpLinkOpensHelpPageWhoseImageOpensBot()
    {
        // The help link is in the bot layout, so the test logs in first to reach it.
        LogIn("alice", "secret");
        Device.Tap("help");
        // The device's WebView only records the URL it was asked to load, so the screen shows the
        // URL without fetching any page.
        Assert.Contains("webView visible url http://help-site.example/instructions.html", Device.Screen());
        Device.Tap("imageView");
        Assert.IsType<BotActivity>(Device.Current);
    }
}

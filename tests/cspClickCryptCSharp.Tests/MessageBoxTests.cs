/*
 * Checks that failing clsCryption calls show a message box, read here by its title, and return
 * null. CloseMessageBox starts a 50 ms timer before running the call; the first tick that finds an
 * open form stops the timer, records that form's title and closes it, so the blocked call can
 * return.
 */
using System;
using System.Windows.Forms;
using cspClickCryptCSharp;
using Xunit;

// The message boxes need a display: run under xvfb-run -a.
public class MessageBoxTests
{
    // Lets the message box that call shows appear, reads its title and closes it.
    // The timer ticks inside the box's modal loop.
    internal static string CloseMessageBox(Action call)
    {
        string title = null;
        using (var timer = new Timer { Interval = 50 })
        {
            timer.Tick += (sender, e) =>
            {
                // Ticks before the box opens find no form and wait for the next one.
                if (Application.OpenForms.Count == 0)
                    return;
                // Stopping first means only one box is read and closed.
                timer.Stop();
                title = Application.OpenForms[0].Text;
                Application.OpenForms[0].Close();
            };
            timer.Start();
            call();
        }
        // Stays null when the call showed no form.
        return title;
    }

    [Fact]
    public void DecryptWithEmptyPasswordAsksForIt()
    {
        string result = "";

        string title = CloseMessageBox(() => result = new clsCryption().decryptFromElmetroEncryption("", "AAAA", ""));

        Assert.Equal("C# test program", title);
        Assert.Null(result);
    }

    [Fact]
    public void EncryptRefusedByTheLibraryShowsItsErrorCode()
    {
        string result = "";

        string title = CloseMessageBox(() => result = new clsCryption().encryptFromElmetroEncryption("", "안녕하세요", ""));

        Assert.Equal("에러 코드 : 1", title);
        Assert.Null(result);
    }

    [Fact]
    public void DamagedTextShowsTheErrorAndGivesNoText()
    {
        var cryption = new clsCryption();
        // A successful round trip runs on this same instance before the damaged text is decrypted.
        cryption.decryptFromElmetroEncryption("password", cryption.encryptFromElmetroEncryption("password", "안녕하세요", ""), "");
        string result = "";

        string title = CloseMessageBox(() => result = cryption.decryptFromElmetroEncryption("password", "AAAA", ""));

        Assert.Equal("에러 코드 : 3", title);
        Assert.Null(result);
    }
}

using cspClickCryptCSharp;
using Xunit;

public class clsCryptionTests
{
    // "안녕하세요" is 15 bytes in UTF-8 (odd), "password" is 8 bytes.
    const string Text = "안녕하세요";

    // In "مرحبا بالعالم" some UTF-8 bytes D8 fall where a UTF-16 read would take them for lone surrogates.
    [Theory]
    [InlineData(Text)]
    [InlineData("مرحبا بالعالم")]
    public void RoundTripGivesTheTextBack(string text)
    {
        string encrypted = new clsCryption().encryptFromElmetroEncryption("password", text, "");

        // Rules out a call that hands its input back unchanged.
        Assert.NotEqual(text, encrypted);
        Assert.Equal(text, new clsCryption().decryptFromElmetroEncryption("password", encrypted, ""));
    }

    [Fact]
    public void WrongPasswordDoesNotGiveTheTextBack()
    {
        string encrypted = new clsCryption().encryptFromElmetroEncryption("password", Text, "");

        string result = "";

        // A wrong password may raise a message box; closing it keeps the test from blocking.
        MessageBoxTests.CloseMessageBox(() => result = new clsCryption().decryptFromElmetroEncryption("passw0rd", encrypted, ""));

        // The result may be null or other text.
        Assert.NotEqual(Text, result);
    }
}

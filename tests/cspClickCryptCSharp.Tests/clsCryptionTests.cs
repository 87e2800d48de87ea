using cspClickCryptCSharp;
using Xunit;

public class clsCryptionTests
{
    // "안녕하세요" is 15 bytes in UTF-8 (odd), "password" is 8 bytes.
    const string Text = "안녕하세요";

    [Fact]
    public void RoundTripGivesTheTextBack()
    {
        string encrypted = new clsCryption().encryptFromElmetroEncryption("password", Text, "");

        Assert.NotEqual(Text, encrypted);
        Assert.Equal(Text, new clsCryption().decryptFromElmetroEncryption("password", encrypted, ""));
    }

    [Fact]
    public void WrongPasswordDoesNotGiveTheTextBack()
    {
        string encrypted = new clsCryption().encryptFromElmetroEncryption("password", Text, "");

        Assert.NotEqual(Text, new clsCryption().decryptFromElmetroEncryption("passw0rd", encrypted, ""));
    }
}

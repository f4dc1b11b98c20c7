using System;
using Management;
using Xunit;

public class JhEncryptTests
{
    [Fact]
    public void RoundTripGivesOneAsciiLine()
    {
        // The text mixes \n, \r\n, backslashes and non-ASCII characters. The encrypted form must
        // still be one ASCII line.
        string text = "D:\\DratelixWorkSpace\n用户 password male 2000/1/2 D:\\\r\n日记";
        string encrypted = JhEncrypt.Encrypt(text);

        Assert.DoesNotContain("\n", encrypted);
        Assert.All(encrypted, c => Assert.True(c < 128));
        Assert.Equal(text, JhEncrypt.Decrypt(encrypted));
    }

    [Fact]
    public void ForeignTextIsRefused()
    {
        Assert.ThrowsAny<Exception>(() => JhEncrypt.Decrypt("<Application><UserData /></Application>"));
        Assert.ThrowsAny<Exception>(() => JhEncrypt.Decrypt(Convert.ToBase64String(new byte[32])));
    }
}

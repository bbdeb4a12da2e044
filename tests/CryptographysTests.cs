/*
 * Checks that Cryptographys.Encrypt changes the text and that Decrypt with the same
 * eight-character key restores it, while a seven-character key makes both return an empty string.
 */
using Xunit;

namespace Synchronization.Tests
{
    public class CryptographysTests
    {
        [Fact]
        public void EncryptAndDecryptWithAKey()
        {
            string encrypted = Cryptographys.Encrypt("Password=secret", "key12345");

            Assert.NotEqual("Password=secret", encrypted);
            Assert.Equal("Password=secret", Cryptographys.Decrypt(encrypted, "key12345"));
            Assert.Equal("", Cryptographys.Encrypt("Password=secret", "key1234"));
            Assert.Equal("", Cryptographys.Decrypt(encrypted, "key1234"));
        }
    }
}

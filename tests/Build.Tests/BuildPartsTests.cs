using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Addressing;
using Certificates;
using Encryption;
using TimedConnection;
using Xunit;
using Platform.Tests;

namespace Build.Tests
{
    public class TimedConnectorTests
    {
        [Fact]
        public void ConnectsToALoopbackListener()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                using (TcpClient client = new TimedConnector().Connect(" 127.0.0.1 ", port, 5000))
                {
                    Assert.True(client.Connected);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void GivesUpOnAPortThatDoesNotAnswer()
        {
            int port = TestSupport.FreePort();
            var started = DateTime.UtcNow;
            Assert.ThrowsAny<Exception>(() => new TimedConnector().Connect("127.0.0.1", port, 2000));
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(4));
        }
    }

    public class WordAddressTests
    {
        [Fact]
        public void GroupAddressIsParsedAndFormatted()
        {
            var address = new WordAddress();
            Assert.True(address.TryParseAddress("1/2/3"));
            Assert.Equal(2563, address.addressWord);
            var fromWord = new WordAddress();
            Assert.True(fromWord.TrySetFromWord(2563));
            Assert.Equal("1/2/3", fromWord.addressString);
        }

        [Theory]
        [InlineData("0/0/0")]
        [InlineData("16/0/1")]
        [InlineData("1/8/1")]
        [InlineData("1/2/256")]
        [InlineData("1/2")]
        [InlineData("a/b/c")]
        public void MalformedAddressIsRefused(string text)
        {
            Assert.False(new WordAddress().TryParseAddress(text));
        }

        [Fact]
        public void WordOutsideRangeIsRefused()
        {
            Assert.False(new WordAddress().TrySetFromWord(0));
            Assert.False(new WordAddress().TrySetFromWord(32768));
        }
    }

    public class CipherTests
    {
        [Fact]
        public void RijndaelGivesTheInputBack()
        {
            string secret = RijndaelCipher.EncryptText("Ünïcode text 123");
            Assert.NotEqual("Ünïcode text 123", secret);
            Assert.Equal("Ünïcode text 123", RijndaelCipher.DecryptText(secret));
            byte[] data = { 1, 2, 3, 250 };
            Assert.Equal(data, RijndaelCipher.DecryptBytes(RijndaelCipher.EncryptBytes(data)));
        }

        [Fact]
        public void CertificateEncryptsAndDecrypts()
        {
            // A self-signed certificate made by openssl, since Mono has no CertificateRequest.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            Openssl(folder, "req -x509 -newkey rsa:2048 -keyout k.pem -out c.pem -days 1 -nodes -subj /CN=PlatformTest");
            Openssl(folder, "pkcs12 -export -out c.pfx -inkey k.pem -in c.pem -passout pass:pw -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            using (var certificate = new X509Certificate2(System.IO.Path.Combine(folder, "c.pfx"), "pw", X509KeyStorageFlags.Exportable))
            {
                string secret = CertificateUtil.EncryptWithPublicKey(certificate, "plain text");
                Assert.Equal("plain text", CertificateUtil.DecryptWithPrivateKey(certificate, secret));
                Assert.Equal("Grüße", CertificateUtil.DecryptWithPrivateKey(certificate, CertificateUtil.EncryptWithPublicKey(certificate, "Grüße")));
                Assert.Throws<Exception>(() => CertificateUtil.EncryptWithPublicKey(certificate, ""));
            }
        }

        private static void Openssl(string folder, string arguments)
        {
            var start = new System.Diagnostics.ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }
}

/*
 * These tests cover connecting ExchangeDirect to a mailbox and hold the helpers the other test
 * classes call: one builds a fresh address for each test, one connects and fails the test with the
 * component's own last error, and one creates, fills and saves a record. The certificate test
 * reads back the process-wide validation callback left by connecting, then feeds it a self-signed
 * certificate and a CA-issued certificate under chosen SslPolicyErrors flags.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using LandaLio;
using Xunit;

//The stand-in Exchange keeps one unguarded store: tests must not run side by side
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LandaLio.Tests
{
    public class ConnectTests
    {
        //A mailbox of its own for each test: the stand-in Exchange makes it on first use
        internal static string NewAddress(string user)
        {
            // The first eight hex digits of a new GUID keep addresses apart between tests and
            // runs, giving for example user.<8 hex digits>@example.com.
            return user + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        }

        internal static ExchangeDirect Connect(string address)
        {
            ExchangeDirect exchange = new ExchangeDirect();
            // GetLastError is passed as the assertion message, so a failed login shows the
            // component's own error text.
            Assert.True(exchange.Authenticate("user", "password", address, "EXAMPLE"), exchange.GetLastError());
            return exchange;
        }

        //A new record of the type with the fields (name, value, name, value...) set, saved; returns its id
        internal static string SaveRecord(ExchangeDirect exchange, string type, string saveParam, params string[] fields)
        {
            Assert.True(exchange.NewRecord(type), exchange.GetLastError());
            // The fields array must have an even length, because with an odd count the last name
            // has no value and fields[i + 1] throws IndexOutOfRangeException.
            for (int i = 0; i < fields.Length; i += 2)
            {
                Assert.True(exchange.SetField(fields[i], fields[i + 1]), exchange.GetLastError());
            }
            string id = exchange.SaveRecord(saveParam);
            // SaveRecord reports failure by returning the string !!ERROR!! instead of throwing,
            // like the other string calls these tests check.
            Assert.NotEqual("!!ERROR!!", id);
            return id;
        }

        [Fact]
        public void AuthenticateConnectsToTheMailboxAndRefusesAnEmptyEmail()
        {
            ExchangeDirect exchange = Connect(NewAddress("jane"));
            Assert.NotEqual("!!ERROR!!", exchange.GetFolderID());
            Assert.Equal("Top of Information Store", exchange.GetCurrentFolderName());

            ExchangeDirect refused = new ExchangeDirect();
            Assert.False(refused.Authenticate("user", "password", "", "EXAMPLE"));
            Assert.Contains("CODE: -15008", refused.GetLastError());

            //A later connection as another user leaves this one in its own mailbox
            string address = NewAddress("jane");
            ExchangeDirect first = Connect(address);
            Connect(NewAddress("john"));
            // The contact is saved through the first connection after john has connected, and it
            // lands in /Contacts even though the root folder is open.
            SaveRecord(first, "Contact", "", "Last Name", "Smith");
            // A fresh connection to the same address counts exactly one contact, so jane's first
            // connection wrote into her own mailbox and not into john's.
            ExchangeDirect again = Connect(address);
            again.OpenFolder("/Contacts");
            Assert.Equal(1, again.GetRecordCount());
        }
    
        //The HTTPS callback registered on connecting takes only a certificate that passed the machine's own validation
        [Fact]
        public void CertificateCallbackAcceptsOnlyValidCertificates()
        {
            Connect(NewAddress("jane"));
#pragma warning disable SYSLIB0014
            // The callback is read from the static ServicePointManager property, which connecting
            // is expected to have set, and SYSLIB0014 (ServicePointManager being obsolete) is
            // silenced only around this read.
            RemoteCertificateValidationCallback callback = ServicePointManager.ServerCertificateValidationCallback;
#pragma warning restore SYSLIB0014
            // The end certificate's key is used both self-signed and under the CA, while the CA
            // has its own key.
            using (RSA key = RSA.Create(2048))
            using (RSA caKey = RSA.Create(2048))
            using (X509Certificate2 selfSigned = Request("CN=exchange.example.com", key).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
            using (X509Certificate2 ca = Request("CN=Unknown CA", caKey, true).CreateSelfSigned(DateTimeOffset.Now.AddDays(-2), DateTimeOffset.Now.AddDays(2)))
            using (X509Certificate2 issued = Request("CN=exchange.example.com", key).Create(ca, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1), new byte[] { 1, 2, 3 }))
            {
                // The same self-signed certificate passes only when no policy error is reported,
                // so any chain or name error makes the callback refuse.
                Assert.True(callback(null, selfSigned, Chain(selfSigned), SslPolicyErrors.None));
                Assert.False(callback(null, selfSigned, Chain(selfSigned), SslPolicyErrors.RemoteCertificateChainErrors));
                Assert.False(callback(null, selfSigned, Chain(selfSigned), SslPolicyErrors.RemoteCertificateNameMismatch));
                X509Chain issuedChain = Chain(issued);
                // Adding the CA to ExtraStore and rebuilding lets the chain reach the unknown
                // root, and the callback must still refuse because a chain error is reported.
                issuedChain.ChainPolicy.ExtraStore.Add(ca);
                issuedChain.Build(issued);
                Assert.False(callback(null, issued, issuedChain, SslPolicyErrors.RemoteCertificateChainErrors));
            }
        }

        private static CertificateRequest Request(string subject, RSA key, bool authority = false)
        {
            CertificateRequest request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            if (authority)
            {
                // The arguments mark a certificate authority with no path length limit, and the
                // extension is flagged critical.
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            }
            return request;
        }

        private static X509Chain Chain(X509Certificate2 certificate)
        {
            X509Chain chain = new X509Chain();
            // Revocation checking is off, so building the chain needs no network for the fresh
            // certificates; the result of Build is ignored, so an untrusted chain is still
            // returned.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.Build(certificate);
            return chain;
        }
    }
}

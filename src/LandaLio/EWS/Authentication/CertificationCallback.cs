using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace LandaLio.Authentication
{
    class CertificationCallback
    {
        //Registers the validation callback for the server certificate of the HTTPS connection to Exchange
        public static void Initialize()
        {
#pragma warning disable SYSLIB0014
            // Assigning replaces any callback set earlier and applies to every HTTPS connection
            // the process makes through ServicePointManager, not only to Exchange.
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
#pragma warning restore SYSLIB0014
        }

        //Accepts only a certificate that passed the machine's own validation: a self-signed one must be trusted on the machine first
        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}

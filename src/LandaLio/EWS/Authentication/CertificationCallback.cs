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
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
#pragma warning restore SYSLIB0014
        }

        //Accepts a valid certificate, or a self-signed one whose only fault is its untrusted root (on-premises Exchange)
        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            if (sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors || chain == null || certificate == null)
            {
                return false;
            }
            foreach (X509ChainStatus status in chain.ChainStatus)
            {
                if (certificate.Subject == certificate.Issuer && status.Status == X509ChainStatusFlags.UntrustedRoot)
                {
                    continue;
                }
                if (status.Status != X509ChainStatusFlags.NoError)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

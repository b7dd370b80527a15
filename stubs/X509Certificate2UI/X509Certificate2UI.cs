// Stand-in for X509Certificate2UI, the Windows dialog that lets the user pick a certificate (Windows UI only; not in
// net10.0). Used by EnvioFiscal.SelecionarCertificadoDigital. A UI: plain stand-in. With no one at the dialog, it picks
// the first certificate offered, as a user choosing the one shown; an empty offer returns an empty collection.
namespace System.Security.Cryptography.X509Certificates
{
    public enum X509SelectionFlag { SingleSelection = 0, MultiSelection = 1 }

    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag) =>
            new X509Certificate2Collection(certificates.Take(1).ToArray());
    }
}

/*
 * Values equal the same-named System.Net.SecurityProtocolType members, so casting gives those
 * protocols.
 */
namespace ZaldaRio
{
    enum SslProtocolsHack
    {
        Tls = 192,
        Tls11 = 768,
        Tls12 = 3072
    }
}

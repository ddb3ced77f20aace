/*
 * Selects the Encrypt or Decrypt direction of a cryptographic operation.
 */
namespace Ionic.Zip
{
    internal enum CryptoMode
    {
        Encrypt,
        Decrypt
    }
}

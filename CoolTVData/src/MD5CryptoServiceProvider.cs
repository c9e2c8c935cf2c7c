/*
 * Subclasses the cryptography library's MD5 base class without adding any members of its own.
 */
namespace CoolTVData
{
    using System.Security.Cryptography;

    public class MD5CryptoServiceProvider : MD5
    {
    }
}

/*
 * Adapts the framework's MD5 to a HashAlgorithm subclass. Each block passed to HashCore goes
 * straight into the inner instance, and HashFinal closes it and returns its 128-bit digest.
 */
namespace CoolTVData
{
    using System.Security.Cryptography;

    /// <summary>
    /// MD5 hash; the hashing itself is handed to the framework's MD5.
    /// </summary>
    public class MD5 : HashAlgorithm
    {
        private readonly System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();

        public MD5()
        {
            HashSizeValue = 128;
        }

        public override void Initialize()
        {
            md5.Initialize();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            md5.TransformBlock(array, ibStart, cbSize, null, 0);
        }

        protected override byte[] HashFinal()
        {
            // An empty final block ends the inner hash; its Hash property can only be read after
            // this.
            md5.TransformFinalBlock(new byte[0], 0, 0);
            return md5.Hash;
        }
    }
}

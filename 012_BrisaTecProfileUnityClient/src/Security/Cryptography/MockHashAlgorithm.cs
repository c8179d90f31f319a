/*
 * Supplies a hash provider whose algorithm ignores its input. HashCore discards every block, and
 * both Hash and HashFinal return a new 16-byte array of zeros. Each CreateInstance call builds a
 * fresh instance through the static Create, so instances share no state.
 */
using System.Security.Cryptography;
using BrisaTec.ProfileUnity.Client.Framework.Sys.Security.Cryptography;

namespace BrisaTec.ProfileUnity.Client.Security.Cryptography
{
    public class MockHashAlgorithmProvider : IFipsCompliantHashAlgorithmProvider
    {
        public HashAlgorithm CreateInstance()
        {
            return MockHashAlgorithm.Create();
        }
    }

    class MockHashAlgorithm : HashAlgorithm
    {
        /// <summary>
        /// The 'new' modifier hides the inherited static HashAlgorithm.Create, so calls through
        /// this type get this mock.
        /// </summary>
        public static new HashAlgorithm Create() 
		{ 
			return new MockHashAlgorithm(); 
		} // Create

        public override bool CanTransformMultipleBlocks => true;
        public override byte[] Hash => new byte[16];
        public override int HashSize => 16;

        public override int InputBlockSize => 16;
        public override int OutputBlockSize => 16;

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
        }

        protected override byte[] HashFinal()
        {
            return new byte[16];
        }

        public override void Initialize()
        {
        }
    }
}

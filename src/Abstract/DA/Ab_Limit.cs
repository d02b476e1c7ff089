/*
 * Stores an integer limit in scrambled form together with a SHA-256 hash of the scrambled value.
 * Every read checks the hash, so a changed field raises an exception instead of returning a wrong
 * limit.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MelvaRix.Abstract.DA
{
    public abstract class Ab_Limit
    {
        private int _x_limit;
        private string _hash;

        public void SetLimit(int limit)
        {
            _x_limit = limit ^ 0x1234; // Scramble using XOR
            _hash = ComputeHash(_x_limit);
        }

        /// <summary>
        /// SetLimit must run first. Before it runs, _hash is null and never equals a computed hash,
        /// so reading this property throws. XOR with the same constant restores the value that was
        /// passed in.
        /// </summary>
        public int XLimit
        {
            get
            {
                if (!IsHashValid())
                {
                    throw new UnauthorizedAccessException("Value has been tampered with!");
                }
                return _x_limit ^ 0x1234; // Descramble using XOR
            }
        }

        private string ComputeHash(int value)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] valueBytes = Encoding.UTF8.GetBytes(value.ToString());
                byte[] hashBytes = sha256.ComputeHash(valueBytes);
                return Convert.ToBase64String(hashBytes);
            }
        }

        private bool IsHashValid()
        {
            return _hash == ComputeHash(_x_limit);
        }
    }
}

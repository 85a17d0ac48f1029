/*
 * Compares strings without regard to case, lowercasing both sides for equality and for hashing, so
 * strings that compare equal always share a hash code.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace sysarex
{
    class AddressEqualityComparer : IEqualityComparer<string>
    {
        public bool Equals(string b1, string b2)
        {
            // Any null makes the pair unequal, even two nulls.
            if (b2 == null || b1==null)
            {
                return false;
            }

            if (b1 == b2)
            {
                return true;
            }

            return (b1.ToLower() == b2.ToLower());
        }

        public int GetHashCode(string str)
        {
            return str.ToLower().GetHashCode();
        }
    }
}

/*
 * Flags enum, so Fingerprint and Face can be combined: both set gives 1 | 2 = 3, and None (0)
 * means neither.
 */
using System;

namespace Veltalix.Forms.Model
{
    [Flags]
    public enum BiometricAuthenticationType
    {
        None        = 0b_0000_0000, // 0
        Fingerprint = 0b_0000_0001, // 1
        Face        = 0b_0000_0010, // 2
    }
}

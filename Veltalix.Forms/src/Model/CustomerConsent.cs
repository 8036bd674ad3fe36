/*
 * Read-only record of one consent: its key, whether it was granted, and when.
 */
using System;

namespace Veltalix.Forms.Model
{
    public readonly struct CustomerConsent
    {
        public string Key { get; }

        public bool Value { get; }

        /// <summary>
        /// Kept as the DateTime supplied, including its Kind.
        /// </summary>
        public DateTime Timestamp { get; }

        public CustomerConsent(string key, bool value, DateTime timestamp)
        {
            Key = key;
            Value = value;
            Timestamp = timestamp;
        }
    }
}

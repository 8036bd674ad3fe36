using System.Text;

namespace TalvoTia.Ux
{
    /// <summary>
    /// Encodes text as Code 128 (set B) for a Code 128 barcode font: start, the characters, the
    /// check character and stop, each as the glyph that the font draws for its value.
    /// </summary>
    public class Code128
    {
        private const int StartB = 104;
        private const int Stop = 106;

        /// <summary>
        /// Only printable ASCII (space to "~") can be encoded in set B.
        /// </summary>
        public string Encode(string text)
        {
            var encoded = new StringBuilder();
            encoded.Append(Glyph(StartB));
            var checksum = StartB;
            for (var i = 0; i < text.Length; i++)
            {
                var value = text[i] - 32;
                checksum += value * (i + 1);
                encoded.Append(Glyph(value));
            }
            encoded.Append(Glyph(checksum % 103));
            encoded.Append(Glyph(Stop));
            return encoded.ToString();
        }

        /// <summary>
        /// The font's glyph for a symbol value: 0 is "Â", 1 to 94 are "!" to "~", 95 to 106 are
        /// "Ã" to "Î".
        /// </summary>
        private static char Glyph(int value) => value == 0 ? (char)194 : value < 95 ? (char)(value + 32) : (char)(value + 100);
    }
}

namespace Sage.Business.CRE.ElectronicFundsTransfer
{
    /// <summary>
    /// String helpers for the fixed-width fields of the EFT records.
    /// </summary>
    public static class EFTString
    {
        /// <summary>
        /// Pads the word with blanks to the length: left-justified when leftJustify is true, else
        /// right-justified. A longer word is not cut.
        /// </summary>
        public static string Str_Pad_Wrd(string word, int length, bool leftJustify)
        {
            return leftJustify ? word.PadRight(length) : word.PadLeft(length);
        }

        /// <summary>
        /// True when some character of the text, from index start on, is not one of chars.
        /// </summary>
        public static bool Str_Not_Ins(int start, string text, string chars)
        {
            for (int i = start; i < text.Length; i++)
            {
                if (chars.IndexOf(text[i]) < 0)
                    return true;
            }
            return false;
        }
    }
}

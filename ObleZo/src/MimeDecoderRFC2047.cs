using System;
using System.Linq;
using System.Text;

namespace ObleZo
{
    public static class MimeDecoderRFC2047
    {
        /// <summary>
        /// Parse an RFC2047 encoded string, with special handling for '=20' in the middle if the string.
        /// Based on regex match alone, given 'Re: Re: =?UTF-8?Q?=D7=90=D7=95=D7=A4=D7=98=D7=99=D7' +
        /// '=A7=D7=94?= =?UTF-8?Q?_=D7=9C=D7=99=D7=95_=D7=A8=D7=A4=D7=9C?=' it produces 'Re: Re: אופטיקהלוירפל'.
        /// NOTE: I'm not certain as to the validity of RFC2047 parsing with '=20', but it seems to work.
        /// </summary>
        /// <param name="input">The RFC2047 string being decoded.</param>
        /// <returns>The unencoded portions of the string.</returns>
        public static String Parse(String input)
        {
            // out_string is the result, buffer the encoded word being gathered with its "=?" and
            // "?=", and remainder the plain text since the last word.
            StringBuilder out_string = new StringBuilder();
            StringBuilder buffer = new StringBuilder();
            StringBuilder remainder = new StringBuilder();

            bool inWord = false;
            bool isSpacing = false;
            bool isBase64 = true;

            int cnt = 0;
            int pos = 0;

            while (pos < input.Length)
            {
                char c = input[pos];

                switch (c)
                {
                    case '=':
                        // A trailing '=' sees a space, so it can never open an encoded word.
                        char peek = (pos == input.Length - 1) ? ' ' : input[pos + 1];

                        if (peek == '?')
                        { // Quoted-printable/Base64
                            isBase64 = false;
                        }
                        else
                        { // Normal characters
                            isBase64 = true;
                        }

                        if (!inWord && peek == '?')
                        { // Need two of these '=' and the next to be '?'.  This is the start of the string.
                            // Plain text gathered since the last encoded word is flushed here.
                            // Once any encoded word has been seen, a run of only white space
                            // before the next one is dropped, so two adjacent encoded words join
                            // with no gap.
                            if (!isSpacing || (isSpacing && remainder.ToString().Trim().Length > 0))
                            {
                                out_string.Append(remainder.ToString()); // add any spaces
                            }

                            remainder = new StringBuilder(); // reset spaces
                            isSpacing = true;
                            inWord = true;
                            cnt = 0;
                        }
                        break;

                    case '?': // escape character
                        if (pos >= 1 && input[pos - 1] == '=')
                        { // Quoted-printable/Base64
                            isBase64 = false;
                        }
                        else
                        { // Normal characters
                            isBase64 = true;
                        }

                        if (inWord)
                        {
                            cnt++;
                            if (pos == input.Length - 1)
                                break;
                            peek = input[pos + 1];

                            // cnt counts every '?' in the word, and "=?UTF-8?Q?text?=" has four,
                            // so only a '?=' at the fourth '?' or later closes it.
                            if (cnt > 3 && peek == '=')
                            {
                                inWord = false;
                                buffer.Append(c);
                                buffer.Append(peek);

                                out_string.Append(ParseEncodedWord(buffer.ToString()));

                                buffer = new StringBuilder();
                                // The '?' and '=' are already in buffer, so pos jumps past both
                                // and continue skips the append at the bottom.
                                pos = pos + 2;

                                continue;
                            }
                        }
                        break;
                }

                if (inWord)
                {
                    if (isBase64)
                    {
                        // isBase64 keeps the value set by the last '=' or '?' seen; only while it
                        // is true is '_' turned into a space before decoding.
                        buffer.Append((c == '_') ? ' ' : c); // The '_' is special in this encoding and means ' '.
                    }
                    else
                    {
                        buffer.Append((c == '_') ? c : c);
                    }
                    pos++;
                }
                else
                {
                    remainder.Append(c);
                    pos++;
                }
            }

            // Flushes a word whose "=?" was never closed, then the text after the last
            // encoded word, or the whole input when none was found.
            out_string.Append(buffer.ToString());
            out_string.Append(remainder.ToString());

            return out_string.ToString();
        }

        /// <summary>
        /// Parses an encoded word that has been gathered from the encoded string via the Parse method.
        /// This means that the word has already been extracted and is passed in as input to this method.
        /// This method then determines if the input declares an encoding that is supported and performs
        /// the appropriate decoding.
        /// </summary>
        /// <param name="input">The encoded word that was extracted from an encoded string via the
        ///     Parse method</param>
        /// <returns>string decoded from the encoded word parameter</returns>
        private static String ParseEncodedWord(String input)
        {
            StringBuilder str = new StringBuilder();

            // Anything not wrapped in "=?" and "?=" is returned unchanged.
            if (!input.StartsWith("=?"))
            {
                return input;
            }

            if (!input.EndsWith("?="))
            {
                return input; // Malformed
            }

            // Extract the character encoding from the input string.
            // EG "=?UTF-8?Q?=D7=90=D7=95=D7=A4=D7=98=D7=99=D7=A7=D7=94?=" will turn up "UTF-8".
            String characterEncoding = input.Substring(2, input.IndexOf("?", 2) - 2);

            // Get the character encoding specified by the header, if possible. Default on ASCII (I
            // believe this is to US-ASCII which is specified by RFC822) if no character encoding is
            // specified in the input.
            System.Text.Encoding enc = System.Text.Encoding.ASCII;
            // For "=?UTF-8?Q?...", the charset is 5 characters, so the encoding letter is at index
            // 8 and the encoded text starts at index 10. A word in a charset the runtime does not
            // know is returned unchanged.
            try
            {
                if (!String.IsNullOrEmpty(characterEncoding)) enc = System.Text.Encoding.GetEncoding(characterEncoding);
            }
            catch (ArgumentException)
            {
                return input;
            }

            // Get the encoding type (Base64=B. Quoted Printable=Q) of the remaining encoded input.
            // EG For the same input as the prior comment, will turn up "Q"
            char encodingType = input[characterEncoding.Length + 3];

            // Start of the encoded portion of the string. EG For the same input as the prior comment,
            // returns the index of the second "="
            int pos = characterEncoding.Length + 5;

            // The letter matches in either case; any letter other than B or Q leaves str empty, so
            // that word vanishes from the output.
            switch (Char.ToLowerInvariant(encodingType))
            {
                case 'b':
                    // get bytes
                    String b64String = input.Substring(pos, input.Length - pos - 2);
                    // Malformed Base64 throws FormatException, which is not caught in this class
                    // either.
                    Byte[] b64Bytes = Convert.FromBase64String(b64String);
                    // convert to string using appropriate encoding
                    String b64Output = enc.GetString(b64Bytes);
                    // add base64 encoded string to output string
                    str.Append(b64Output);
                    break;
                case 'q':
                    // skipQuestionEquals is true so the closing "?=" is consumed rather than
                    // copied into the text.
                    str.Append(ParseQuotedPrintable(enc, input, pos, true));
                    break;
            }

            return str.ToString();
        }

        /// <summary>
        /// Convenience method, refer to ParseQuotedPrintable(Encoding,String,int,bool).
        /// </summary>
        public static String ParseQuotedPrintable(System.Text.Encoding enc, String input)
        {
            return ParseQuotedPrintable(enc, input, 0, false);
        }

        /// <summary>
        /// Parses RFC2047 quoted-printable encoded text into an unencoded string.
        /// </summary>
        /// <param name="enc">The character encoding to use.</param>
        /// <param name="input">The input to be decoded.</param>
        /// <param name="startPos">The position at which to start decoding (called by other methods).</param>
        /// <param name="skipQuestionEquals">True to skip passed '?=', which indicates the end of the encoded portion of the string.</param>
        /// <returns>The unencoded input</returns>
        public static String ParseQuotedPrintable(System.Text.Encoding enc, String input, Int32 startPos, bool skipQuestionEquals)
        {
            // Non-ASCII characters in input become '?' bytes here.
            byte[] buf = System.Text.Encoding.ASCII.GetBytes(input);

            int pos = startPos;
            // Decoding runs in place: writePos never passes pos, since each step reads at least
            // one byte and writes at most one. "=41" reads three and writes one.
            int writePos = pos;

            while (pos < buf.Length)
            {
                byte b = buf[pos];

                char[] bytToChar = new char[2];

                switch (b)
                {
                    case (byte)'=':    // quoted printable char
                        // An '=' with fewer than two bytes after it is copied as is; in "ab=4", 2
                        // + 2 >= 4, so the '=' is kept.
                        bool noEnd = (pos + 2) >= buf.Length;
                        // At the end of the string is allowed
                        if (noEnd)
                        {
                            buf[writePos] = buf[pos];
                            writePos++;
                            pos++;
                        }
                        else
                        {
                            // Check char before and second char after "="
                            // If both are new line characters then remove soft line break
                            int softLineBreak = 0;
                            // For "=\r\n", softLineBreak becomes 2 and pos moves by 3, dropping
                            // the '=' and both line-break bytes.
                            for (int u = 0; u < 2; u++)
                            {
                                char a = (char)buf[pos + u + 1];

                                if (a == '\r' || a == '\n') softLineBreak++;
                            }

                            if (softLineBreak > 0)
                            {
                                pos = pos + 1 + softLineBreak;
                                continue;
                            }

                            // decode the next two bytes
                            try
                            {
                                bytToChar[0] = (char)buf[pos + 1];
                                bytToChar[1] = (char)buf[pos + 2];

                                // Hex digits match in either case. On a non-hex pair the catch
                                // drops only the '=', and the next two bytes are then copied as
                                // plain text, so "=ZZ" becomes "ZZ".
                                byte b1 = System.Convert.ToByte(new string(bytToChar, 0, 2), 16);

                                buf[writePos] = b1;
                                writePos++;
                                pos = pos + 3;
                            }
                            catch (Exception)
                            {
                                // A little risky, but if parsing errors occur, just read past the character.
                                // Since we are reading two bytes ahead and writePos will be at most the same as
                                // pos, there should not be a case where a write is done over an unread portion
                                // of the array.
                                // This means that if a parsing error occurs, we should just read past it and it
                                // should remain in the new string.
                                pos++;
                            }
                        }
                        break;
                    case (byte)'?':
                        if (skipQuestionEquals && buf[pos + 1] == '=')
                        {
                            pos = pos + 2;
                        }
                        else
                        {
                            // range, read next byte as is to output
                            buf[writePos] = buf[pos];
                            writePos++;
                            pos++;
                        }
                        break;
                    default:        // std char, read next byte as is
                        buf[writePos] = buf[pos];
                        writePos++;
                        pos++;
                        break;
                }
            }

            // Decode only the written portion of the buffer.
            String decoded_string = String.Empty;

            // Decoded bytes lie between startPos and writePos; anything before startPos, such as
            // "=?UTF-8?Q?", is left out.
            int strLen = writePos - startPos;
            if (strLen > 0)
            {
                // The character encoding is applied only after every escape is a byte, so a
                // character spread over several "=XX" escapes comes out whole.
                decoded_string = enc.GetString(buf, startPos, strLen);
            }

            return decoded_string;
        }
    }

}

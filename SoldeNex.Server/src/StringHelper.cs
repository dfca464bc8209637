/*
 * Collects string utilities used across the server: wildcard matching with '*' and '?', hex
 * conversion, placeholder formatting from two lookup tables, chained replacements, quote-aware
 * splitting and key/value parsing, loose boolean and size-suffix number parsing, and uptime text.
 * The methods are independent and keep no state; the only shared data are the suffix letter
 * arrays, which ToInt64 and ContainsValidChars both read.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using SoldeNex.Net.Core;

namespace SoldeNex.Server
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Extension methods for strings.
  /// </summary>
  public static class StringHelper
  {

    #region Constants

    /// <summary>
    /// Size-suffix letters for kilo, mega, giga and tera, plus 'B'; in ToInt64 'B' ends the number
    /// but applies no multiplier.
    /// </summary>
    private static readonly char[] ValidChars = new[] { 'K', 'k', 'M', 'm', 'G', 'g', 'T', 't', 'B', 'b' };
    private static readonly char[] KiloChars = new[] { 'K', 'k' };
    private static readonly char[] MegaChars = new[] { 'M', 'm' };
    private static readonly char[] GigaChars = new[] { 'G', 'g' };
    private static readonly char[] TeraChars = new[] { 'T', 't' };

    #endregion


    #region Pattern Matching

    public static bool EqualsPattern(String text, String pattern)
    {
      return EqualsPattern(text, pattern, false);
    }
    public static bool EqualsPattern(String text, String pattern, bool ignoreCase)
    {
      return IndexOfPattern(text, pattern, ignoreCase, 0) >= 0;
    }
    public static bool EqualsPattern(String text, System.Collections.Generic.IEnumerable<String> patternList, bool ignoreCase)
    {
      if (patternList != null)
      {
        foreach (String pattern in patternList)
        {
          if (IndexOfPattern(text, pattern, ignoreCase, 0) >= 0)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Tests whether the text from startPosition to its end matches the whole pattern, returning
    /// startPosition on success and -1 otherwise; it does not search for a later match. '*' stands
    /// for any run of characters and '?' for one; other characters are compared one at a time in
    /// the current culture.
    /// </summary>
    public static int IndexOfPattern(String text, String pattern, bool ignoreCase, int startPosition)
    {
      if (text == null)
      {
        throw new ArgumentNullException("text");
      }
      if (pattern == null)
      {
        throw new ArgumentNullException("pattern");
      }

      StringComparison comparison = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;

      int textLength = text.Length;
      int patternLength = pattern.Length;

      int txt = startPosition;
      int pat = 0;

      int patternStart = startPosition;
      int patternMark = 0;

      // First phase: the part of the pattern before the first '*' must match literally, and any
      // mismatch there is final. With no '*' at all this consumes the whole text, so "ab" against
      // the pattern "abc" fails in the last check.
      while (txt < textLength && !(pat < patternLength && pattern[pat] == '*'))
      {
        if (pat >= patternLength || !(pattern[pat] == '?' || String.Compare(text, txt, pattern, pat, 1, comparison) == 0))
        {
          return -1;
        }
        else
        {
          txt++;
          pat++;
        }
      }

      while (txt < textLength)
      {
        // A trailing star matches the rest at once; otherwise the code records where to retry in
        // the text and the pattern position after the star.
        if (pat < patternLength && pattern[pat] == '*')
        {
          if (++pat == patternLength)
          {
            return startPosition;
          }
          patternStart = txt + 1;
          patternMark = pat;
        }
        else if (pat >= patternLength || !(pattern[pat] == '?' || String.Compare(text, txt, pattern, pat, 1, comparison) == 0))
        {
          // On a mismatch, the last star absorbs one more character and the pattern restarts after
          // it. For "abc" against "a*c", 'b' fails against 'c', the star takes 'b', and 'c' then
          // matches.
          txt = patternStart;
          patternStart++;
          pat = patternMark;
        }
        else
        {
          pat++;
          txt++;
        }
      }

      // Trailing stars may match nothing, so "ab" matches "ab*".
      while (pat < patternLength && pattern[pat] == '*')
      {
        pat++;
      }

      return pat >= patternLength ? startPosition : -1;
    }

    #endregion


    #region Hex

    /// <summary>
    /// Writes each character's low byte as two uppercase hex digits, so "A" gives "41"; the high
    /// byte of wider characters is dropped.
    /// </summary>
    public static String ToHex(String text)
    {
      if (text == null)
      {
        throw new ArgumentNullException("text");
      }

      StringBuilder result = new StringBuilder();
      foreach (char ch in text)
      {
        result.AppendFormat("{0:X2}", ch & 0xFF);
      }
      return result.ToString();
    }

    #endregion


    #region String Formatting

    /// <summary>
    /// Replaces each "{name}" or "{name:format}" with the value for name from dynamicData, or else
    /// from userData; a name found in neither table is removed together with its braces. A format
    /// is applied only to DateTime, int and double values, using the invariant culture, so "Up
    /// {n:00}" with n = 5 gives "Up 05".
    /// </summary>
    public static String FormatPlus(String format, SortedList userData, SortedList dynamicData)
    {
      // Replace standard elements "{0}" as well as "{user:0:00}" using a StringBuilder with the supplied data
      StringBuilder result = new StringBuilder(format);
      int elementStartPosition;
      int index = 0;
      while (index < result.Length)
      {
        if (result[index++] == '{')
        {
          if (ExtractElementName(result, index, out int length))
          {
            // Found an element; remove "{xyz}" and replace
            string element = result.ToString(index, length);

            string elementFormat = null;
            int formatPosition = element.IndexOf(':');
            // A colon at position 0 does not start a format, so "{:x}" looks up the name ":x".
            if (formatPosition > 0)
            {
              elementFormat = element.Substring(formatPosition + 1);
              element = element.Substring(0, formatPosition);
            }

            // Removes the braces too, which is length + 2 characters. Scanning then continues after
            // the inserted text, so braces inside it are kept as they are.
            result.Remove(index - 1, length + 2);
            elementStartPosition = index - 1;
            index = elementStartPosition;
            int lengthBefore = result.Length;

            object data = null;

            // SortedList returns null for an absent key, so a key that is present with a null
            // value also falls through to userData.
            if (dynamicData != null && dynamicData[element] != null)
            {
              data = dynamicData[element];
            }
            else if (userData != null && userData[element] != null)
            {
              data = userData[element];
            }

            if (data != null)
            {
              if (elementFormat == null)
              {
                result.Insert(elementStartPosition, data.ToString());
              }
              else if (data is DateTime)
              {
                result.Insert(elementStartPosition, ((DateTime)data).ToString(elementFormat, CultureInfo.InvariantCulture));
              }
              else if (data is int)
              {
                result.Insert(elementStartPosition, ((int)data).ToString(elementFormat, CultureInfo.InvariantCulture));
              }
              else if (data is double)
              {
                result.Insert(elementStartPosition, ((double)data).ToString(elementFormat, CultureInfo.InvariantCulture));
              }
              else
              {
                result.Insert(elementStartPosition, data.ToString());
              }
            }
            // Moves index past the inserted text; when nothing was inserted it stays where the
            // braces began.
            index += result.Length - lengthBefore;
          }
        }
      }

      return result.ToString();
    }

    /// <summary>
    /// Applies the old/new pairs in order to the running result, so later pairs see earlier
    /// replacements: "ab" with ("a","b","b","c") becomes "cc". An odd count throws, and no pairs
    /// return the text unchanged.
    /// </summary>
    public static String ReplaceMultiple(String text, params String[] replacements)
    {
      if (text == null)
      {
        throw new ArgumentNullException("text");
      }

      if ((replacements.Length & 0x1) != 0)
      {
        throw new ArgumentException("Each replacement string needs an oldValue and newValue to function properly");
      }

      if (replacements.Length == 2)
      {
        return text.Replace(replacements[0], replacements[1]);
      }

      StringBuilder result = new StringBuilder(text);
      for (int index = 0; index < replacements.Length; index += 2)
      {
        result.Replace(replacements[index], replacements[index + 1]);
      }

      return result.ToString();
    }

    #endregion


    #region Joining and Splitting Strings

    /// <summary>
    /// Splits at separators outside double quotes, trims each item and strips one pair of enclosing
    /// quotes, keeping inner quotes. With ',' the text a, "b,c" ,d gives the items a, b,c and d; an
    /// empty text gives one empty item, and null gives null.
    /// </summary>
    public static String[] Split(String text, char separator)
    {
      if (text == null)
      {
        return null;
      }

      ArrayList items = new ArrayList();
      int textLen = text.Length + 1;
      int i = 0, last = 0;
      bool isQuote = false;

      // The appended separator flushes the last item; textLen equals the length after this append.
      text += separator;

      for (; i < textLen; ++i)
      {
        if (!isQuote && text[i] == separator)
        {
          string item = text.Substring(last, i - last).Trim();
          if (item.Length >= 2 && item[0] == '"' && item[item.Length - 1] == '"')
          {
            item = item.Substring(1, item.Length - 2);
          }
          items.Add(item);
          last = i + 1;
        }
        else if (text[i] == '"')
        {
          isQuote = !isQuote;
        }
      }
      return (String[])items.ToArray(typeof(String));
    }

    /// <summary>
    /// Null elements are skipped along with their separator, so 1, null, 2 joined with "," gives
    /// "1,2"; a null sequence gives an empty string.
    /// </summary>
    public static String Join(String separator, IEnumerable elements)
    {
      if (elements == null)
      {
        return "";
      }

      StringBuilder result = new StringBuilder();

      int count = 0;
      foreach (object element in elements)
      {
        if (element != null)
        {
          if (count++ > 0)
          {
            result.Append(separator);
          }
          result.Append(element);
        }
      }

      return result.ToString();
    }

    #endregion


    #region Key Value Pairs

    public static bool ExtractKeyValue(String text, out String key, out String value)
    {
      return ExtractKeyValue(text, '=', out key, out value);
    }

    /// <summary>
    /// Splits at the first separator outside double quotes and passes both sides through
    /// QuotedText, so "a=b"=c gives key a=b and value c. Without a separator it returns false, with
    /// key and value both set to the whole unquoted text.
    /// </summary>
    public static bool ExtractKeyValue(String text, char separator, out String key, out String value)
    {
      if (text == null)
      {
        key = null;
        value = null;
        return false;
      }

      bool insideQuotes = false;
      for (int index = 0; index < text.Length; ++index)
      {
        if (insideQuotes == false && text[index] == separator)
        {
          key = QuotedText(text.Substring(0, index));
          value = QuotedText(text.Substring(index + 1));
          return true;
        }
        else if (text[index] == '"')
        {
          insideQuotes = !insideQuotes;
        }
      }

      key = QuotedText(text);
      value = key;
      return false;
    }

    public static String QuotedText(String text)
    {
      if (text == null)
      {
        return null;
      }

      // Remove surrounding whitespace
      text = text.Trim();

      // Remove enclosing quotes
      return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"'
             ? text.Substring(1, text.Length - 2)
             : text;
    }

    #endregion


    #region Conversions

    /// <summary>
    /// Matching is case-insensitive through the invariant upper-case form; any text not in the
    /// list, such as "no" or "2", gives false.
    /// </summary>
    public static bool ToBoolean(String text)
    {
      switch (text.ToUpperInvariant())
      {
        case "TRUE":
        case "YES":
        case "ON":
        case "SET":
        case "ENABLE":
        case "ENABLED":
        case "1":
        case "JA": // German
        case "OUI": // French
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Parses a number with an optional size suffix in powers of 1024 and truncates toward zero:
    /// "1.5M" parses "1.5" and gives 1572864, "2k" gives 2048, and "1.9" gives 1. Null or
    /// unparseable text gives 0, including text that begins with a suffix letter.
    /// </summary>
    public static long ToInt64(String text)
    {
      if (text == null)
      {
        return 0;
      }

      int index = text.IndexOfAny(ValidChars);
      string numberText = index > 0 ? text.Substring(0, index) : text;

      if (!double.TryParse(numberText, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
      {
        // Parsing error
        return 0;
      }

      // The multiplier is chosen by searching the whole text in the order K, M, G, T, not by the
      // letter that ended the number.
      if (text.IndexOfAny(KiloChars) >= 0)
      {
        number *= 1024d;
      }
      else if (text.IndexOfAny(MegaChars) >= 0)
      {
        number *= 1048576d;
      }
      else if (text.IndexOfAny(GigaChars) >= 0)
      {
        number *= 1073741824d;
      }
      else if (text.IndexOfAny(TeraChars) >= 0)
      {
        number *= 1099511627776d;
      }

      return (long)number;
    }

    #endregion


    #region Helpers

    /// <summary>
    /// Shows days, hours and minutes only and drops seconds; a unit gets an "s" unless its count is
    /// exactly 1, as in "1 day, 2 hours and 0 minutes".
    /// </summary>
    public static String FormatTimeSpan(TimeSpan ts)
    {
      return string.Format(CultureInfo.InvariantCulture, "{0} day{1}, {2} hour{3} and {4} minute{5}", ts.Days, ts.Days == 1 ? "" : "s", ts.Hours, ts.Hours == 1 ? "" : "s", ts.Minutes, ts.Minutes == 1 ? "" : "s");
    }

    /// <summary>
    /// True when the text contains any size-suffix letter, including 'B'; null gives false.
    /// </summary>
    public static bool ContainsValidChars(string text)
    {
      return text != null && text.IndexOfAny(ValidChars) >= 0;
    }

    // Measures an element name up to the closing '}'.
    private static bool ExtractElementName(StringBuilder text, int pos, out int length)
    {
      int n = 0;
      while (pos < text.Length && text[pos] != '}')
      {
        ++pos; ++n;
      }

      length = n;
      // Returns false when the text ends before a '}', and FormatPlus then leaves the '{' as plain
      // text.
      return pos < text.Length && text[pos] == '}';
    }

    #endregion

  }
}

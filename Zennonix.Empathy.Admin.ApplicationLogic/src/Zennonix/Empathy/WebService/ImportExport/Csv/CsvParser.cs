/*
 * Turns delimited text held in Source into a parse tree of IParserResult nodes by recursive
 * descent, then into a DataTable whose first record supplies the column names. Parse drives
 * ParseCsvFile, which calls down through the record, string list, raw string and field rules.
 * These rules match input with ParseLiteral for fixed text and ParseRegex, a hand-written matcher
 * for a small regex subset. Row and column are shared counters that the grammar rules snapshot
 * with CreateState and roll back with ResetState when an alternative fails. Messages from
 * malformed records, column count mismatches and exceptions collect in the error field read
 * through ErrorText. Parse reads both Source and Separator, so they are set first.
 */
namespace Zennonix.Empathy.WebService.ImportExport.Csv
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// This implementation of a CSV parser is based on LbNF, a metalanguage for Recursive Descent Parsing.
    /// </summary>
    public class CsvParser
    {
        #region Fields

        private string input;
        private int length;
        /// <summary>
        /// Column starts at 1, and a tab adds tabWidth to it rather than moving to the next tab
        /// stop.
        /// </summary>
        private int column; // in characters
        private const int tabWidth = 4; // in characters
        private string error;
        /// <summary>
        /// Row starts at 1 and grows on each LF passed by ParseLiteral, ParseRegex or
        /// SkipWhitespace. It is the line number written into malformed-record messages.
        /// </summary>
        private int row; // line number
        /// <summary>
        /// These are predicates for the letter after a backslash in a ParseRegex pattern, used both
        /// outside and inside a character class; a letter not listed is matched as itself.
        /// Upper-case letters are the complements of their lower-case pairs, so \d accepts '7' and
        /// \D rejects it.
        /// </summary>
        private static readonly Dictionary<char, Func<char, bool>> escapedMatches = new Dictionary<char, Func<char, bool>>()
        {
            { 't', c => c == '\t' },
            { 'n', c => c == '\n' },
            { 'r', c => c == '\r' },
            { 'w', c => Char.IsLetterOrDigit(c) || c == '_' },
            { 'W', c => !Char.IsLetterOrDigit(c) && c != '_' },
            { 's', Char.IsWhiteSpace },
            { 'S', c => !Char.IsWhiteSpace(c) },
            { 'd', Char.IsDigit },
            { 'D', c => !Char.IsDigit(c) },
        };

        #endregion Fields

        #region Properties

        /// <summary>
        /// Source data that will be used for parsing
        /// </summary>
        public string Source
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Every rule bounds its reads by the cached length rather than by the string
                // itself.
                this.input = value;
                this.length = this.input.Length;
            }
        }

        /// <summary>
        /// Characters that will be used to separate fields in the CSV
        /// So a common CSV file will have a Separator of ",".  However a
        /// TSV file will have "\t" and many others can have any value, so
        /// it is necessary for this parser to accept any Separator string
        /// </summary>
        public string Separator { get; set; }

        /// <summary>
        /// The result of parsing the CSV source using the Separator
        /// </summary>
        public IParserResult Result { get; private set; }

        /// <summary>
        /// Text that describes any errors encountered during parsing
        /// </summary>
        public string ErrorText
        {
            get
            {
                return this.error;
            }
        }

        /// <summary>
        /// The DataTable created from parsing the CSV source
        /// </summary>
        public DataTable DataTable { get; private set; }

        #endregion Properties

        #region Constructors

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Parse the CSV source using the Separator
        /// </summary>
        /// <returns>Success: true, Failure: false</returns>
        public bool Parse()
        {
            try
            {
                // Row and column restart at 1 and the error text is cleared, so messages from an
                // earlier run do not carry over.
                this.column = 1;
                this.row = 1;
                this.error = "";
                this.Result = this.ParseCsvFile(0);
            }
            catch (Exception ex)
            {
                // Any exception from the rules, such as the ArgumentException ParseRegex throws
                // for a malformed pattern, is reported as Invalid CSV with its message.
                this.error = string.Format(CultureInfo.InvariantCulture, "Invalid CSV: {0}", ex.Message);
                return false;
            }

            // When parsing fails, no DataTable is built and ErrorText already holds the message
            // composed by ParseCsvFile.
            if (this.Result.Success)
            {
                if (this.Result.NextPos < this.length)
                {
                    this.error = "Unexpected Characters: " + this.input.Substring(this.Result.NextPos);
                    return false;
                }

                // A DuplicateNameException comes from adding two header columns with the same
                // name. Result keeps the parse tree, but the call reports failure.
                try
                {
                    this.DataTable = this.BuildDataTable(this.Result);
                }
                catch (DuplicateNameException ex)
                {
                    this.error = string.Format(CultureInfo.InvariantCulture, "Invalid CSV: {0}", ex.Message);
                    return false;
                }
            }

            // Returns true even when BuildDataTable recorded column count mismatches, so ErrorText
            // can be non-empty after a successful parse.
            return this.Result.Success;
        }

        /// <summary>
        /// Matches text at exactly position, ignoring case, and advances row and column over it. On
        /// a miss nothing is changed, so callers can try the next alternative without a reset.
        /// </summary>
        private IParserResult ParseLiteral(int position, string text)
        {
            ParserState state = this.CreateState();

            // The range test keeps IndexOf inside the input. For example, in an input of length 5
            // a 2-character literal can start at position 3 at most.
            if ((position <= (this.length - text.Length))
                && (this.input.IndexOf(text, position, text.Length, StringComparison.OrdinalIgnoreCase) == position))
            {
                // update line and column
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == '\n')
                    {
                        this.row++;
                        this.column = 1;
                    }
                    else if (text[i] == '\t')
                    {
                        this.column += CsvParser.tabWidth;
                    }
                    else
                    {
                        this.column++;
                    }
                }

                // The result carries the row and column where the literal began, taken from the
                // snapshot before advancing.
                ParserResult result = new ParserResult(text, position + text.Length, state.Row, state.Column, CsvParserDefinition.Literal);
                return result;
            }

            return ParserResult.Failed;
        }

        /// <summary>
        /// This function converts a predefined subset of RegEx to corrensponding code
        /// to improve performance slightly since this is the most heavily used function
        /// Regex matching uses a greedy approach, so when matching a series of characters
        /// it will continue matching until the condition fails.  Also note that there is
        /// no backtracking, so if matching regex characters beyond a point will help the
        /// match, the supplemental matching will not be performed.
        /// Regex: [^\t\r\n"|]*  will match any number of characters that are not escape,
        /// return, newline or quote
        /// </summary>
        /// <param name="position"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public IParserResult ParseRegex(int position, string pattern)
        {
            int startPosition = position;
            ParserState state = this.CreateState();

            int offset = 0; // characters consumed from position
            int index;
            // Each pass matches one pattern token against the character at position + offset. A
            // token is a backslash escape, '.', a bracketed class with optional ^ and an optional
            // *, + or ? after it, or any other character as a literal. Quantifiers are honoured
            // only after a class.
            for (index = 0; index < pattern.Length; /* index++ */)
            {
                // Every token needs an input character, so even a class followed by * fails when
                // position is already at the end of input instead of matching nothing.
                if ((position + offset) >= this.length)
                {
                    return ParserResult.Failed;
                }

                int tokenMatches = 0;
                bool match = false;
                switch (pattern[index])
                {
                    case '\\':
                        // A trailing backslash has nothing to escape and aborts with an exception
                        // that Parse turns into an error message.
                        if (pattern.Length <= (index + 1))
                        {
                            throw new ArgumentException("Missing escape character", "pattern");
                        }

                        index++;
                        Func<char, bool> predicate;
                        if (CsvParser.escapedMatches.TryGetValue(pattern[index], out predicate))
                        {
                            match = predicate(this.input[position + offset]);
                        }
                        else
                        {
                            // Outside a class, escaped and plain characters compare ignoring case;
                            // inside a class, literals and ranges compare exactly.
                            match = Char.ToLowerInvariant(this.input[position + offset])
                                == Char.ToLowerInvariant(pattern[index]);
                        }
                        break;
                    case '.':
                        // '.' accepts anything except LF, so it does accept CR.
                        if (this.input[position + offset] != '\n')
                        {
                            match = true;
                        }
                        break;
                    case '[':
                        // The class ends at the first ']' after the '['.
                        int end = pattern.IndexOf(']', index);
                        if (end < 0)
                        {
                            throw new ArgumentException("Non-closed character class", "pattern");
                        }

                        bool negate = pattern[++index] == '^';
                        if (negate)
                        {
                            index++;
                        }

                        // index now points at the first class member, and i keeps that spot so
                        // each repetition rescans the class from its start.
                        int i = index;
                        // Each pass tests one input character against the whole class. It repeats
                        // only while the class keeps matching and is followed by * or +, which
                        // makes the match greedy with no giving back.
                        do
                        {
                            index = i;
                            while (index < end)
                            {
                                // A member counts as a range x-y only when a character follows the
                                // '-' before ']'; a backslash never starts one. In [a-z], 'q' is
                                // tested as 'a' <= 'q' <= 'z'.
                                if ((end > (index + 1 /* need at least '-' and character after */))
                                    && (pattern[index + 1] == '-')
                                    && (end > (index + 2 /* need character after '-' */))
                                    && (pattern[index] != '\\')) // don't look at : "\-"
                                {
                                    match = (this.input[position + offset] >= pattern[index])
                                        && (this.input[position + offset] <= pattern[index + 2]);
                                    index += 2; // skip '-' and match character after
                                }
                                else if (pattern[index] == '\\')
                                {
                                    index++;
                                    if (CsvParser.escapedMatches.TryGetValue(pattern[index], out predicate))
                                    {
                                        match = predicate(this.input[position + offset]);
                                    }
                                    else
                                    {
                                        match = pattern[index] == this.input[position + offset];
                                    }
                                }
                                else
                                {
                                    match = (this.input[position + offset] == pattern[index]);
                                }

                                // On a hit index jumps to end - 1; after a miss the scan runs out
                                // at end. Either way index is left on the ']', so the quantifier
                                // is read at index + 1.
                                if (match)
                                {
                                    // matched, don't look at rest
                                    index = end - 1;
                                }

                                index++;
                            }

                            // Negation applies once to the outcome for the whole class, so [^...]
                            // accepts a character that no member matched.
                            if (negate)
                            {
                                match = !match;
                            }

                            if (match)
                            {
                                tokenMatches++;
                                offset++;
                            }

                            // The loop stops after a miss, at end of input, when ']' ends the
                            // pattern, or when the next character is neither * nor +. So a bare
                            // class, or one followed by ?, consumes at most one character.
                            if (!match || ((position + offset) >= this.length)
                                || (pattern.Length <= (index + 1))
                                || (tokenMatches == 0 && pattern[index + 1] == '?')
                                || (pattern[index + 1] != '*' && pattern[index + 1] != '+'))
                            {
                                break;
                            }
                        }
                        while (true);
                        // * and ? succeed even with zero matches, while + needs at least one. For
                        // [0-9]+ on 42, the digits give tokenMatches 2 and the miss on ',' is
                        // forgiven.
                        if ((index + 1) < pattern.Length)
                        {
                            if (pattern[index + 1] == '*' || pattern[index + 1] == '?')
                            {
                                match = true;
                            }

                            if (pattern[index + 1] == '+' && tokenMatches > 0)
                            {
                                match = true;
                            }

                            if (pattern[index + 1] == '*' || pattern[index + 1] == '+' || pattern[index + 1] == '?')
                            {
                                index++;
                            }
                        }

                        // offset now counts every character the class consumed. This cancels the
                        // shared increment below, so a zero-width * or ? match leaves offset
                        // unchanged.
                        offset--; // we do offset++ as last thing below
                        break;
                    default:
                        match = Char.ToLowerInvariant(this.input[position + offset])
                            == Char.ToLowerInvariant(pattern[index]);
                        break;
                }

                if (!match)
                {
                    this.ResetState(state);
                    return ParserResult.Failed;
                }

                index++;
                offset++;
            }

            // For the simple-field class with a comma separator on input ab,c starting at 0, the
            // matched text is ab and NextPos is 2.
            position += offset;
            int matchLength = position - startPosition;
            ParserResult result = new ParserResult(this.input.Substring(startPosition, matchLength), position, state.Row, state.Column, CsvParserDefinition.Regex);

            // do line and column accounting up to point we have a match
            int pos = 0;
            // Every LF in the matched text, which a quoted field may contain, advances row.
            while (pos < result.Length && pos > -1)
            {
                pos = result.Text.IndexOf('\n', pos);
                if (pos >= 0)
                {
                    this.row++;
                    pos++;
                }
            }

            // If the text holds an LF, column restarts at 0 and counts only the characters after
            // the last LF. Otherwise every matched character is added to the current column, with
            // a tab counting as tabWidth.
            pos = result.Text.LastIndexOf('\n');
            if (pos < 0)
            {
                pos = 0;
            }
            else
            {
                pos++;
                this.column = 0;
            }

            for (; pos < result.Length; pos++)
            {
                if (result.Text[pos] == '\t')
                {
                    this.column += CsvParser.tabWidth;
                }
                else
                {
                    this.column++;
                }
            }

            return result;
        }

        // csv_file := { csv_record }
        private IParserResult ParseCsvFile(int pos)
        {
            // Records are collected until the input is used up. A failed record that is only
            // whitespace is skipped silently. Other failed text is reported in the error and
            // skipped up to the next LF, so later records are still checked.
            ParserState state = this.CreateState();
            ParserResult result = new ParserResult("", 0, state.Row, state.Column, CsvParserDefinition.CsvFile);
            while (pos < this.length)
            {
                IParserResult match = this.ParseCsvRecord(pos);
                if (match.Success)
                {
                    result.Childs.Add(match);
                    pos = match.NextPos;
                }

                /*
                 * If we did not return a match, we need to determine whether the unmatched text is empty
                 * lines, which can be ignored, or it is a malformed record that we need to alert the user to
                 */
                if (pos < this.length && match.Success == false)
                {
                    // Scan forward to next possible ending match and alert user that the text is malformed
                    int end = this.Scan4Lookahead(pos, new[] { "\n" });
                    // Scan4Lookahead returns pos both when the LF is at pos and when no LF
                    // follows; the character at pos tells the two apart.
                    if (end == pos && this.input[pos] != '\n')
                    {
                        end = this.length;
                    }

                    // Text up to the next newline is the malformed part; if there is no later
                    // newline, the rest of the input is the malformed part.
                    string text = this.input.Substring(pos, end - pos).Trim();
                    // A blank line, whether LF or CRLF, trims to nothing and adds no message.
                    if (text.Length > 0)
                    {
                        // Each malformed record appends its own message, so several can accumulate
                        // in one run.
                        this.error += string.Format(CultureInfo.InvariantCulture, "Malformed Record\nLine {0}: {1}", this.row, text);
                    }

                    pos = end;
                    // SkipWhitespace steps over the LF and any following blank lines, spaces and
                    // tabs, counting rows as it goes.
                    this.SkipWhitespace(ref pos);
                }
            }

            result.NextPos = pos;
            // A single malformed record fails the whole file even when others parsed. Input with
            // no records, such as an empty Source, fails too.
            if (result.Childs.Count > 0 && string.IsNullOrEmpty(this.error))
            {
                return result;
            }

            // The collected messages follow the Failed to parse CSV prefix on the next line.
            this.error = "Failed to parse CSV" + (this.error.Length > 0 ? "\n" + this.error : "");
            return ParserResult.Failed;
        }

        // csv_record := (csv_string_list | empty_line)
        private IParserResult ParseCsvRecord(int pos)
        {
            // Childs[0] of a successful record is always the string list, which ExtractCsvData
            // relies on; the line ending, when present, is Childs[1].
            ParserState state = this.CreateState();
            ParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.CsvRecord);
            // A line holding only CRLF or LF is not a record; ParseCsvFile then treats it as blank and
            // skips it.
            IParserResult match = this.ParseLiteral(pos, "\r\n");
            if (!match.Success)
            {
                match = this.ParseLiteral(pos, "\n");
            }

            if (match.Success)
            {
                return ParserResult.Failed;
            }

            this.ResetState(state);

            IParserResult stringList = this.ParseCsvStringList(pos);
            if (stringList.Success)
            {
                result.Childs.Add(stringList);
                // CRLF is tried before LF because the field rules stop at a CR, which the LF test
                // alone would not accept.
                match = this.ParseLiteral(stringList.NextPos, "\r\n");
                if (!match.Success)
                {
                    match = this.ParseLiteral(stringList.NextPos, "\n");
                }

                if (match.Success)
                {
                    result.Childs.Add(match);
                    result.NextPos = match.NextPos;
                    return result;
                }

                // Without a line ending, the record still counts when the list stops at the last
                // or next-to-last character, so the final line needs no trailing newline. For a,b
                // of length 3 the list ends at 3.
                if (stringList.NextPos >= this.length - 1)
                {
                    result.NextPos = stringList.NextPos;
                    return result;
                }
            }

            // Resetting hands back the row and column from before this record, undoing what the
            // string list advanced.
            this.ResetState(state);
            return ParserResult.Failed;
        }

        // csv_string_list := raw_string {"," raw_string}
        private IParserResult ParseCsvStringList(int pos)
        {
            // The first field is required. After it, each separator must be followed by a field,
            // and the list ends at the first point where no separator follows.
            ParserState state = this.CreateState();
            ParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.CsvStringList);
            IParserResult match = this.ParseRawString(pos);
            if (match.Success)
            {
                if (match.Type == CsvParserDefinition.RawString)
                {
                    result.Childs.Add(match);
                }

                pos = match.NextPos;
                // The separator is matched as a literal, ignoring case, and may be several
                // characters long.
                IParserResult separatorMatch = this.ParseLiteral(match.NextPos, this.Separator);
                while (separatorMatch.Success)
                {
                    pos = separatorMatch.NextPos;

                    match = this.ParseRawString(pos);
                    if (match.Success)
                    {
                        result.Childs.Add(match);
                        pos = match.NextPos;
                        separatorMatch = this.ParseLiteral(pos, this.Separator);
                    }
                    else
                    {
                        // When no field follows a separator, the list ends just after that
                        // separator, so the separator stays consumed.
                        break;
                    }
                }

                result.NextPos = pos;
                return result;
            }

            this.ResetState(state);
            return ParserResult.Failed;
        }

        // raw_string := opt_spaces raw_field opt_spaces
        private IParserResult ParseRawString(int pos)
        {
            // The leading spaces rule always succeeds, so Childs is OptSpaces, RawField,
            // OptSpaces, the layout ExtractString reads by index. Only leading blanks are split
            // off: for ' a b ' the simple field takes 'a b ', because its class accepts spaces and
            // tabs.
            ParserState state = this.CreateState();
            int start = pos;
            ParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.RawString);
            IParserResult match = this.ParseOptSpaces(pos);
            if (match.Success)
            {
                result.Childs.Add(match);
                pos = match.NextPos;
            }

            match = this.ParseRawField(pos);
            if (match.Success)
            {
                result.Childs.Add(match);
                pos = match.NextPos;

                match = this.ParseOptSpaces(pos);
                if (match.Success)
                {
                    result.Childs.Add(match);
                    pos = match.NextPos;

                    result.NextPos = pos;
                    result.Text = this.input.Substring(start, pos - start);
                    return result;
                }
            }

            this.ResetState(state);
            return ParserResult.Failed;
        }

        // opt_spaces := { space }
        private IParserResult ParseOptSpaces(int pos)
        {
            // ParseSpace always succeeds, so this node is built even when no blank is present,
            // with NextPos then equal to pos.
            ParserState state = this.CreateState();
            IParserResult match = this.ParseSpace(pos);
            if (match.Success)
            {
                return new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.OptSpaces)
                {
                    Childs = { match },
                    NextPos = match.NextPos
                };
            }

            this.ResetState(state);
            return ParserResult.Failed;
        }

        // space := (' ' / '\t')
        private IParserResult ParseSpace(int pos)
        {
            // At each position ' ' and then tab are tried as literals until neither matches,
            // adding one child per blank.
            ParserState state = this.CreateState();
            IParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.Space);
            IParserResult match;
            do
            {
                match = this.ParseLiteral(pos, " ");
                if (!match.Success)
                {
                    match = this.ParseLiteral(pos, "\t");
                }

                if (match.Success)
                {
                    result.Childs.Add(match);
                    pos = match.NextPos;
                }
            }
            while (match.Success);
            // Always succeeds, even after matching no space or tab; NextPos is set past any
            // matched blanks.
            result.NextPos = pos;
            return result;
        }

        // raw_field := (simple_field / quoted_field / empty_field)
        private IParserResult ParseRawField(int pos)
        {
            // Order matters. The simple field is tried first, but its class excludes the quote, so
            // a field starting with a quote falls to the quoted rule; only when neither applies is
            // the zero-width empty field tried. Childs[0] holds the alternative that matched.
            ParserState state = this.CreateState();
            IParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.RawField);
            IParserResult match = this.ParseSimpleField(pos);
            if (!match.Success)
            {
                match = this.ParseQuotedField(pos);
            }

            if (!match.Success)
            {
                match = this.ParseEmptyField(pos);
            }

            if (match.Success)
            {
                result.Childs.Add(match);
                result.Text = match.Text;
                result.NextPos = match.NextPos;
                return result;
            }

            this.ResetState(state);
            return ParserResult.Failed;
        }

        // simple_field := (escaped_char / [^\t\r\n"|])*
        private IParserResult ParseSimpleField(int pos)
        {
            ParserState state = this.CreateState();
            IParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.SimpleField);
            // Every character of Separator goes into the negated class, so each one is excluded on
            // its own; with ';' the class rejects CR, LF, quote and ';'. The + needs at least one
            // character, which leaves empty fields to ParseEmptyField.
            string pattern = string.Format(CultureInfo.InvariantCulture, "[^\r\n\"{0}]+", this.Separator);
            IParserResult match = this.ParseRegex(pos, pattern);

            if (match.Success)
            {
                result.Text = this.input.Substring(pos, match.NextPos - pos);
                result.NextPos = match.NextPos;
                return result;
            }

            this.ResetState(state);
            return ParserResult.Failed;
        }

        // quoted_field := '"' escaped_field '"'
        private IParserResult ParseQuotedField(int pos)
        {
            // Text keeps the surrounding quotes as written, while the EscapedField child holds the
            // content with doubled quotes reduced, which is what ExtractString returns. The inner
            // class accepts LF, so a quoted field may span lines.
            ParserState state = this.CreateState();
            IParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.QuotedField);
            IParserResult match = this.ParseLiteral(pos, "\"");
            if (match.Success)
            {
                match = this.ParseEscapedField(match.NextPos);
                if (match.Success)
                {
                    result.Childs.Add(match);
                    match = this.ParseLiteral(match.NextPos, "\"");
                    if (match.Success)
                    {
                        result.NextPos = match.NextPos;
                        result.Text = this.input.Substring(pos, result.NextPos - pos);
                        return result;
                    }
                }
            }

            this.ResetState(state);
            return ParserResult.Failed;
        }

        // empty_field := $ // an empty spot, since this is a context-free parser, anything is possible
        private IParserResult ParseEmptyField(int pos)
        {
            ParserState state = this.CreateState();
            ParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.EmptyField);

            // Succeeds without consuming anything when a line ending or the separator comes next,
            // or when pos is at or past the last character. The probes only look ahead, so row and
            // column are reset after a hit.
            IParserResult match = this.ParseLiteral(pos, "\r\n");
            if (!match.Success)
            {
                match = this.ParseLiteral(pos, "\n");
            }

            if (!match.Success)
            {
                match = this.ParseLiteral(pos, this.Separator);
            }

            if (match.Success)
            {
                result.NextPos = pos;
                this.ResetState(state);
            }
            else if (pos >= this.length - 1) // LF may not be there
            {
            }
            else
            {
                return ParserResult.Failed;
            }

            return result;
        }

        // escaped_field := (sub_field ('""' sub_field)*)?
        private IParserResult ParseEscapedField(int pos)
        {
            // Builds the content from sub-fields joined by doubled quotes, emitting one quote per
            // pair. For "a""b" starting after the opening quote, sub-fields a and b give Text a"b
            // with NextPos 5, the closing quote.
            ParserState state = this.CreateState();
            StringBuilder sb = new StringBuilder();
            ParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.EscapedField);
            IParserResult match = this.ParseSubField(pos);
            if (match.Success)
            {
                // retain raw field data for anyone that needs it
                sb.Append(match.Text);
                while (match.Success)
                {
                    // pos only moves past a sub-field that matched, so when a doubled quote has no
                    // sub-field after it the field ends before that pair.
                    pos = match.NextPos;

                    // A lone quote fails this two-character test and ends the field, leaving the
                    // closing quote for ParseQuotedField.
                    match = this.ParseLiteral(pos, "\"\"");
                    if (match.Success)
                    {
                        match = this.ParseSubField(match.NextPos);
                        if (match.Success)
                        {
                            // retain raw field data for anyone that needs it
                            sb.Append("\"");
                            sb.Append(match.Text);
                        }
                    }
                }

                result.Text = sb.ToString();
                result.NextPos = pos;
                return result;
            }

            this.ResetState(state);
            return ParserResult.Failed;
        }

        // sub_field := ([^"]*)?  // an empty field, since this is a context-free parser, anything is possible
        private IParserResult ParseSubField(int pos)
        {
            ParserState state = this.CreateState();
            ParserResult result = new ParserResult("", pos, state.Row, state.Column, CsvParserDefinition.SubField);
            // The class accepts CR and LF, and * lets it match zero characters when a quote comes
            // next; at end of input ParseRegex fails instead.
            IParserResult match = this.ParseRegex(pos, "[^\"]*");
            if (match.Success)
            {
                result.Text = match.Text;
                result.NextPos = match.NextPos;
                result.Childs.Add(match);
                return result;
            }

            this.ResetState(state);
            return ParserResult.Failed;
        }

        /// <summary>
        /// Advances over spaces, tabs, CR and LF, keeping row and column in step, and stops at the
        /// first other character or at the end of input; the ref parameter moves the caller's
        /// index.
        /// </summary>
        private void SkipWhitespace(ref int position)
        {
            while (position < this.length)
            {
                if (this.input[position] == '\r')
                {
                    this.column = 1; // Reset column
                }
                else if (this.input[position] == '\n')
                {
                    this.column = 1; // Reset column
                    this.row++;
                }
                else if (this.input[position] == '\t')
                {
                    this.column += CsvParser.tabWidth;
                }
                else if (this.input[position] == ' ')
                {
                    this.column++;
                }
                else
                {
                    return;
                }

                position++;
            }
        }

        /// <summary>
        /// Returns the first index at or after index where any ending starts, compared ignoring
        /// case, or the starting index when none is found. A caller therefore checks the character
        /// at the start to tell a hit there from no hit.
        /// </summary>
        private int Scan4Lookahead(int index, string[] endings)
        {
            int start = index; // in case we don't find it
            while (index < this.length)
            {
                foreach (string ending in endings)
                {
                    bool equal = true;
                    for (int e = 0; e < ending.Length; e++)
                    {
                        if (Char.ToLowerInvariant(ending[e]) != Char.ToLowerInvariant(this.input[index + e]))
                        {
                            equal = false;
                            break;
                        }
                    }

                    if (equal)
                    {
                        return index;
                    }
                }

                index++;
            }

            return start;
        }

        private ParserState CreateState()
        {
            // Rules take this snapshot on entry so ResetState can restore row and column when an
            // alternative fails.
            return new ParserState(this.row, this.column);
        }

        private void ResetState(ParserState state)
        {
            this.row = state.Row;
            this.column = state.Column;
        }

        /// <summary>
        /// The first record supplies the column names. Every later record becomes a row even when
        /// its field count differs; a mismatch only adds a message with the record number, where
        /// the header counts as 1.
        /// </summary>
        private DataTable BuildDataTable(IParserResult result)
        {
            bool hasHeader = false;
            int recordNumber = 1;
            int itemCountFirstRow = 0;
            DataTable dataTable = new DataTable();
            foreach (IParserResult csvRow in result.Childs)
            {
                string[] strings = ExtractCsvData(csvRow);
                if (!hasHeader)
                {
                    foreach (string text in strings)
                    {
                        dataTable.Columns.Add(text);
                    }

                    hasHeader = true;
                    itemCountFirstRow = strings.Length;
                }
                else
                {
                    // With a 3-field header, a second record of 4 fields logs Column count
                    // mismatch in Row 2, and the row is still added.
                    if (strings.Length != itemCountFirstRow)
                    {
                        if (this.error.Length > 0)
                        {
                            this.error += "\n";
                        }

                        this.error += string.Format(
                            CultureInfo.InvariantCulture,
                            "Column count mismatch in Row {0}\n{1}",
                            recordNumber,
                            string.Join(this.Separator, strings));
                    }

                    DataRow dataRow = dataTable.NewRow();
                    try
                    {
                        // Assigning more values than the table has columns throws
                        // ArgumentException. It is swallowed here, so the row is added anyway.
                        dataRow.ItemArray = strings;
                    }
                    catch (ArgumentException)
                    {
                        // Protect against errors
                    }

                    dataTable.Rows.Add(dataRow);
                }

                recordNumber++;
            }

            return dataTable;
        }

        private static string[] ExtractCsvData(IParserResult row)
        {
            // Fields are read from the record's first child, the string list. Each empty string
            // becomes null, so an empty field and a quoted "" both come out as null.
            List<string> results = new List<string>();
            if (row.Childs.Count > 0 && row.Childs[0].Type == CsvParserDefinition.CsvStringList)
            {
                foreach (IParserResult rawString in row.Childs[0].Childs)
                {
                    string s = ExtractString(rawString);
                    results.Add(s.Length > 0 ? s : null);
                }
            }

            return results.ToArray();
        }

        private static string ExtractString(IParserResult rawString)
        {
            // Childs[1] is the RawField between the two space nodes, and its own first child says
            // which alternative matched. Any other shape yields null.
            if (rawString.Childs.Count > 1 && rawString.Childs[1].Type == CsvParserDefinition.RawField)
            {
                IParserResult rawField = rawString.Childs[1];
                if (rawField.Childs.Count > 0)
                {
                    rawField = rawField.Childs[0];
                    switch (rawField.Type)
                    {
                        case CsvParserDefinition.SimpleField:
                            return rawField.Text;
                        case CsvParserDefinition.EmptyField:
                            return "";
                        case CsvParserDefinition.QuotedField:
                            // A quoted field returns its EscapedField child's text, without the
                            // outer quotes and with doubled quotes reduced to one.
                            return rawField.Childs[0].Text;
                    }
                }
            }

            return null;
        }

        #endregion Methods
    }
}

/*
 * Represents one result node of the CSV parser. A successful result carries its matched text,
 * cached length, row, column, next position, definition type and a list of child results. The
 * single shared Failed instance has Success false and default values everywhere else.
 */
using System.Collections.Generic;

namespace Zennonix.Empathy.WebService.ImportExport.Csv
{
    public class ParserResult : IParserResult
    {
        private string text;
        /// <summary>
        /// Every failure refers to this one static object, whose Text is null and whose numbers are
        /// 0.
        /// </summary>
        public static IParserResult Failed { get { return failed; } }
        private readonly List<IParserResult> childs = new List<IParserResult>();

        /// <summary>
        /// This constructor is private and only used to build the shared failed instance.
        /// </summary>
        private ParserResult()
        {
            Success = false;
        }

        public ParserResult(string text, int lastPos, int row, int column, CsvParserDefinition type)
        {
            // Sets the field directly and takes Length from the text, leaving it 0 for null.
            this.text = text;
            Length = text == null ? 0 : text.Length;
            Success = true;
            NextPos = lastPos;
            Row = row;
            Column = column;
            Type = type;
        }

        /// <summary>
        /// The setter reads text.Length, so assigning null here throws, unlike the constructor.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                Length = text.Length;
            }
        }

        public int Length
        {
            get;
            private set;
        }

        public int Row
        {
            get;
            set;
        }

        public int Column
        {
            get;
            set;
        }

        public int NextPos
        {
            get;
            set;
        }

        public CsvParserDefinition Type
        {
            get;
            set;
        }

        public bool Success
        {
            get;
            private set;
        }

        /// <summary>
        /// The list is created per instance and exposed directly, so callers add children to it in
        /// place.
        /// </summary>
        public List<IParserResult> Childs
        {
            get { return childs; }
        }

        private static readonly IParserResult failed = new ParserResult();
    }
}

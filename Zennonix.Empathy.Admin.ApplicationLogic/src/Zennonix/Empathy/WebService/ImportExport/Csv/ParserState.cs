namespace Zennonix.Empathy.WebService.ImportExport.Csv
{
    /// <summary>
    /// Row and column of the parser, saved before an alternative is tried.
    /// </summary>
    public class ParserState
    {
        public ParserState(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }

        public int Row { get; private set; }

        public int Column { get; private set; }
    }
}

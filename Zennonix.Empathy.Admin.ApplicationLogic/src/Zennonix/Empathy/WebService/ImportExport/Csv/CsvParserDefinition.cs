/*
 * Names the kinds of parse node a CSV parser produces and the shape of each result. A result
 * carries the matched text and its row and column, the position after it, its kind and success,
 * and its child results.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace Zennonix.Empathy.WebService.ImportExport.Csv
{
    public enum CsvParserDefinition
    {
        Literal,
        Regex,
        CsvFile,
        CsvRecord,
        CsvStringList,
        RawString,
        OptSpaces,
        Space,
        RawField,
        SimpleField,
        QuotedField,
        EmptyField,
        EscapedField,
        SubField,
    }


    public interface IParserResult
    {
        string Text { get; set; }
        int Length { get; }
        int Row { get; set; }
        int Column { get; set; }
        int NextPos { get; set; }
        CsvParserDefinition Type { get; set; }
        bool Success { get; }
        List<IParserResult> Childs { get; }
    } // interface IParserResult
}

using System.Text;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents a row from a .csv file
/// </summary>
public class CsvRow : List<string>
{
    /// <summary>
    /// Gets or sets the row's text
    /// </summary>
    public string LineText { get; set; }
}

/// <summary>
/// Represents a reader that provides fast, non-cached, forward-only access to .csv data
/// </summary>
public class CsvFileReader : StreamReader
{
    private enum CsvReadState
    {
        FieldStart = 0,
        InEnclosedField = 1,
        EnclosureInField = 2
    }

    /// <summary>
    /// Field delimiter
    /// </summary>
    private char fieldDelimiter;
    /// <summary>
    /// Field enclosure (quote)
    /// </summary>
    private string fieldEnclosure;
    /// <summary>
    /// Read buffer
    /// </summary>
    private char[] charBuffer;
    /// <summary>
    /// Return number of charactes in read buffer
    /// </summary>
    private int bufferReadLength;
    /// <summary>
    /// Current position
    /// </summary>
    private int bufferReadPos;
    /// <summary>
    /// Is end of stream reached
    /// </summary>
    private bool endOfStream;
    /// <summary>
    /// Current read state
    /// </summary>
    private CsvReadState readState;
    /// <summary>
    /// A line ended with \r: skip a following \n
    /// </summary>
    bool skipNextLineFeed;
    /// <summary>
    /// A line ended with \n: skip a following \r
    /// </summary>
    bool skipNextCarriageReturn;

    /// <summary>
    /// Create and initializes a reader, specifying either to detect the encoding or not 
    /// </summary>
    /// <param name="stream">Stream to read</param>
    /// <param name="separatorchar">Field delimiter</param>
    /// <param name="fieldEnclosure">Field enclosure</param>
    public CsvFileReader(Stream stream, string separatorchar, string fieldEnclosure)
        : base(stream)
    {
        Init(separatorchar, fieldEnclosure);
    }

    /// <summary>
    /// Creates and initializes a reader for the specified stream with the specified encoding and byte order mask detection option
    /// </summary>
    /// <param name="stream">Stream to read</param>
    /// <param name="encoding">Encoding to set</param>
    /// <param name="separatorchar">Field delimiter</param>
    /// <param name="fieldEnclosure">Field enclosure</param>
    public CsvFileReader(Stream stream, Encoding encoding, string separatorchar, string fieldEnclosure)
        : base(stream, encoding, true)
    {
        Init(separatorchar, fieldEnclosure);
    }

    /// <summary>
    /// Creates and initializes a reader to read
    /// </summary>
    /// <param name="filename">File name to read</param>
    /// <param name="separatorchar">Field delimiter</param>
    /// <param name="fieldEnclosure">Field enclosure</param>
    public CsvFileReader(string filename, string separatorchar, string fieldEnclosure)
        : base(filename)
    {
        Init(separatorchar, fieldEnclosure);
    }

    /// <summary>
    /// Base initialize function
    /// </summary>
    /// <param name="fieldTerminator">Field delimiter</param>
    /// <param name="fieldEnclosure">Field enclosure</param>
    private void Init(string fieldTerminator, string fieldEnclosure)
    {
        //Check Tab
        if (fieldTerminator == @"\t" || fieldTerminator == "	")
            fieldDelimiter = '\t';
        else if (string.IsNullOrEmpty(fieldTerminator))
            fieldDelimiter = ',';
        else
            fieldDelimiter = fieldTerminator[0];

        //Save enclosure
        this.fieldEnclosure = fieldEnclosure;
        if (string.IsNullOrWhiteSpace(this.fieldEnclosure))
            this.fieldEnclosure = "\"";

        //Init buffer
        charBuffer = new char[4096];
        bufferReadLength = 0;
        bufferReadPos = 0;
        endOfStream = false;
        readState = CsvReadState.FieldStart;
        skipNextLineFeed = false;
        skipNextCarriageReturn = false;
    }

    private int FindFieldEnd(string text, int start)
    {
        
        var enclosureChar = fieldEnclosure[0];
        for (var idx = start; idx < text.Length; ++idx)
        {
            if (text[idx] != enclosureChar)
                continue;

            if (idx + 1 < text.Length && text[idx + 1] == enclosureChar)
                ++idx; // doubled up quotes
            else if (idx + 1 == text.Length || text[idx + 1] == fieldDelimiter)
                return idx;
        }
        return -1;
    }
    /// <summary>
    /// Asynchronously read and parse a complete line from .csv file
    /// </summary>
    /// <returns>Line text</returns>
    private async Task<string> ReadBufferedLineAsync()
    {
        StringBuilder lineBuilder = new StringBuilder();

        while (true)
        {
            //Is end of reader
            if (bufferReadPos >= bufferReadLength)
            {
                if (endOfStream)
                    return lineBuilder.Length > 0 ? lineBuilder.ToString() : null;

                // Read a new Buffer
                bufferReadLength = await ReadAsync(charBuffer, 0, charBuffer.Length);

                bufferReadPos = 0;

                //No data left
                if (bufferReadLength == 0)
                {
                    endOfStream = true;
                    return lineBuilder.Length > 0 ? lineBuilder.ToString() : null;
                }
            }

            // Read a new character from buffer
            while (bufferReadPos < bufferReadLength)
            {
                char currentChar = charBuffer[bufferReadPos++];

                if (skipNextLineFeed && currentChar == '\n')
                {
                    skipNextLineFeed = false;
                    continue; // skip \r\n
                }

                if (skipNextCarriageReturn && currentChar == '\r')
                {
                    skipNextCarriageReturn = false;
                    continue; // skip \n\r
                }

                skipNextLineFeed = false;
                skipNextCarriageReturn = false;

                switch (readState)
                {
                    case CsvReadState.FieldStart:
                        if (!string.IsNullOrWhiteSpace(fieldEnclosure) && currentChar == fieldEnclosure[0] &&
                           (lineBuilder.Length == 0 || lineBuilder[lineBuilder.Length - 1] == fieldDelimiter))
                        {
                            readState = CsvReadState.InEnclosedField;
                            lineBuilder.Append(currentChar);
                            continue;
                        }
                        else
                        {
                            if (currentChar == '\n')
                            {
                                //Line end check
                                skipNextCarriageReturn = true;
                                return lineBuilder.ToString();
                            }
                            else if (currentChar == '\r')
                            {
                                //Line end check
                                skipNextLineFeed = true;
                                return lineBuilder.ToString();
                            }
                            else
                            {
                                lineBuilder.Append(currentChar);
                                continue;
                            }
                        }
                    case CsvReadState.InEnclosedField:
                        lineBuilder.Append(currentChar);

                        if (currentChar == fieldEnclosure[0])
                            readState = CsvReadState.EnclosureInField;
                        break;
                    case CsvReadState.EnclosureInField:

                        if (currentChar == fieldEnclosure[0])
                        {
                            readState = CsvReadState.InEnclosedField;

                            lineBuilder.Append(currentChar);
                        }
                        else
                        {
                            readState = CsvReadState.FieldStart;
                            bufferReadPos--;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Asynchronously read and parse a complete row
    /// </summary>
    /// <param name="row">Row reference</param>
    /// <returns>true if row was read, otherwise false</returns>
    public async Task<bool> ReadRowAsync(CsvRow row)
    {
        //Read line
        while (true)
        {
            row.LineText = await ReadBufferedLineAsync();

            //End of stream
            if (row.LineText == null)
                return false;

            //Empty line - skip line
            if (row.LineText.Length > 0)
                break;
        }

        //Empty line - skip line
        if (string.IsNullOrEmpty(row.LineText))
            return false;

        int pos = 0;
        int fieldCount = 0;
        int length = row.LineText.Length;

        //Parse all line
        while (pos < length)
        {
            string fieldValue;

            //Check enclosed field
            if (!string.IsNullOrWhiteSpace(fieldEnclosure) && row.LineText[pos] == fieldEnclosure[0])
            {
                pos++;
                //Get Text and format string
                int start = pos;
                pos = FindFieldEnd(row.LineText, start);
                if (pos == -1)
                    pos = length;

                fieldValue = row.LineText.Substring(start, pos - start).Replace($"{fieldEnclosure[0]}{fieldEnclosure[0]}", fieldEnclosure.Substring(0, 1));

                pos++;
            }
            else
            {
                //Locate end
                int start = pos;
                pos = row.LineText.IndexOf(fieldDelimiter, start);

                if (pos == -1)
                    pos = length;

                //Get text
                fieldValue = row.LineText.Substring(start, pos - start);
            }

            // add or update item to current position
            if (fieldCount < row.Count)
                row[fieldCount] = fieldValue;
            else
                row.Add(fieldValue);

            fieldCount++;


            //Test for field terminator
            if (pos < length)
                pos++;
        }

        //Last field is empty
        if (row.LineText[length - 1] == fieldDelimiter)
        {
            if (fieldCount < row.Count)
                row[fieldCount] = "";
            else
                row.Add("");

            fieldCount++;
        }

        //Remove other columns
        while (row.Count > fieldCount)
            row.RemoveAt(fieldCount);

        return row.Count > 0;
    }
}

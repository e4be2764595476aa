using System.Text;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.Core;

/// <summary>
/// Represents a writer that can write .csv sequence
/// </summary>
public class CsvFileWriter : StreamWriter
{
    /// <summary>
    /// Constructor that takes a stream
    /// </summary>
    /// <param name="stream">Stream to write</param>
    public CsvFileWriter(Stream stream)
        : base(stream, Encoding.UTF8)
    {
    }

    /// <summary>
    /// Constructor that takes a filename
    /// </summary>
    /// <param name="filename">Filename</param>
    public CsvFileWriter(string filename)
        : base(filename)
    {
    }

    /// <summary>
    /// Writes a row to the .csv file
    /// </summary>
    /// <param name="row">Row to write</param>
    public async Task WriteRowAsync(CsvRow row)
    {
        StringBuilder builder = new StringBuilder();
        bool first = true;

        //Encode Fields
        foreach (string value in row)
        {
            if (!first)
                builder.Append(',');
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    if (value.IndexOfAny("\",\x0A\x0D".ToCharArray()) != -1)
                        builder.AppendFormat(@"""{0}""", value.Replace("\"", "\"\""));
                    else
                        builder.Append(value);
                }
            }
            catch
            {
                //Insert value as is
                builder.Append(value);
            }
            first = false;
        }
        row.LineText = builder.ToString();
        await WriteLineAsync(row.LineText);
    }
}

using System;
using System.Collections.Generic;

// The source map of a script compiled from TypeScript ("mappings": lines separated by ';', segments by ',', each segment
// Base64-VLQ numbers relative to the previous one): maps a line and column of the run script to its source.
internal sealed partial class SegmentTable
{
    public static SegmentTable Parse(string mappings)
    {
        var table = new SegmentTable();
        var counter = new SegmentCounter();
        int sourceIndex = 0, sourceLine = 0, sourceColumn = 0, nameIndex = 0;
        foreach (string line in mappings.Split(';'))
        {
            var entries = new List<SegmentEntry>();
            int generatedColumn = 0;
            foreach (string segment in line.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                counter.Index = 0;
                generatedColumn += ReadVlq(segment, counter);
                var entry = new SegmentEntry(generatedColumn);
                if (counter.Index < segment.Length)
                {
                    sourceIndex += ReadVlq(segment, counter);
                    sourceLine += ReadVlq(segment, counter);
                    sourceColumn += ReadVlq(segment, counter);
                    entry = new SegmentEntry(generatedColumn, sourceIndex, sourceLine, sourceColumn, null);
                    if (counter.Index < segment.Length)
                    {
                        nameIndex += ReadVlq(segment, counter);
                        entry = new SegmentEntry(generatedColumn, sourceIndex, sourceLine, sourceColumn, nameIndex);
                    }
                }
                entries.Add(entry);
            }
            table.segments.Add(entries);
        }
        return table;
    }

    /// <summary>The source line and column (0-based) of a line and column of the run script, or null.</summary>
    public (int Line, int Column)? Map(int line, int column)
    {
        if (line < 0 || line >= segments.Count)
        {
            return null;
        }
        (int, int)? result = null;
        foreach (SegmentEntry entry in segments[line])
        {
            if (entry.GeneratedColumn > column)
            {
                break;
            }
            if (entry.SourceLine is int sourceLine)
            {
                result = (sourceLine, entry.SourceColumn ?? 0);
            }
        }
        return result;
    }

    private static int ReadVlq(string text, SegmentCounter counter)
    {
        const string digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
        int value = 0, shift = 0, digit;
        do
        {
            digit = digits.IndexOf(text[counter.Index++]);
            if (digit < 0)
            {
                throw new FormatException("Invalid source map segment.");
            }
            value += (digit & 31) << shift;
            shift += 5;
        }
        while ((digit & 32) != 0);
        return (value & 1) != 0 ? -(value >> 1) : value >> 1;
    }

    private partial struct SegmentEntry
    {
        public SegmentEntry(int generatedColumn, int? sourceIndex = null, int? sourceLine = null, int? sourceColumn = null, int? nameIndex = null)
        {
            this.generatedColumn = generatedColumn;
            this.sourceIndex = sourceIndex;
            this.sourceLine = sourceLine;
            this.sourceColumn = sourceColumn;
            this.nameIndex = nameIndex;
        }

        public int GeneratedColumn => generatedColumn;

        public int? SourceLine => sourceLine;

        public int? SourceColumn => sourceColumn;
    }
}

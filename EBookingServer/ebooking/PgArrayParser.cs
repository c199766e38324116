/*
 * Parses PostgreSQL array text of composite rows, such as {"(1,a)","(2,\"x y\")"}, into one string
 * array per row. The outer braces are stripped and the text is split into row chunks. Each chunk
 * is unquoted, unescaped and has its parentheses removed, and is then split again into fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EBooking
{
  public class PgArrayParser
  {
        public static IEnumerable<string[]> ToRecords(string s)
    {
      var record = new Queue<string>();
      // "{}" or "" yields no records at all.
      if (s.TrimStart('{').TrimEnd('}').Length == 0) yield break;
      foreach (var chunk in arrayChunkEnumeration(s.TrimStart('{').TrimEnd('}')))
      {
        // Trace for the row chunk "(2,\"x y\")": the outer quotes are trimmed, \" becomes ", \\
        // becomes \, and the parentheses are removed. That leaves 2,"x y", which splits into "2"
        // and "x y".
        foreach (var itemChunk in arrayChunkEnumeration(chunk.Trim('"').Replace("\\\"", "\"").Replace("\\\\", "\\").TrimStart('(').TrimEnd(')')))
        {
          record.Enqueue(itemChunk.Trim('"'));
        }

        // ToArray takes a snapshot before Clear, so one queue can be reused for every row.
        yield return record.ToArray();
        record.Clear();
      }
    }

    /// <summary>
    /// Splits on commas that are neither inside double quotes nor inside parentheses. A backslash
    /// skips the character after it, so an escaped quote does not toggle quoting. The last segment
    /// is always yielded, so an empty source gives one empty chunk.
    /// </summary>
    private static IEnumerable<string> arrayChunkEnumeration(string source)
    {
      var inQuoted = false;
      var braceCount = 0;
      var startIndex = 0;
      var len = source.Length;
      for (var i = 0; i < len; ++i)
      {
        switch (source[i])
        {
          case '\"': inQuoted = !inQuoted; break;
          case '\\': { i++; break; } // skip quoted character
          case '(': if (!inQuoted) { braceCount++; } break;
          case ')': if (!inQuoted) { braceCount--; } break;
          case ',':
            if (!inQuoted && braceCount == 0)
            {
              yield return source.Substring(startIndex, i - startIndex);
              startIndex = i + 1;
            }
            break;
        }
      }

      yield return source.Substring(startIndex);
    }
  }
}

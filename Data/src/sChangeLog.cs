/*
 * Appends a CSV log of property changes between two snapshots of an object, one row per public
 * property whose value differs. Initialize opens the file through SetOutputFile, which also turns
 * LoggingEnabled on when it succeeds. Each row is built from several Write calls and closed by
 * WriteLine, and the shared IsNewLine flag makes the first Write of a row add the timestamp and
 * user name. In daily mode each write first checks whether the day has changed and switches to a
 * new dated file if so.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Data
{
  public static class sChangeLog
  {
    /// <summary>
    /// A successful SetOutputFile sets this to true; setting it to false silences every write
    /// method without closing the file.
    /// </summary>
    public static bool LoggingEnabled = false;
    #region Methods
    public static void Initialize(string product, string logFolder = "", bool daily = true)
    {
      FilePrefix = product + "_ChangeLog_";
      // Without a folder the log goes to the data folder.
      LogFolder = sCore.Empty(logFolder) ? sCore.DataDirectory : logFolder;
      Daily = daily;
      SetOutputFile();
    }
    /// <summary>
    /// Properties are compared by their string form, with null read as empty, so a null and an
    /// empty string count as equal.
    /// </summary>
    public static void WriteChanges<T>(T before, T after, string objectClass, string idPropertyName)
    {
      if (!LoggingEnabled)
        return;
      if (Writer == null)
        return;
      try
      {
        var d = typeof(T);

        foreach (var p in d.GetProperties())
        {
          var valB = (p.GetValue(before, null) ?? "").ToString();
          var valA = (p.GetValue(after, null) ?? "").ToString();
          if (valB != valA)
          {
            // The leading comma follows the timestamp and user name that Write adds at the start
            // of a line, which gives seven fields in header order.
            Write("," + objectClass);
            var idProp = typeof(T).GetProperty(idPropertyName);
            // The id is always read from the before object; a null id is written empty.
            Write(idProp == null ? "," : "," + Convert.ToString(idProp.GetValue(before, null)).ParseField());
            Write("," + p.Name + "," + valB.ParseField() + "," + valA.ParseField());
            WriteLine();
          }
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex);
      }
    }
    /// <summary>
    /// CSV escaping doubles every quote and wraps the field in quotes only when it contains a
    /// comma, a quote or a line break. Example: a,"b" becomes "a,""b""".
    /// </summary>
    private static string ParseField(this string input)
    {
      string output = input.Replace("\"", "\"\"");
      if (input.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
        output = "\"" + output + "\"";
      return output;
    }
    public static void Write(string message)
    {
      if (!LoggingEnabled)
        return;
      if (Writer == null)
        return;

      CheckOutputFile();
      if (!IsNewLine)
        Writer.Write(message);
      else
      {
        Writer.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "," + Environment.UserName + message);
      }
      Writer.Flush();
      IsNewLine = false;
    }
    public static void WriteLine(string message = "")
    {
      if (!LoggingEnabled)
        return;
      if (Writer == null)
        return;
      CheckOutputFile();
      Writer.WriteLine(message);
      Writer.Flush();
      IsNewLine = true;
    }
    private static void CheckOutputFile()
    {
      if (Daily)
      {
        var d = DateTime.Now;
        // Only the day of the year is compared, so the switch happens at the first write after
        // midnight.
        if (d.DayOfYear != _dateTime.DayOfYear)
          SetOutputFile();
      }
    }
    private static void SetOutputFile()
    {
      try
      {
        _dateTime = DateTime.Now;
        // Without daily mode the name has no stamp, so product App logs to App_ChangeLog_.csv.
        string FullName = LogFolder + "\\" + FilePrefix + (Daily ? _dateTime.ToString("yyyyMMdd") : "") + ".csv";
        var exists = File.Exists(FullName);
        // The file of the previous day, or of an earlier Initialize, is closed first.
        if (Writer != null) Writer.Dispose();
        // An existing file is appended to and keeps its header, so only a new file gets the header
        // line.
        Writer = new StreamWriter(FullName, exists);
        if (!exists)
        {
          Writer.WriteLine("DateTime,UserName,ObjectType,Id,Field,ValueBefore,ValueAfter");
        }
        Writer.Flush();
        LoggingEnabled = true;
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex);
        // With no writer, every later write returns early until Initialize is called again.
        Writer = null;
      }
    }
    #endregion
    #region Variables

    private static DateTime _dateTime;
    private static string FilePrefix;
    private static string LogFolder;
    private static bool Daily;
    private static TextWriter Writer;
    private static bool IsNewLine = true;

    #endregion Variables
  }
}

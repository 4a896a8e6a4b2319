using System;
using System.IO;

public class amLog
{
    FileStream fs;
    string m_filename ="";

    public amLog( string filename )
    {
        m_filename = filename;
        try 
        {
            // Append creates a missing file and writes at its end.
            fs = System.IO.File.Open(m_filename, FileMode.Append,FileAccess.Write , FileShare.Write );
        }
        catch
        {
        }
    }

    public void WriteLog ( string details, string ErrorCause )
    {

        // Each entry closes the stream and a closed stream reports CanWrite false, so the file is
        // reopened here in append mode. A log that cannot be opened is skipped, as in the
        // constructor.
        if (fs == null || !fs.CanWrite)
        {
            try
            {
                if (fs != null) fs.Close();
                fs = System.IO.File.Open(m_filename, FileMode.Append, FileAccess.Write, FileShare.Write);
            }
            catch
            {
                return;
            }
        }

        if (fs.CanWrite)
        {
            StreamWriter sw = new StreamWriter(fs);
            sw.AutoFlush = true;
            sw.WriteLine("[UStick]");
            sw.WriteLine("Date & Time : " + String.Format("{0:d/M/yyyy HH:mm:ss}", System.DateTime.Now));
            sw.WriteLine("[Log]");
            sw.WriteLine(ErrorCause);
            sw.WriteLine("[Details]");
            sw.WriteLine(details);
            if (fs.CanWrite)
            {
                // Closing after every entry ends each entry with the file closed.
                fs.Close();
            } 
        }

    }
    ~amLog()
    {
    }

    public void CloseamLog()
    {
        if (fs != null) fs.Close();
    }
}	// end of amLog class

/*
 * Static front of the update stage's log: one LogWriter, opened on first use, that appends to the
 * day's driver log file. Info writes at INFO level and Error at ERROR level, so errors also go to
 * LogUploader. Release closes the file and forgets the writer; the next line opens the file again.
 */
namespace GameLoader
{
    public static class DriverLogger
    {
        private static LogWriter s_writer;

        public static void Info(string msg, bool writeEditorLog = false)
        {
            Write(msg, LoggerLevel.INFO, writeEditorLog);
        }

        public static void Error(string msg, bool writeEditorLog = false)
        {
            Write(msg, LoggerLevel.ERROR, writeEditorLog);
        }

        public static void Release()
        {
            if (s_writer != null)
            {
                s_writer.Release();
                s_writer = null;
            }
        }

        private static void Write(string msg, LoggerLevel level, bool writeEditorLog)
        {
            if (s_writer == null)
            {
                s_writer = new LogWriter();
            }
            s_writer.WriteLog(msg, level, writeEditorLog);
        }
    }
}

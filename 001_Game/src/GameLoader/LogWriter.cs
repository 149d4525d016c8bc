/*
 * Appends log lines to a per-day text file under the app's persistent data folder, optionally
 * echoes them to the Unity console, and passes error-level entries to LogUploader as formatted bug
 * reports. The constructor opens the file once. WriteLog then runs the private Write either on the
 * calling thread (iOS) or through the delegate's BeginInvoke. A static lock keeps those writes and
 * Release from touching the stream at the same time. On the Windows web player nothing is opened,
 * written or reported.
 */
using System;
using UnityEngine;
using System.IO;
using System.Text;


using System.Globalization;




namespace GameLoader
{
    public class LogWriter
    {
        private string m_logPath;
        private string m_logFilePath;
        /// <summary>
        /// {0} receives today's date as yyyyMMdd, so each calendar day gets its own file, and
        /// restarts on the same day append to it.
        /// </summary>
        private string m_logFileName = "driver_{0}.txt";
        private FileStream m_fs;
        private StreamWriter m_sw;
        private Action<String, LoggerLevel, bool> m_logWriter;
        /// <summary>
        /// Static, so every LogWriter instance shares one lock around the stream.
        /// </summary>
        private static readonly object m_locker = new object();

        public LogWriter()
        {
            // On this platform every field stays null; WriteLog returns early on the same check,
            // so the null delegate is never invoked.
            if (Application.platform == RuntimePlatform.WindowsWebPlayer)
            {
                return;
            }
            m_logPath = Application.persistentDataPath + "/RuntimeResource/log";

            if(!Directory.Exists(m_logPath))
            {
                Directory.CreateDirectory(m_logPath);
            }
            
            m_logFilePath = m_logPath + "/"+ string.Format(m_logFileName, DateTime.Today.ToString("yyyyMMdd"));
            try
            {
                // Assigned before the stream is opened, so if opening fails WriteLog still works
                // and Write only echoes to the console because m_sw stays null.
                m_logWriter = this.Write;
                // Append creates the file or continues at its end; FileShare.ReadWrite lets other
                // handles open the file while this one holds it.
                m_fs = new FileStream(m_logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                m_sw = new StreamWriter(m_fs);

            }
            catch(Exception ex)
            {
                Debug.LogError(ex.Message);
            }
        }

        public string LogPath { get { return this.m_logPath; } }

        public void Release()
        {
            lock (m_locker)
            {
                if (m_sw != null)
                {
                    // Closing the StreamWriter also closes the FileStream beneath it, so the later
                    // Close on m_fs is redundant but harmless.
                    m_sw.Close();
                    m_sw.Dispose();
                }

                if (m_fs != null)
                {
                    m_fs.Close();
                    m_fs.Dispose();
                }
                
            }
        }

        public void UploadTodayLog()
        {
        }
        
        internal void WriteLog(String msg, LoggerLevel level, bool writeEditorLog)
        {
            if (Application.platform == RuntimePlatform.WindowsWebPlayer)
            {
                return;
            }
            // iOS writes on the calling thread; elsewhere BeginInvoke runs Write on the thread
            // pool. The lock serializes those calls but does not fix their order, so lines from
            // quick successive calls may land out of order.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                m_logWriter(msg, level, writeEditorLog);
            }
            else
            {
                m_logWriter.BeginInvoke(msg, level, writeEditorLog, null, null);
            }
            // Runs immediately on the calling thread, whether or not the file write has happened
            // yet.
            UploadBug(msg, level);
        }

        private void Write(String msg, LoggerLevel level, bool writeEditorLog)
        {
            lock (m_locker)
            {
                try
                {
                    if (writeEditorLog)
                    {
                        switch (level)
                        {
                            case LoggerLevel.DEBUG:
                            case LoggerLevel.INFO:
                                Debug.Log(msg);
                                break;

                            case LoggerLevel.WARNING:
                                Debug.LogWarning(msg);
                                break;

                            case LoggerLevel.ERROR:
                            case LoggerLevel.EXCEPT:
                            case LoggerLevel.CRITICAL:
                                Debug.LogError(msg);
                                break;

                            default:
                                break;
                        }
                    }


                    if (m_sw != null)
                    {
                        m_sw.WriteLine(msg);
                        // Flushing after every line puts the text on disk even if Release is never
                        // called.
                        m_sw.Flush();
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.Message);
                }
            }
        }

        private void UploadBug(string message, LoggerLevel level)
        {
            // Only the three most severe levels are reported; DEBUG, INFO and WARNING stay local.
            if (level == LoggerLevel.ERROR || level == LoggerLevel.EXCEPT || level == LoggerLevel.CRITICAL)
            {
                string bugmsg = GetBugMsg(message);
                LogUploader.GetInstance().UploadBug(bugmsg);
            }

        }

        /// <summary>
        /// Builds a separator line, a timestamp line, and then one line with the platform and
        /// device model, with the message appended directly after the model.
        /// </summary>
        public static string GetBugMsg(string  message)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("------------------------------------------------------\n");
            sb.AppendFormat("logtime：[{0}]\n", getCurrentTime());
            sb.AppendFormat("platform：{0} ", Application.platform);
            sb.AppendFormat("deviceinfo：device={0}", SystemInfo.deviceModel);
            sb.Append(message).Append("\n");
            return sb.ToString();
        }
        static string getCurrentTime()
        {
            // Invariant culture keeps the separators the same on every device locale; fff adds
            // milliseconds.
            return DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss fff", DateTimeFormatInfo.InvariantInfo);

        }
    }
}

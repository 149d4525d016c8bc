/*
 * Reports a start-up failure: the caller sets code and code_msg, then Inst.Run() logs them as an
 * error, which writes them to the driver log and posts them as a bug report.
 */
namespace GameLoader
{
    public class APMManager
    {
        public static int code;
        public static string code_msg;
        public static readonly APMManager Inst = new APMManager();

        private APMManager()
        {
        }

        public void Run()
        {
            DriverLogger.Error(string.Format("[APM] code:{0}, msg:{1}", code, code_msg), true);
        }
    }
}

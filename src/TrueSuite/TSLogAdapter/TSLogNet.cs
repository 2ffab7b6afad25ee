using log4net;
using log4net.Config;

namespace TSLogAdapter
{
    /// <summary>
    /// Trace lines of the named logger, written through log4net as the program's .config file
    /// sets it up; the first logger made reads that configuration.
    /// </summary>
    public class TSLogNet
    {
        private ILog m_objLog = null;

        static TSLogNet()
        {
            XmlConfigurator.Configure();
        }

        public TSLogNet(string strName)
        {
            m_objLog = LogManager.GetLogger(strName);
        }

        public void Trace(string strMessage)
        {
            m_objLog.Debug(strMessage);
        }

        public void Trace(string strFunction, string strMessage)
        {
            m_objLog.Debug(strFunction + " " + strMessage);
        }
    }
}

using System.ServiceProcess;
using System.Threading;

namespace InsiteCssService.Helper
{
    /// <summary>
    /// Windows service that polls the persisted Guidanz requests and sends them to the CSS server
    /// </summary>
    public class InsiteGuidanzService : ServiceBase
    {
        private Timer pollTimer;
        private int polling;

        public InsiteGuidanzService()
        {
            ServiceName = Constants.CssServiceName;
        }

        protected override void OnStart(string[] args)
        {
            pollTimer = new Timer(Poll, null, 0, Constants.CssServicePollInterval);
        }

        protected override void OnStop()
        {
            pollTimer.Dispose();
        }

        private async void Poll(object state)
        {
            // a poll does not start while the last one still runs
            if (Interlocked.Exchange(ref polling, 1) == 1)
            {
                return;
            }
            try
            {
                await CssRequestManager.SendPersistedRequests();
            }
            finally
            {
                polling = 0;
            }
        }

        public static void Main()
        {
            ServiceBase.Run(new InsiteGuidanzService());
        }
    }
}

using WcfClientLib;

namespace Lorvitec.OutlookAddIn
{
    /// <summary>
    /// The add-in's call control: places calls through the add-in's connection to the alert server.
    /// </summary>
    public class LorvitecUserCtl
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("LorvitecUserCtl");
        private readonly WcfClient m_WcfClient;

        public LorvitecUserCtl(WcfClient wcfClient)
        {
            m_WcfClient = wcfClient;
        }

        public void PlaceCall(string number)
        {
            Log.VerboseFormat("Placing a call to {0}", number);
            m_WcfClient.Dial(number);
        }
    }
}

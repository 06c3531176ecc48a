/*
 * Declares an enum naming four Office applications and delegate types for process start and
 * termination, the Outlook process lifecycle, contact searches and contact image requests.
 */
namespace WcfClientLib
{
    public enum OfficeComponent
    {
        Word,
        Excel,
        PowerPoint,
        Outlook
    }

    public delegate void ProcessStartEventHandler(bool bInitWcfClient, bool OutlookContactsSync);

    public delegate void ProcessTerminationEventHandler();

    public delegate void OutlookProcessStartEventHandler();

    public delegate void OutlookProcessTerminationEventHandler();

    public delegate void FindOutlookContactsEventHandler();

    public delegate void GetContactImageEventHandler(string email, string name, string num, string callUid);
} //namespace WcfClientLib

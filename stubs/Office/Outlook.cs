// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), part of the host program
// that is not here: only the members this project calls.
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>A page of Outlook's Options dialog.</summary>
    public interface PropertyPage
    {
        void Apply();
        bool Dirty { get; }
        void GetPageInfo(ref string HelpFile, ref int HelpContext);
    }

    /// <summary>The Options dialog's side of a page: told when the page's status changes.</summary>
    public interface PropertyPageSite
    {
        void OnStatusChange();
    }

    /// <summary>The pages of the Options dialog, handed to an add-in to add its own.</summary>
    public interface PropertyPages
    {
        void Add(object Page, string Title);
    }
}

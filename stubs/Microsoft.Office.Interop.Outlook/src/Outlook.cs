// Stand-in of the Outlook interop types for building and running the BrasaRio client without Outlook.
// Outlook is a host program reached through COM: these interfaces carry no COM identity, so no Outlook
// object is ever cast to them and the client's mail helper takes its "Outlook is required" path.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlBodyFormat
    {
        olFormatHTML = 2
    }

    public interface Application
    {
        object CreateItem(OlItemType ItemType);
    }

    public interface Attachments
    {
        object Add(object Source, object Type, object Position, object DisplayName);
    }

    public interface Recipients
    {
        object Add(string Name);
    }

    public interface _MailItem
    {
        string Subject { get; set; }

        string Body { get; set; }

        OlBodyFormat BodyFormat { get; set; }

        Attachments Attachments { get; }

        Recipients Recipients { get; }

        void Display(object Modal);
    }

    public interface MailItem : _MailItem
    {
    }
}

namespace dorvodor
{
    /// <summary>MAPI recipient class (MapiRecipDesc.ulRecipClass).</summary>
    public enum MapiRecipType
    {
        To = 1,
        Bcc = 3
    }

    /// <summary>Outlook item kind for Application.CreateItem (OlItemType).</summary>
    public enum OutlookItemType
    {
        OlMailItem = 0
    }

    /// <summary>Outlook attachment kind for Attachments.Add (OlAttachmentType).</summary>
    public enum OutlookAttachmentType
    {
        olByValue = 1
    }

    /// <summary>Outlook mail recipient type (OlMailRecipientType).</summary>
    public enum OutlookMessageRecipientType
    {
        olTo = 1,
        olBCC = 3
    }
}

using Aid.Utility.Common;

namespace Aid.AgriBusNavi;

/// <summary>
/// Base of the documents the app keeps in its local store (the settings kinds): identity, name, demo flag and time
/// stamps. OverWriteExceptIdWith takes another document's content but keeps this document's Id, so a copy can replace
/// the content of a stored document without changing which document it is.
/// </summary>
public abstract class DocumentItem
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;

    //アプリ起動テストモード
    public bool ForDemo { get; set; }

    public DateTime LastModifiedDateTime { get; set; } = DateTimeProxy.Now;

    // MetaDataなどの更新日時
    public DateTime MetaDataUpdatedAt { get; set; } = DateTimeProxy.Now;

    protected DocumentItem()
    {
    }

    protected DocumentItem(bool forDemo)
    {
        ForDemo = forDemo;
    }

    /// <summary>Brings derived values up to date before the document is stored; nothing to do at this level.</summary>
    public virtual void Update()
    {
    }

    /// <summary>Replaces out-of-range values with defaults; nothing to check at this level.</summary>
    public virtual void Validate()
    {
    }

    public void OverWriteExceptIdWith(DocumentItem item)
    {
        if (item == null) throw new ArgumentNullException(nameof(item));
        Name = item.Name;
        ForDemo = item.ForDemo;
        LastModifiedDateTime = item.LastModifiedDateTime;
        MetaDataUpdatedAt = item.MetaDataUpdatedAt;
    }
}

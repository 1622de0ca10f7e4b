/*
 * Abstract base for stored settings records. It exposes two inherited timestamps as tick counts
 * and requires each subclass to supply a version code, copy from another item, reset to factory
 * values and respond to a version change.
 */
using System;

namespace Aid.AgriBusNavi;

public abstract class SettingsItem : DocumentItem
{
    public long LastModifiedDateTimeLong
    {
        get
        {
            return LastModifiedDateTime.Ticks;
        }
    }
    public long MetaDataUpdatedAtLong
    {
        get
        {
            return MetaDataUpdatedAt.Ticks;
        }
    }
    public abstract int VersionCode { get; set; }

    public SettingsItem()
    {
    }

    public SettingsItem(bool forDemo) : base(forDemo)
    {
    }

    public abstract void OverWriteWith(SettingsItem item);

    public abstract void RestoreFactorySettings();

    public abstract void OnVersionChanged(int currentVersionCode);
}

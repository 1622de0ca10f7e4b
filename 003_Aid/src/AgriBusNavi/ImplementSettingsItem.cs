/*
 * Holds one named implement configuration: its type, working width, guidance interval, mounting
 * center, up to 64 section widths and the section-control timing. The center vector and the width
 * array are kept in JSON-ignored properties. Serialization reaches them through a text property
 * and 64 separate float properties, so every serialized value is a plain string or number.
 * OverWriteWith copies every setting but the base identifier from another item of the same type.
 * RestoreFactorySettings resets the core geometry only, and Update, Validate and OnVersionChanged
 * do nothing here.
 */
using Aid.Geometry;
using Newtonsoft.Json;

namespace Aid.AgriBusNavi;

/// <summary>
/// The attribute text matches the FetchOrder constant below, so records of this type are listed by
/// Name. Changing one without the other leaves the two out of step.
/// </summary>
[FetchOrder("ORDER BY Name")]
public class ImplementSettingsItem : SettingsItem
{
    public const string TableName = "ImplmentSettingsItems";
    public const string FetchOrder = "ORDER BY Name";

    /// <summary>
    /// RestoreFactorySettings writes this value back. A newly constructed item has no initializer
    /// on ImplementType, so it starts at the enum's zero value, which need not be this member.
    /// </summary>
    public const ImplementTypeEnum DefaultImplementType = ImplementTypeEnum.RearrHitchDirectMount;

    /// <summary>
    /// This one default serves both WorkWidth and GuidanceInterval, so a fresh or reset item has a
    /// work width of 10.0 and a guidance interval of 10.0.
    /// </summary>
    public const float DefaultWorkWidth = 10.0f;

    /// <summary>
    /// This sizes SectionWidthList and matches the 64 properties SectionWidth0 through
    /// SectionWidth63. Raising it alone grows the array but adds no property to reach the new
    /// slots. Lowering it below 64 makes the higher-numbered properties throw
    /// IndexOutOfRangeException.
    /// </summary>
    public const int MaxNumOfSections = 64;

    /// <summary>
    /// Excluded from JSON; ImplementCenterAsText carries it instead. It survives a round trip only
    /// as far as Vector3.FromString parses what Vector3.ToString writes.
    /// </summary>
    [JsonIgnore]
    public Vector3 ImplementCenter { get; set; } = Vector3.Zero;

    /// <summary>
    /// Plain storage for the abstract base member; OnVersionChanged in this class does not read it.
    /// </summary>
    public override int VersionCode { get; set; }

    public ImplementTypeEnum ImplementType { get; set; }

    public float GuidanceInterval { get; set; } = DefaultWorkWidth;

    public float WorkWidth { get; set; } = DefaultWorkWidth;

    /// <summary>
    /// Serialized text form of ImplementCenter. Reading formats the current vector, and writing
    /// replaces the whole vector with the parsed value.
    /// </summary>
    public string ImplementCenterAsText
    {
        get
        {
            return ImplementCenter.ToString();
        }
        set
        {
            ImplementCenter = Vector3.FromString(value);
        }
    }

    /// <summary>
    /// Starts at 1, and RestoreFactorySettings sets it back to 1. No code in this class checks it
    /// against MaxNumOfSections or keeps it at least 1.
    /// </summary>
    public int NumOfSections { get; set; } = 1;

    /// <summary>
    /// A fixed 64-slot array, created once per instance and never replaced because the property has
    /// no setter. Every slot starts at 0. JSON ignores the array, so the SectionWidthN properties
    /// below are how its values are read and written one slot at a time.
    /// </summary>
    [JsonIgnore]
    public float[] SectionWidthList { get; } = new float[MaxNumOfSections];

    /// <summary>
    /// OverWriteWith copies this value but RestoreFactorySettings does not reset it, so a factory
    /// reset keeps it. ControlOffDelayTime, UseSectionControl and OverlapThresholdOfSectionOn
    /// behave the same way.
    /// </summary>
    public float ControlOnDelayTime { get; set; }

    public float ControlOffDelayTime { get; set; }

    public bool UseSectionControl { get; set; }

    /// <summary>
    /// Each SectionWidthN property passes straight through to slot N of SectionWidthList, so
    /// serialization sees 64 separate float members. For example, setting SectionWidth3 to 1.5
    /// stores 1.5 in SectionWidthList[3]. Every slot is exposed and stored whatever NumOfSections
    /// holds.
    /// </summary>
    public float SectionWidth0
    {
        get
        {
            return SectionWidthList[0];
        }
        set
        {
            SectionWidthList[0] = value;
        }
    }

    public float SectionWidth1
    {
        get
        {
            return SectionWidthList[1];
        }
        set
        {
            SectionWidthList[1] = value;
        }
    }

    public float SectionWidth2
    {
        get
        {
            return SectionWidthList[2];
        }
        set
        {
            SectionWidthList[2] = value;
        }
    }

    public float SectionWidth3
    {
        get
        {
            return SectionWidthList[3];
        }
        set
        {
            SectionWidthList[3] = value;
        }
    }

    public float SectionWidth4
    {
        get
        {
            return SectionWidthList[4];
        }
        set
        {
            SectionWidthList[4] = value;
        }
    }

    public float SectionWidth5
    {
        get
        {
            return SectionWidthList[5];
        }
        set
        {
            SectionWidthList[5] = value;
        }
    }

    public float SectionWidth6
    {
        get
        {
            return SectionWidthList[6];
        }
        set
        {
            SectionWidthList[6] = value;
        }
    }

    public float SectionWidth7
    {
        get
        {
            return SectionWidthList[7];
        }
        set
        {
            SectionWidthList[7] = value;
        }
    }

    public float SectionWidth8
    {
        get
        {
            return SectionWidthList[8];
        }
        set
        {
            SectionWidthList[8] = value;
        }
    }

    public float SectionWidth9
    {
        get
        {
            return SectionWidthList[9];
        }
        set
        {
            SectionWidthList[9] = value;
        }
    }

    public float SectionWidth10
    {
        get
        {
            return SectionWidthList[10];
        }
        set
        {
            SectionWidthList[10] = value;
        }
    }

    public float SectionWidth11
    {
        get
        {
            return SectionWidthList[11];
        }
        set
        {
            SectionWidthList[11] = value;
        }
    }

    public float SectionWidth12
    {
        get
        {
            return SectionWidthList[12];
        }
        set
        {
            SectionWidthList[12] = value;
        }
    }

    public float SectionWidth13
    {
        get
        {
            return SectionWidthList[13];
        }
        set
        {
            SectionWidthList[13] = value;
        }
    }

    public float SectionWidth14
    {
        get
        {
            return SectionWidthList[14];
        }
        set
        {
            SectionWidthList[14] = value;
        }
    }

    public float SectionWidth15
    {
        get
        {
            return SectionWidthList[15];
        }
        set
        {
            SectionWidthList[15] = value;
        }
    }

    public float SectionWidth16
    {
        get
        {
            return SectionWidthList[16];
        }
        set
        {
            SectionWidthList[16] = value;
        }
    }

    public float SectionWidth17
    {
        get
        {
            return SectionWidthList[17];
        }
        set
        {
            SectionWidthList[17] = value;
        }
    }

    public float SectionWidth18
    {
        get
        {
            return SectionWidthList[18];
        }
        set
        {
            SectionWidthList[18] = value;
        }
    }

    public float SectionWidth19
    {
        get
        {
            return SectionWidthList[19];
        }
        set
        {
            SectionWidthList[19] = value;
        }
    }

    public float SectionWidth20
    {
        get
        {
            return SectionWidthList[20];
        }
        set
        {
            SectionWidthList[20] = value;
        }
    }

    public float SectionWidth21
    {
        get
        {
            return SectionWidthList[21];
        }
        set
        {
            SectionWidthList[21] = value;
        }
    }

    public float SectionWidth22
    {
        get
        {
            return SectionWidthList[22];
        }
        set
        {
            SectionWidthList[22] = value;
        }
    }

    public float SectionWidth23
    {
        get
        {
            return SectionWidthList[23];
        }
        set
        {
            SectionWidthList[23] = value;
        }
    }

    public float SectionWidth24
    {
        get
        {
            return SectionWidthList[24];
        }
        set
        {
            SectionWidthList[24] = value;
        }
    }

    public float SectionWidth25
    {
        get
        {
            return SectionWidthList[25];
        }
        set
        {
            SectionWidthList[25] = value;
        }
    }

    public float SectionWidth26
    {
        get
        {
            return SectionWidthList[26];
        }
        set
        {
            SectionWidthList[26] = value;
        }
    }

    public float SectionWidth27
    {
        get
        {
            return SectionWidthList[27];
        }
        set
        {
            SectionWidthList[27] = value;
        }
    }

    public float SectionWidth28
    {
        get
        {
            return SectionWidthList[28];
        }
        set
        {
            SectionWidthList[28] = value;
        }
    }

    public float SectionWidth29
    {
        get
        {
            return SectionWidthList[29];
        }
        set
        {
            SectionWidthList[29] = value;
        }
    }

    public float SectionWidth30
    {
        get
        {
            return SectionWidthList[30];
        }
        set
        {
            SectionWidthList[30] = value;
        }
    }

    public float SectionWidth31
    {
        get
        {
            return SectionWidthList[31];
        }
        set
        {
            SectionWidthList[31] = value;
        }
    }

    public float SectionWidth32
    {
        get
        {
            return SectionWidthList[32];
        }
        set
        {
            SectionWidthList[32] = value;
        }
    }

    public float SectionWidth33
    {
        get
        {
            return SectionWidthList[33];
        }
        set
        {
            SectionWidthList[33] = value;
        }
    }

    public float SectionWidth34
    {
        get
        {
            return SectionWidthList[34];
        }
        set
        {
            SectionWidthList[34] = value;
        }
    }

    public float SectionWidth35
    {
        get
        {
            return SectionWidthList[35];
        }
        set
        {
            SectionWidthList[35] = value;
        }
    }

    public float SectionWidth36
    {
        get
        {
            return SectionWidthList[36];
        }
        set
        {
            SectionWidthList[36] = value;
        }
    }

    public float SectionWidth37
    {
        get
        {
            return SectionWidthList[37];
        }
        set
        {
            SectionWidthList[37] = value;
        }
    }

    public float SectionWidth38
    {
        get
        {
            return SectionWidthList[38];
        }
        set
        {
            SectionWidthList[38] = value;
        }
    }

    public float SectionWidth39
    {
        get
        {
            return SectionWidthList[39];
        }
        set
        {
            SectionWidthList[39] = value;
        }
    }

    public float SectionWidth40
    {
        get
        {
            return SectionWidthList[40];
        }
        set
        {
            SectionWidthList[40] = value;
        }
    }

    public float SectionWidth41
    {
        get
        {
            return SectionWidthList[41];
        }
        set
        {
            SectionWidthList[41] = value;
        }
    }

    public float SectionWidth42
    {
        get
        {
            return SectionWidthList[42];
        }
        set
        {
            SectionWidthList[42] = value;
        }
    }

    public float SectionWidth43
    {
        get
        {
            return SectionWidthList[43];
        }
        set
        {
            SectionWidthList[43] = value;
        }
    }

    public float SectionWidth44
    {
        get
        {
            return SectionWidthList[44];
        }
        set
        {
            SectionWidthList[44] = value;
        }
    }

    public float SectionWidth45
    {
        get
        {
            return SectionWidthList[45];
        }
        set
        {
            SectionWidthList[45] = value;
        }
    }

    public float SectionWidth46
    {
        get
        {
            return SectionWidthList[46];
        }
        set
        {
            SectionWidthList[46] = value;
        }
    }

    public float SectionWidth47
    {
        get
        {
            return SectionWidthList[47];
        }
        set
        {
            SectionWidthList[47] = value;
        }
    }

    public float SectionWidth48
    {
        get
        {
            return SectionWidthList[48];
        }
        set
        {
            SectionWidthList[48] = value;
        }
    }

    public float SectionWidth49
    {
        get
        {
            return SectionWidthList[49];
        }
        set
        {
            SectionWidthList[49] = value;
        }
    }

    public float SectionWidth50
    {
        get
        {
            return SectionWidthList[50];
        }
        set
        {
            SectionWidthList[50] = value;
        }
    }

    public float SectionWidth51
    {
        get
        {
            return SectionWidthList[51];
        }
        set
        {
            SectionWidthList[51] = value;
        }
    }

    public float SectionWidth52
    {
        get
        {
            return SectionWidthList[52];
        }
        set
        {
            SectionWidthList[52] = value;
        }
    }

    public float SectionWidth53
    {
        get
        {
            return SectionWidthList[53];
        }
        set
        {
            SectionWidthList[53] = value;
        }
    }

    public float SectionWidth54
    {
        get
        {
            return SectionWidthList[54];
        }
        set
        {
            SectionWidthList[54] = value;
        }
    }

    public float SectionWidth55
    {
        get
        {
            return SectionWidthList[55];
        }
        set
        {
            SectionWidthList[55] = value;
        }
    }

    public float SectionWidth56
    {
        get
        {
            return SectionWidthList[56];
        }
        set
        {
            SectionWidthList[56] = value;
        }
    }

    public float SectionWidth57
    {
        get
        {
            return SectionWidthList[57];
        }
        set
        {
            SectionWidthList[57] = value;
        }
    }

    public float SectionWidth58
    {
        get
        {
            return SectionWidthList[58];
        }
        set
        {
            SectionWidthList[58] = value;
        }
    }

    public float SectionWidth59
    {
        get
        {
            return SectionWidthList[59];
        }
        set
        {
            SectionWidthList[59] = value;
        }
    }

    public float SectionWidth60
    {
        get
        {
            return SectionWidthList[60];
        }
        set
        {
            SectionWidthList[60] = value;
        }
    }

    public float SectionWidth61
    {
        get
        {
            return SectionWidthList[61];
        }
        set
        {
            SectionWidthList[61] = value;
        }
    }

    public float SectionWidth62
    {
        get
        {
            return SectionWidthList[62];
        }
        set
        {
            SectionWidthList[62] = value;
        }
    }

    /// <summary>
    /// The last slot, index 63, which is MaxNumOfSections minus 1.
    /// </summary>
    public float SectionWidth63
    {
        get
        {
            return SectionWidthList[63];
        }
        set
        {
            SectionWidthList[63] = value;
        }
    }

    /// <summary>
    /// Starts false, and RestoreFactorySettings sets it back to false.
    /// </summary>
    public bool ShowOverlappedSections { get; set; }

    public float OverlapThresholdOfSectionOn { get; set; }

    /// <summary>
    /// Leaves every property at its initializer value: work width and guidance interval 10.0, one
    /// section, center zero, and all widths 0.
    /// </summary>
    public ImplementSettingsItem()
    {
    }

    /// <summary>
    /// Passes forDemo on to the base constructor; nothing in this class reads it.
    /// </summary>
    public ImplementSettingsItem(bool forDemo) : base(forDemo)
    {
    }

    /// <summary>
    /// Update and Validate are empty overrides. This class keeps no derived state to refresh and
    /// checks no ranges.
    /// </summary>
    public override void Update()
    {
    }

    public override void Validate()
    {
    }

    /// <summary>
    /// item must be an ImplementSettingsItem. The base fields other than the identifier are copied
    /// first through OverWriteExceptIdWith, so an item of another type throws InvalidCastException
    /// at the first cast below only after those fields have already changed.
    /// </summary>
    public override void OverWriteWith(SettingsItem item)
    {
        OverWriteExceptIdWith(item);
        ImplementType = ((ImplementSettingsItem)item).ImplementType;
        GuidanceInterval = ((ImplementSettingsItem)item).GuidanceInterval;
        WorkWidth = ((ImplementSettingsItem)item).WorkWidth;
        ImplementCenter = ((ImplementSettingsItem)item).ImplementCenter;
        NumOfSections = ((ImplementSettingsItem)item).NumOfSections;
        ShowOverlappedSections = ((ImplementSettingsItem)item).ShowOverlappedSections;
        ((ImplementSettingsItem)item).SectionWidthList.CopyTo(SectionWidthList, 0);
        // The CopyTo just before this line copies all 64 width values into this item's own array
        // rather than sharing the source array. Later edits to one item's widths therefore leave
        // the other item unchanged, and slots past NumOfSections are copied as well.
        ControlOnDelayTime = ((ImplementSettingsItem)item).ControlOnDelayTime;
        ControlOffDelayTime = ((ImplementSettingsItem)item).ControlOffDelayTime;
        UseSectionControl = ((ImplementSettingsItem)item).UseSectionControl;
        OverlapThresholdOfSectionOn = ((ImplementSettingsItem)item).OverlapThresholdOfSectionOn;
    }

    /// <summary>
    /// Resets only the type, both widths, the center, the section count and the overlap display.
    /// The section widths, both delay times, UseSectionControl and OverlapThresholdOfSectionOn keep
    /// their current values, and no base field is touched.
    /// </summary>
    public override void RestoreFactorySettings()
    {
        ImplementType = DefaultImplementType;
        GuidanceInterval = DefaultWorkWidth;
        WorkWidth = DefaultWorkWidth;
        ImplementCenter = Vector3.Zero;
        NumOfSections = 1;
        ShowOverlappedSections = false;
    }

    /// <summary>
    /// Empty, so a version change leaves every loaded value as it is.
    /// </summary>
    public override void OnVersionChanged(int currentVersionCode)
    {

    }
}

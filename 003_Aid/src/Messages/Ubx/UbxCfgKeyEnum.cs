/*
 * UBX configuration keys stored as uint; each short name aliases the matching _KEY value exactly.
 */
namespace Aid.Messages.Ubx
{
    public enum UbxCfgKeyEnum : uint
    {
        CFG_TMODE_MODE_KEY = 0x20030001,
        CFG_TMODE_FIXED_POS_ACC_KEY = 0x4003000f,
        CFG_TMODE_MODE = CFG_TMODE_MODE_KEY,
        CFG_TMODE_FIXED_POS_ACC = CFG_TMODE_FIXED_POS_ACC_KEY,
    }
}

/*
 * Byte-sized survey-in mode with values 1 to 3; zero has no named member.
 */
namespace Aid.Messages.AgriBus
{
    public enum DeviceSurveyInModeEnum : byte
    {
        SurveyIn = 1,
        Fix = 2,
        RtkMeasure = 3
    }
}

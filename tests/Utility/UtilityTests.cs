/*
 * Unit checks for the utility classes: nested TSV decoding, version ordering, range merging and
 * gap filling, the low-pass filter, byte-to-line splitting and stepped animation, each with small
 * hand-traced values.
 */
using System.Text;
using Aid.Utility;

namespace Aid.Tests.Utility;

public class UtilityTests
{
    [Fact]
    public void TsvDecodeNestsKeysByIndentAndKeepsValueRows()
    {
        // Depth is the number of leading tabs; a row with a tab-separated value is a value row,
        // and a bare name is a key.
        string tsv = "Root\r\n\tShape\r\n\t\tName\tfield\r\n\t\tName\tsecond\r\n\tOther\r\n\t\tX\t1\t2\r\n";
        var root = TabSeparatedValuesHandler.DecodeTsvStringToRestore(tsv, 1);
        // Value rows under a key row are kept, in order, in that key's dictionary under the key's name.
        var shape = (Dictionary<string, object>)((Dictionary<string, object>)root["Root"])["Shape"];
        var rows = (List<object>)shape["Shape"];
        // Value rows come back as string arrays split on tabs, without the indent.
        Assert.Equal(new[] { "Name", "field" }, (string[])rows[0]);
        Assert.Equal(new[] { "Name", "second" }, (string[])rows[1]);
        var other = (Dictionary<string, object>)((Dictionary<string, object>)root["Root"])["Other"];
        Assert.Equal(new[] { "X", "1", "2" }, (string[])((List<object>)other["Other"])[0]);

        // A key row right after a deeper key row goes back to its own depth.
        Assert.Equal(new[] { "A", "B" }, TabSeparatedValuesHandler.DecodeTsvStringToRestore("A\r\n\tEmpty\r\nB\r\n", 1).Keys);
    }

    [Fact]
    public void VersionComparesNumbersNewestFirstAndRejectsGarbage()
    {
        var list = new List<Aid.Utility.Version> { new("1.2.3"), new("1.10.0rc"), new("0.9.9") };
        // Sort puts the newest first, and parts compare as numbers: 1.10 is above 1.2 because 10 >
        // 2.
        list.Sort();
        Assert.Equal(new[] { "1.10.0rc", "1.2.3", "0.9.9" }, list.Select(v => v.ToString()));
        // A trailing letter is ignored, so these two compare as equal.
        Assert.Equal(0, new Aid.Utility.Version("2.0.1a").CompareTo(new Aid.Utility.Version("2.0.1b")));
        // A leading "v" makes the text invalid.
        Assert.False(new Aid.Utility.Version("v1").IsValid);
    }

    [Fact]
    public void RangeArrayMergesOverlapsAndKeepsGaps()
    {
        var ranges = new RangeArray();
        ranges.Add(new Aid.Utility.Range(10, 20));
        ranges.Add(new Aid.Utility.Range(30, 40));
        ranges.Add(new Aid.Utility.Range(0, 5));
        ranges.Add(new Aid.Utility.Range(15, 32));   // joins 10-20 and 30-40
        Assert.Equal(new[] { (0.0, 5.0), (10.0, 40.0) }, ranges.RangeList.Select(r => (r.Low, r.High)));
        // The 5-wide gap between 5 and 10 closes with FillGap(5), leaving one range from 0 to 40.
        ranges.FillGap(5);
        Assert.Equal(new[] { (0.0, 40.0) }, ranges.RangeList.Select(r => (r.Low, r.High)));
    }

    [Fact]
    public void LowPassFilterStartsAtTheFirstSampleThenMovesByRatio()
    {
        var filter = new LowPassFilter { Ratio = 0.25 };
        Assert.Equal(10, filter.SetNewValue(10));
        // 10 + 0.25 × (20 − 10) = 12.5.
        Assert.Equal(12.5, filter.SetNewValue(20));
        filter.Clear(false);
        // After Clear, the next sample becomes the output again, as a first sample does.
        Assert.Equal(4, filter.SetNewValue(4));
    }

    [Fact]
    public void BytesToLineStringConverterSplitsOnCrLfAcrossChunks()
    {
        var conv = new BytesToLineStringConverter(16, 4);
        conv.AppendByteArray(Encoding.ASCII.GetBytes("$GPGGA,1\r\n$GP"));
        // A bare LF also ends a line, and the "$GP" held from the first chunk is joined to this
        // one.
        conv.AppendByteArray(Encoding.ASCII.GetBytes("VTG,2\n"));
        Assert.Equal("$GPGGA,1", conv.GetNextLine());
        Assert.Equal("$GPVTG,2", conv.GetNextLine());
        // With no complete line left, GetNextLine gives an empty string, not null.
        Assert.Equal(string.Empty, conv.GetNextLine());
        bool overflow = false;
        conv.LineBufferOverflow += (_, _) => overflow = true;
        // Twenty characters before the line break are more than the converter will hold, so
        // LineBufferOverflow is raised.
        conv.AppendByteArray(Encoding.ASCII.GetBytes(new string('x', 20) + "\r\n"));
        Assert.True(overflow);
    }

    [Fact]
    public void AnimationStepsThroughElementsAndHoldsTheEnd()
    {
        var anim = new Animation<double>();
        anim.Add(AnimationElement.GetLinearAnimationDouble(0, 10, 100));
        anim.Add(AnimationElement.GetLinearAnimationDouble(10, 0, 100));
        // At 50 the first element is halfway from 0 to 10.
        Assert.Equal(5, anim.GetValue(50), 6);
        // 150 is 50 into the second element, which falls from 10 to 0, giving 5.
        Assert.Equal(5, anim.GetValue(150), 6);
        // Past the end of both elements, the last value, 0, is held.
        Assert.Equal(0, anim.GetValue(500), 6);
        anim.RepeatTime = -1;
        // With RepeatTime −1 the 200-unit sequence repeats, so 250 maps back to 50 and gives 5.
        Assert.Equal(5, anim.GetValue(250), 6);
    }
}

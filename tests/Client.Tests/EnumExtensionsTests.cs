using Client.Global.Enums;

namespace Client.Tests;

// FlexBufferChannel names each decoded field by its tag; the market-data objects look those names up.
public class EnumExtensionsTests
{
    [Fact]
    public void FastEnumToString_gives_each_field_its_own_name()
    {
        foreach (FlexBufferProtocolField field in Enum.GetValues<FlexBufferProtocolField>())
            Assert.Equal(Enum.GetName(field), field.FastEnumToString());
        Assert.Equal(string.Empty, ((FlexBufferProtocolField)int.MaxValue).FastEnumToString());
    }
}

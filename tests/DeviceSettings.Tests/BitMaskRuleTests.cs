using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Domain.Parameter.Commands;

namespace DeviceSettings.Tests;

public class BitMaskRuleTests
{
    private static BitMaskParameter Mask(ModeType mode, out Guid bit0) =>
        new(Guid.NewGuid(), ParameterLocation.AsConfigurationGroup(Guid.NewGuid(), "G", "Outputs"), "Mask", mode, "WORD",
            "0", "0", "65535", 2,
            [new BitParameter(bit0 = Guid.NewGuid(), 0, "A", "FALSE", 2, mode), new BitParameter(Guid.NewGuid(), 1, "B", "FALSE", 2, mode)]);

    [Fact]
    public void A_writing_mask_with_its_own_value_and_a_bit_value_gets_the_multiple_entry_error_until_one_is_cleared()
    {
        var mask = Mask(ModeType.Writing, out var bit0);

        mask.Execute(new ChangeParameterValue(Some("3")));
        mask.Execute(new ChangeBitParameterValue(Some("TRUE"), bit0));

        Assert.True(mask.HasErrors<MultipleEntryBitMaskError>());
        Assert.Single(mask.GetBitErrorsBy(bit0).OfType<MultipleEntryBitMaskError>());

        mask.Execute(new ChangeParameterValue(Some("")));

        Assert.False(mask.HasErrors<MultipleEntryBitMaskError>());
        Assert.Empty(mask.GetBitErrorsBy(bit0));
    }

    [Fact]
    public void A_reading_mask_never_gets_the_multiple_entry_error()
    {
        var mask = Mask(ModeType.Reading, out var bit0);

        mask.Execute(new ChangeParameterValue(Some("3")));
        mask.Execute(new ChangeBitParameterValue(Some("TRUE"), bit0));

        Assert.False(mask.HasErrors<MultipleEntryBitMaskError>());
    }
}

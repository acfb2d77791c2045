using System.Collections.Frozen;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Application.Domain.Device.Commands;
using TargetParser;

namespace DeviceSettings.Tests;

public class DeviceRuleTests
{
    [Fact]
    public void A_mode_change_to_a_mode_the_location_lacks_throws_and_keeps_the_current_mode()
    {
        var parser = new JsonTargetParser();
        var root = Plugin.Catalog().Single();
        var components = root.Children.Select(child => parser.ParseComponent(child.Content))
            .Append(parser.ParseComponent(root.Content)).ToFrozenDictionary(component => component.Id);
        var device = new DeviceBuilder("device", components, Guid.NewGuid(), Guid.NewGuid(), "Device1", "Device1", "Controller")
            .AddConfigurations().AddModes().GetResult();
        device.Execute(new ChangeConfiguration("io_analog", "io_slot"));
        var voltage = device.GetCurrentModes().Single();

        Assert.Throws<InvalidOperationException>(() => device.Execute(new ChangeMode(voltage.Location, "mode_unknown")));

        Assert.Equal("mode_voltage", device.GetCurrentModes().Single().Id);
    }
}

// The headless Avalonia application the tests run in, styled as the host styles its window.
using Avalonia;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(DeviceSettings.Tests.TestApp))]

namespace DeviceSettings.Tests;

public sealed class TestApp : Avalonia.Application
{
    /// <summary>
    /// The Avalonia headless test runner calls this builder for the application named in the
    /// assembly attribute.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        // These themes are added after FluentTheme, and each avares source resolves against the
        // test assembly's base URI.
        foreach (var source in new[] { "avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml", "avares://Controls/Theme.axaml" })
            Styles.Add(new StyleInclude(new Uri("avares://DeviceSettings.Tests")) { Source = new Uri(source) });
    }
}

using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Logging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using FenvaRix.Avalonia;
using FenvaRix.Avalonia.IndependentRunner;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;
using FenvaRix.Avalonia.Toolkit;
using Microsoft.Extensions.DependencyInjection;

[assembly: AvaloniaTestApplication(typeof(FenvaRix.Tests.UiTests))]

namespace FenvaRix.Tests;

/// <summary>
/// UI base (issue 9): the program's <see cref="App"/> (Fluent theme, GurnetUi styles, resources) on the headless
/// platform, with the launcher and the toolkit window built as the program builds them. A missing static resource or
/// type fails while the window loads; a binding or property that cannot be resolved is logged and fails the test.
/// </summary>
public class UiTests
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [AvaloniaFact]
    public void LauncherAndToolkit_OpenWithTheAppResources()
    {
        var problems = new ProblemSink();
        Logger.Sink = problems;
        var root = Directory.CreateTempSubdirectory("fenvarix-ui").FullName;
        using var services = TestSupport.BuildServices(root);

        try
        {
            var launcher = new LauncherWindow(new LauncherViewModel());
            launcher.Show();
            var toolkit = new ToolkitLauncher(ActivatorUtilities.CreateInstance<ToolkitProvider>(services));
            toolkit.Show();
            Dispatcher.UIThread.RunJobs();

            Assert.True(launcher.IsVisible && toolkit.IsVisible);
            Assert.Same(launcher, ((Visual)launcher.TitleContent!).GetVisualRoot());
            Assert.Empty(ResourceKeysMissingFromApp());
            Assert.True(problems.Messages.Count == 0, string.Join(System.Environment.NewLine, problems.Messages));
            launcher.Close();
            toolkit.Close();
        }
        finally
        {
            Logger.Sink = null;
        }
    }

    /// <summary>
    /// The resource keys the views of FenvaRix.Avalonia name that neither their own file declares nor <see cref="App"/> holds (a
    /// missing key is not reported by Avalonia when a view loads).
    /// </summary>
    private static IEnumerable<string> ResourceKeysMissingFromApp()
    {
        var repository = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(repository.FullName, "FenvaRix.sln")))
        {
            repository = repository.Parent!;
        }

        return Directory.EnumerateFiles(Path.Combine(repository.FullName, "FenvaRix.Avalonia"), "*.axaml", SearchOption.AllDirectories)
            .SelectMany(file =>
            {
                var xaml = File.ReadAllText(file);
                return Regex.Matches(xaml, @"(?:Static|Dynamic)Resource ([\w.-]+)}")
                    .Select(match => match.Groups[1].Value)
                    .Where(key => !xaml.Contains($"x:Key=\"{key}\""));
            })
            .Where(key => !Application.Current!.TryFindResource(key, out _))
            .Distinct();
    }

    /// <summary>
    /// Keeps Avalonia's warnings and errors (unresolved bindings, invalid property values); a binding path that passes
    /// through a value not set yet (no account logged in) is no fault of the view and is left out.
    /// </summary>
    private sealed class ProblemSink : ILogSink
    {
        public List<string> Messages { get; } = [];

        public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning;

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) =>
            Messages.Add($"{area} {source}: {messageTemplate}");

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
        {
            if (!propertyValues.Any(value => value is string text && text.StartsWith("Value is null")))
            {
                Messages.Add($"{area} {source}: {messageTemplate} {string.Join(", ", propertyValues)}");
            }
        }
    }
}

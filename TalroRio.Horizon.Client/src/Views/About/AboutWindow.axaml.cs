/*
 * Shows the About window and fills its version label when it is built. It prefers the running
 * executable's file version, then the entry assembly's version, then fixed text. The view-model
 * constructor runs the parameterless one first, so the label is set before the data context.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using TalroRio.Horizon.Client.Helpers;
using TalroRio.Horizon.Client.ViewModels.About;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace TalroRio.Horizon.Client.Views.About;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        InitializeComponent();
        SetVersionText();
    }

    public AboutWindow(AboutViewModel viewModel) : this()
    {
        DataContext = viewModel;
    }

    private void SetVersionText()
    {
        var exePath = Environment.ProcessPath;
        if (exePath is not null)
        {
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(exePath);
            // A file version whose major, minor and build are all zero counts as absent and falls
            // through to the assembly version.
            if (info.FileMajorPart != 0 || info.FileMinorPart != 0 || info.FileBuildPart != 0)
            {
                VersionText.Text = $"Version {info.FileMajorPart}.{info.FileMinorPart}.{info.FileBuildPart}.{info.FilePrivatePart}";
                return;
            }
        }

        var assemblyVersion = Assembly.GetEntryAssembly()?.GetName().Version;
        // Only three parts are shown here, while the file-version branch shows four.
        VersionText.Text = assemblyVersion is not null
            ? $"Version {assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build}"
            : "Version 1.0.0";
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}

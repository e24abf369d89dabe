/*
 * Lets the user pick a client to import settings from and choose which setting groups to copy,
 * then reports the choice through the Completed event. Import and Cancel share one click handler
 * that tells them apart by sender. Changing the combo selection clears any shown error and enables
 * Import only while an item is selected. The combo is filled only through SetClients.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TalroRio.Horizon.Domain.ServerModels;

namespace TalroRio.Horizon.Client.Views.Components;

public partial class ImportSettingsToastCard : UserControl
{
    /// <summary>
    /// Raised on Import with a selected client, or on Cancel; Import without a valid selection
    /// shows an error and does not raise it.
    /// </summary>
    public event EventHandler<ImportSettingsToastParams>? Completed;

    public ImportSettingsToastCard()
    {
        InitializeComponent();

        ImportButton.Click += OnButtonClick;
        CancelButton.Click += OnButtonClick;

        SourceClientCombo.SelectionChanged += OnSelectionChanged;

        // All three groups start checked, so an Import without touching them copies every group.
        EffectsCheckBox.IsChecked = true;
        ShadowsCheckBox.IsChecked = true;
        DisplayAudioCheckBox.IsChecked = true;
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        HideValidationError();
        ImportButton.IsEnabled = SourceClientCombo.SelectedItem is not null;
    }

    private void OnButtonClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
            return;

        if (button == ImportButton)
        {
            // The cast gives null both when nothing is selected and when the item is not a
            // PrimalClient, and both cases end in the validation error.
            var selectedClient = SourceClientCombo.SelectedItem as PrimalClient;
            if (selectedClient is null)
            {
                ShowValidationError("Please select a client to import from.");
                return;
            }

            // A check box whose IsChecked is null counts as not importing that group.
            Completed?.Invoke(
                this,
                new ImportSettingsToastParams(
                    SelectedClient: selectedClient,
                    Cancel: false,
                    ImportEffects: EffectsCheckBox.IsChecked ?? false,
                    ImportShadows: ShadowsCheckBox.IsChecked ?? false,
                    ImportDisplayAudio: DisplayAudioCheckBox.IsChecked ?? false
                )
            );
        }
        else if (button == CancelButton)
        {
            // Cancel sends a null client with Cancel set, so handlers must check Cancel
            // before using SelectedClient.
            Completed?.Invoke(
                this,
                new ImportSettingsToastParams(
                    SelectedClient: null,
                    Cancel: true
                )
            );
        }
    }

    public void ShowValidationError(string message)
    {
        ValidationText.Text = message;
        ValidationText.IsVisible = true;
    }

    public void HideValidationError()
    {
        ValidationText.IsVisible = false;
    }

    public void SetClients(IEnumerable<PrimalClient> clients)
    {
        // Replaces any earlier list with the given sequence.
        SourceClientCombo.ItemsSource = clients;
    }

    public void FocusComboBox()
    {
        SourceClientCombo.Focus();
    }
}

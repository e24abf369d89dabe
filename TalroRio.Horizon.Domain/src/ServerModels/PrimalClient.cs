/*
 * Client installation record, serialized as JSON, that takes an old ClientType field and maps it
 * onto GameType. CurrentVersion is runtime-only state that notifies listeners when it changes, and
 * IsImported is read from a name prefix.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using TalroRio.Horizon.Domain.Enums;

namespace TalroRio.Horizon.Domain.ServerModels;

public class PrimalClient : System.ComponentModel.INotifyPropertyChanged
{
    private int _currentVersion;
    
    public string? ClientKey { get; set; }
    public string GameType { get; set; } = string.Empty;
    public string? ClientName { get; set; }
    public string? ClientPath { get; set; }
    
    [JsonPropertyName("ClientType")]
    public ClientType? LegacyClientType 
    { 
        // The getter always returns null, so this property serves only to take in the legacy value
        // when reading.
        get => null;
        set 
        { 
            // Fills GameType only while it is still empty, so a GameType already set wins; a
            // ClientType member named Foo becomes "foo".
            if (value.HasValue && string.IsNullOrEmpty(GameType))
                GameType = value.Value.ToString().ToLower();
        }
    }
    
    public bool NeedsUpdate { get; set; }
    
    /// <summary>
    /// Kept out of JSON, so the version exists only at runtime.
    /// </summary>
    [JsonIgnore]
    public int CurrentVersion 
    { 
        get => _currentVersion;
        set 
        { 
            // Equal assignments are skipped, so PropertyChanged fires only on a real change.
            if (_currentVersion != value)
            {
                _currentVersion = value;
                OnPropertyChanged();
            }
        }
    }

    [JsonIgnore]
    public bool IsImported => ClientName?.StartsWith("[I]") ?? false;
    
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}

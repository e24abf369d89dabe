/*
 * Game server entry built from its configuration. Status, last check time and patch number are
 * mutable and raise PropertyChanged so listeners can refresh. ServerUrl joins the config value
 * with the shared domain suffix from PrimalServerBase.
 */
using System;

namespace TalroRio.Horizon.Domain.ServerModels;

public sealed class PrimalServer(
    string serverName, 
    string serverConfig, 
    string gameType, 
    bool isActive, 
    int port, 
    PrimalProxy[] proxies, 
    string iconColor,
    int patchNumber) 
    : PrimalServerBase, System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Status is tri-state and starts as false, not null.
    /// </summary>
    private bool? _status = false;
    /// <summary>
    /// Stays at DateTime.MinValue until a check time is assigned.
    /// </summary>
    private DateTime _lastStatusCheck = DateTime.MinValue;
    private int _patchNumber = patchNumber;
    
    public string ServerName { get; init; } = serverName;
    public string ServerConfig { get; init; } = serverConfig;
    public string GameType { get; init; } = gameType;
    /// <summary>
    /// Settable but raises no change notification, unlike PatchNumber, Status and LastStatusCheck.
    /// </summary>
    public bool IsActive { get; set; } = isActive;
    public int Port { get; init; } = port;
    
    public int PatchNumber 
    { 
        get => _patchNumber;
        set
        {
            if (_patchNumber != value)
            {
                _patchNumber = value;
                OnPropertyChanged();
            }
        }
    }
    
    public PrimalProxy[]? Proxies { get; init; } = proxies;
    /// <summary>
    /// False for both a null array and an empty one.
    /// </summary>
    public bool HasProxies => Proxies is { Length: > 0 };
    public bool? Status 
    { 
        get => _status;
        set
        {
            // The nullable comparison means a switch between null and false also notifies.
            if (_status != value)
            {
                _status = value;
                OnPropertyChanged();
            }
        }
    }

    public DateTime LastStatusCheck
    {
        get => _lastStatusCheck;
        set
        {
            if (_lastStatusCheck != value)
            {
                _lastStatusCheck = value;
                OnPropertyChanged();
            }
        }
    }
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    public string IconColor { get; init; } = iconColor;
    
    /// <summary>
    /// A config of "eu1" gives "eu1.gameserver.example"; because this value is derived, it raises
    /// no notification.
    /// </summary>
    public string ServerUrl => ServerConfig + PrimalServerBase.DomainUrl;
}

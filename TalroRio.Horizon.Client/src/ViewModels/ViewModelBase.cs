using System;
using System.Reactive.Disposables;
using ReactiveUI;

namespace TalroRio.Horizon.Client.ViewModels;

/// <summary>
/// Base class for all ViewModels. Inherits from ReactiveObject for MVVM support and
/// CompositeDisposable for automatic disposal of observable subscriptions.
/// </summary>
public class ViewModelBase : ReactiveObject, IDisposable
{
    /// <summary>
    /// Guards against a second Dispose call disposing the subscriptions again; set only after
    /// cleanup runs.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Gets the composite disposable that tracks all reactive subscriptions.
    /// Add all Subscribe() calls and disposable resources to this collection.
    /// </summary>
    protected CompositeDisposable Disposables { get; } = new();

    protected void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        => IReactiveObjectExtensions.RaisePropertyChanged(this, propertyName);

    /// <summary>
    /// Disposes the ViewModel and all tracked subscriptions.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Override to dispose additional resources in derived classes.
    /// Always call base.Dispose(disposing) first.
    /// </summary>
    /// <param name="disposing">True if called from Dispose(), false if from finalizer.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;

        // Subscriptions are managed objects, so they are touched only on the explicit Dispose
        // path, never from a finalizer.
        if (disposing)
        {
            // Dispose all tracked subscriptions
            Disposables.Dispose();
        }

        _isDisposed = true;
    }
}

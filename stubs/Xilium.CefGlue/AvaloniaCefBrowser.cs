// A stand-in for Xilium.CefGlue's Avalonia browser control and its events, written from the
// client's calls (RegisterAccountOverlay). No page is loaded: the control is a blank area that
// keeps its Address, reports a load start and end when it is shown, and runs no script.
using Avalonia;
using Avalonia.Controls;
using Xilium.CefGlue.Common.Events;

namespace Xilium.CefGlue.Avalonia
{
    public class AvaloniaCefBrowser : Control, IDisposable
    {
        private string _address = "";

        public event EventHandler<LoadStartEventArgs>? LoadStart;
        public event EventHandler<LoadEndEventArgs>? LoadEnd;
        public event EventHandler<string>? AddressChanged;
        // No page runs, so no console line ever comes.
        public event EventHandler<ConsoleMessageEventArgs>? ConsoleMessage { add { } remove { } }

        public string Address
        {
            get => _address;
            set { _address = value; AddressChanged?.Invoke(this, value); }
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            LoadStart?.Invoke(this, new LoadStartEventArgs());
            LoadEnd?.Invoke(this, new LoadEndEventArgs());
        }

        public void ExecuteJavaScript(string code) { }

        public void Dispose() { }
    }
}

namespace Xilium.CefGlue.Common.Events
{
    public class LoadStartEventArgs : EventArgs;

    public class LoadEndEventArgs : EventArgs;

    public class ConsoleMessageEventArgs(string message) : EventArgs
    {
        public string Message { get; } = message;
    }
}

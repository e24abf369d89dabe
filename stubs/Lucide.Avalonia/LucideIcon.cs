// A stand-in for the Lucide.Avalonia icon library, written from the client's calls: the icon
// control keeps its Kind and Foreground but draws a blank placeholder of icon size.
using Avalonia;
using Avalonia.Controls.Primitives;

namespace Lucide.Avalonia;

public class LucideIcon : TemplatedControl
{
    public static readonly StyledProperty<LucideIconKind> KindProperty =
        AvaloniaProperty.Register<LucideIcon, LucideIconKind>(nameof(Kind));

    public LucideIconKind Kind
    {
        get => GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize) => new(16, 16);
}

// The icon names the client's markup, code and tutorial steps use.
public enum LucideIconKind
{
    AppWindow, ArrowDown, ArrowLeft, ArrowRight, Bell, BellOff, Check, CheckCheck, CheckSquare2,
    ChevronDown, ChevronLeft, ChevronRight, CircleCheck, CircleUser, Download, Eraser, Eye, EyeOff,
    Folder, FolderInput, FolderOpen, Gamepad2, Ghost, Globe, GraduationCap, Info, LayoutDashboard,
    Lock, LogIn, LogOut, Menu, MessageCircle, Monitor, MonitorAlert, PackageOpen, PartyPopper, Play,
    Plus, RefreshCw, Rocket, Server, Settings, Settings2, Sparkles, SquareArrowOutUpRight, Star,
    Target, Trash2, TriangleAlert, Undo, User, UserPlus, UserRound, UserRoundPlus, Users, Volume2,
    X, XCircle
}

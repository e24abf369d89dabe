using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;

namespace TalroRio.Horizon.Client.Views.Components;

/// <summary>
/// A ComboBox with an always-visible floating header label above the combo.
/// Header floats to top when focused/open and collapses when closed/unfocused.
/// Supports up to 2 optional buttons on the right side.
/// </summary>
public partial class FloatingHeaderComboBox : UserControl
{
	/// <summary>
	/// Backing field for IsEmpty.
	/// </summary>
	private bool _isEmpty = true;

	// Header text
	public static readonly StyledProperty<string> HeaderTextProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, string>(nameof(HeaderText), defaultValue: "Select...");

	// ComboBox properties
	public static readonly StyledProperty<System.Collections.IEnumerable?> ItemsSourceProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, System.Collections.IEnumerable?>(nameof(ItemsSource));

	public static readonly StyledProperty<object?> SelectedItemProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, object?>(nameof(SelectedItem), defaultBindingMode: BindingMode.TwoWay);

	public static readonly StyledProperty<int> SelectedIndexProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, int>(nameof(SelectedIndex), -1, defaultBindingMode: BindingMode.TwoWay);

	public static readonly StyledProperty<IDataTemplate?> ItemTemplateProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, IDataTemplate?>(nameof(ItemTemplate));

	public static readonly StyledProperty<IDataTemplate?> SelectionBoxItemTemplateProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, IDataTemplate?>(nameof(SelectionBoxItemTemplate));

	public static readonly StyledProperty<IBinding?> DisplayMemberBindingProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, IBinding?>(nameof(DisplayMemberBinding));

	public static readonly StyledProperty<bool> IsDropDownOpenProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, bool>(nameof(IsDropDownOpen));

	// Placeholder text - independent of header text
	public static readonly StyledProperty<string?> PlaceholderTextProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, string?>(nameof(PlaceholderText));

	// IsEmpty as read-only DirectProperty so it can be bound from XAML
	public static readonly DirectProperty<FloatingHeaderComboBox, bool> IsEmptyProperty =
		AvaloniaProperty.RegisterDirect<FloatingHeaderComboBox, bool>(nameof(IsEmpty),
			o => o.IsEmpty);

	// OPTIONAL BUTTON 1 (Far right controller)
	public static readonly StyledProperty<bool> OptionalButton1IsVisibleProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, bool>(nameof(OptionalButton1IsVisible));

	public static readonly StyledProperty<string?> OptionalButton1IconProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, string?>(nameof(OptionalButton1Icon));

	public static readonly StyledProperty<System.Windows.Input.ICommand?> OptionalButton1CommandProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, System.Windows.Input.ICommand?>(nameof(OptionalButton1Command));

	public static readonly StyledProperty<object?> OptionalButton1FlyoutContentProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, object?>(nameof(OptionalButton1FlyoutContent));

	public static readonly StyledProperty<string?> OptionalButton1TooltipProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, string?>(nameof(OptionalButton1Tooltip));

	public static readonly StyledProperty<bool> OptionalButton1ShowBadgeProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, bool>(nameof(OptionalButton1ShowBadge));

	// OPTIONAL BUTTON 2 (Accessory button to the left of controller)
	public static readonly StyledProperty<bool> OptionalButton2IsVisibleProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, bool>(nameof(OptionalButton2IsVisible));

	public static readonly StyledProperty<string?> OptionalButton2IconProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, string?>(nameof(OptionalButton2Icon));

	public static readonly StyledProperty<System.Windows.Input.ICommand?> OptionalButton2CommandProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, System.Windows.Input.ICommand?>(nameof(OptionalButton2Command));

	public static readonly StyledProperty<object?> OptionalButton2FlyoutContentProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, object?>(nameof(OptionalButton2FlyoutContent));

	public static readonly StyledProperty<string?> OptionalButton2TooltipProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, string?>(nameof(OptionalButton2Tooltip));

	// Tutorial targeting properties for optional buttons
	public static readonly StyledProperty<string?> OptionalButton1TutorialTargetProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, string?>(nameof(OptionalButton1TutorialTarget));

	public static readonly StyledProperty<string?> OptionalButton2TutorialTargetProperty =
		AvaloniaProperty.Register<FloatingHeaderComboBox, string?>(nameof(OptionalButton2TutorialTarget));

	private TextBlock? _headerText;
	private ComboBox? _innerComboBox;
	private Button? _optionalButton1;
	private Button? _optionalButton2;
	private Border? _container;

	private bool _isFloating;

	public FloatingHeaderComboBox()
	{
		// The XAML already wires GotFocus, LostFocus, DropDownOpened, DropDownClosed and
		// SelectionChanged on InnerComboBox. OnApplyTemplate subscribes them again, so each
		// handler can run twice per event. The handlers tolerate this because SetFloatingState
		// ignores repeats and the class swaps are idempotent.
		InitializeComponent();

		// Subscribe to property changes to update IsEmpty and keep SelectedIndex in sync
		PropertyChanged += OnPropertyChanged;
	}

	private void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Sync SelectedItem changes to update floating state
		if (e.Property == SelectedItemProperty)
		{
			// SelectedItem set from outside, such as a view model, reaches the header through this
			// line even when the inner ComboBox raises no focus event.
			UpdateHeaderState();
		}
		
		// Sync SelectedIndex changes with actual ComboBox
		if (e.Property == SelectedIndexProperty && _innerComboBox != null && e.NewValue is int index)
		{
			if (_innerComboBox.SelectedIndex != index)
			{
				_innerComboBox.SelectedIndex = index;
			}
		}
		
		// Update IsEmpty when ItemsSource changes
		if (e.Property == ItemsSourceProperty)
		{
			if (e.OldValue is INotifyCollectionChanged oldCollection)
				oldCollection.CollectionChanged -= OnItemsSourceCollectionChanged;
			if (e.NewValue is INotifyCollectionChanged newCollection)
				newCollection.CollectionChanged += OnItemsSourceCollectionChanged;
			UpdateIsEmpty();
		}
	}

	private void OnItemsSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		// The source may be filled from a background thread, so IsEmpty is set on the UI thread.
		Avalonia.Threading.Dispatcher.UIThread.Post(UpdateIsEmpty);
	}

	/// <summary>
	/// IsEmpty is true for a null source or one that yields no items. It drives the placeholder's
	/// visibility in XAML.
	/// </summary>
	private void UpdateIsEmpty()
	{
		var source = ItemsSource;
		if (source == null)
		{
			IsEmpty = true;
			return;
		}

		// Only the first element is probed, so a lazy sequence is not walked in full. The
		// enumerator is disposed when it implements IDisposable, since a non-generic IEnumerator
		// need not. An ItemsSource that raises collection change notifications (for example an
		// ObservableCollection) also refreshes IsEmpty when it is filled in place.
		var enumerator = source.GetEnumerator();
		try
		{
			IsEmpty = !enumerator.MoveNext();
		}
		finally
		{
			(enumerator as IDisposable)?.Dispose();
		}
	}

	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		_headerText = this.FindControl<TextBlock>("FloatingHeader");
		_innerComboBox = this.FindControl<ComboBox>("InnerComboBox");
		// FindControl resolves names from the UserControl's XAML namescope. Any field can stay
		// null if a name is renamed in markup, so every use is null-checked.
		_container = this.FindControl<Border>("Container");

		if (_innerComboBox != null)
		{
			// Track focus to detect if user is actually using the combo
			_innerComboBox.GotFocus += OnComboBoxGotFocus;
			_innerComboBox.LostFocus += OnComboBoxLostFocus;
			
			// Force floating when dropdown opens
			_innerComboBox.DropDownOpened += OnComboBoxDropDownOpened;
			_innerComboBox.DropDownClosed += OnComboBoxDropDownClosed;
			
			// Track selection changes
			_innerComboBox.SelectionChanged += OnComboBoxSelectionChanged;
			
			// Sync initial state
			if (SelectedIndex >= 0)
				_innerComboBox.SelectedIndex = SelectedIndex;
			else
				SelectedIndex = _innerComboBox.SelectedIndex;
		}

		// Cache optional buttons and wire up click handlers
		_optionalButton1 = this.FindControl<Button>("OptionalButton1");
		_optionalButton2 = this.FindControl<Button>("OptionalButton2");
		
		// Wire up Button 1 click to show flyout
		if (_optionalButton1 != null)
		{
			_optionalButton1.Click += OnOptionalButton1Click;
			// Set Tag for tutorial targeting
			if (!string.IsNullOrEmpty(OptionalButton1TutorialTarget))
				_optionalButton1.Tag = OptionalButton1TutorialTarget;
		}
		
		// Wire up Button 2 click to show flyout
		if (_optionalButton2 != null)
		{
			_optionalButton2.Click += OnOptionalButton2Click;
			// Set Tag for tutorial targeting
			if (!string.IsNullOrEmpty(OptionalButton2TutorialTarget))
				_optionalButton2.Tag = OptionalButton2TutorialTarget;
		}

		// Applies the header class for a SelectedItem that was already set before the template
		// existed. Earlier SelectedItem changes found _headerText null and did nothing.
		UpdateHeaderState();
	}

	// Properties
	public string HeaderText
	{
		get => GetValue(HeaderTextProperty);
		set => SetValue(HeaderTextProperty, value);
	}

	public System.Collections.IEnumerable? ItemsSource
	{
		get => GetValue(ItemsSourceProperty);
		set => SetValue(ItemsSourceProperty, value);
	}

	public object? SelectedItem
	{
		get => GetValue(SelectedItemProperty);
		set => SetValue(SelectedItemProperty, value);
	}

	public int SelectedIndex
	{
		get => GetValue(SelectedIndexProperty);
		set => SetValue(SelectedIndexProperty, value);
	}

	public IDataTemplate? ItemTemplate
	{
		get => GetValue(ItemTemplateProperty);
		set => SetValue(ItemTemplateProperty, value);
	}

	public IDataTemplate? SelectionBoxItemTemplate
	{
		get => GetValue(SelectionBoxItemTemplateProperty);
		set => SetValue(SelectionBoxItemTemplateProperty, value);
	}

	public IBinding? DisplayMemberBinding
	{
		get => GetValue(DisplayMemberBindingProperty);
		set => SetValue(DisplayMemberBindingProperty, value);
	}

	public bool IsDropDownOpen
	{
		get => GetValue(IsDropDownOpenProperty);
		set => SetValue(IsDropDownOpenProperty, value);
	}

	/// <summary>
	/// Placeholder text displayed when no value is selected.
	/// Independent of HeaderText - allows customizing both separately.
	/// </summary>
	public string? PlaceholderText
	{
		get => GetValue(PlaceholderTextProperty);
		set => SetValue(PlaceholderTextProperty, value);
	}

	/// <summary>
	/// Indicates whether the items source is null or has no items.
	/// Updated internally whenever ItemsSource changes.
	/// </summary>
	public bool IsEmpty
	{
		get => _isEmpty;
		private set => SetAndRaise(IsEmptyProperty, ref _isEmpty, value);
	}

	/// <summary>
	/// Visibility controller for OptionalButton1.
	/// </summary>
	public bool OptionalButton1IsVisible
	{
		get => GetValue(OptionalButton1IsVisibleProperty);
		set => SetValue(OptionalButton1IsVisibleProperty, value);
	}

	/// <summary>
	/// Icon for OptionalButton1.
	/// </summary>
	public string? OptionalButton1Icon
	{
		get => GetValue(OptionalButton1IconProperty);
		set => SetValue(OptionalButton1IconProperty, value);
	}

	/// <summary>
	/// Command for OptionalButton1.
	/// </summary>
	public System.Windows.Input.ICommand? OptionalButton1Command
	{
		get => GetValue(OptionalButton1CommandProperty);
		set => SetValue(OptionalButton1CommandProperty, value);
	}

	/// <summary>
	/// Flyout content for OptionalButton1.
	/// </summary>
	public object? OptionalButton1FlyoutContent
	{
		get => GetValue(OptionalButton1FlyoutContentProperty);
		set => SetValue(OptionalButton1FlyoutContentProperty, value);
	}

	/// <summary>
	/// Tooltip for OptionalButton1.
	/// </summary>
	public string? OptionalButton1Tooltip
	{
		get => GetValue(OptionalButton1TooltipProperty);
		set => SetValue(OptionalButton1TooltipProperty, value);
	}

	/// <summary>
	/// Whether OptionalButton1 shows a notification badge (small dot).
	/// </summary>
	public bool OptionalButton1ShowBadge
	{
		get => GetValue(OptionalButton1ShowBadgeProperty);
		set => SetValue(OptionalButton1ShowBadgeProperty, value);
	}

	/// <summary>
	/// Visibility controller for OptionalButton2.
	/// </summary>
	public bool OptionalButton2IsVisible
	{
		get => GetValue(OptionalButton2IsVisibleProperty);
		set => SetValue(OptionalButton2IsVisibleProperty, value);
	}

	/// <summary>
	/// Icon for OptionalButton2.
	/// </summary>
	public string? OptionalButton2Icon
	{
		get => GetValue(OptionalButton2IconProperty);
		set => SetValue(OptionalButton2IconProperty, value);
	}

	/// <summary>
	/// Command for OptionalButton2.
	/// </summary>
	public System.Windows.Input.ICommand? OptionalButton2Command
	{
		get => GetValue(OptionalButton2CommandProperty);
		set => SetValue(OptionalButton2CommandProperty, value);
	}

	/// <summary>
	/// Flyout content for OptionalButton2.
	/// </summary>
	public object? OptionalButton2FlyoutContent
	{
		get => GetValue(OptionalButton2FlyoutContentProperty);
		set => SetValue(OptionalButton2FlyoutContentProperty, value);
	}

	/// <summary>
	/// Tooltip for OptionalButton2.
	/// </summary>
	public string? OptionalButton2Tooltip
	{
		get => GetValue(OptionalButton2TooltipProperty);
		set => SetValue(OptionalButton2TooltipProperty, value);
	}

	/// <summary>
	/// Tutorial target identifier for OptionalButton1.
	/// </summary>
	public string? OptionalButton1TutorialTarget
	{
		get => GetValue(OptionalButton1TutorialTargetProperty);
		set => SetValue(OptionalButton1TutorialTargetProperty, value);
	}

	/// <summary>
	/// Tutorial target identifier for OptionalButton2.
	/// </summary>
	public string? OptionalButton2TutorialTarget
	{
		get => GetValue(OptionalButton2TutorialTargetProperty);
		set => SetValue(OptionalButton2TutorialTargetProperty, value);
	}

	/// <summary>
	/// Any press inside the control flips IsDropDownOpen, including presses on the optional
	/// buttons. IsDropDownOpenProperty is not bound to InnerComboBox here, so this only changes the
	/// exposed property.
	/// </summary>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);
		// Toggle dropdown when clicking anywhere in the control
		IsDropDownOpen = !IsDropDownOpen;
	}

	private void OnComboBoxGotFocus(object? sender, GotFocusEventArgs e)
	{
		if (sender != _innerComboBox) return;
		SetFloatingState(true);
	}

	private void OnComboBoxLostFocus(object? sender, RoutedEventArgs e)
	{
		if (sender != _innerComboBox) return;
		// Deferred at Background priority so focus can settle, and an opening dropdown can set
		// IsDropDownOpen, before deciding. Collapsing at once would flicker the header when focus
		// moves into the dropdown popup.
		Avalonia.Threading.Dispatcher.UIThread.Post(() =>
		{
			// Collapses only when nothing is selected and the dropdown is shut. A selected value
			// keeps the header floating, and so does an open list.
			if (SelectedItem == null && _innerComboBox?.IsDropDownOpen == false)
			{
				SetFloatingState(false);
			}
		}, Avalonia.Threading.DispatcherPriority.Background);
	}

	private void OnComboBoxDropDownOpened(object? sender, EventArgs e)
	{
		if (sender != _innerComboBox) return;
		SetFloatingState(true);
	}

	/// <summary>
	/// Only collapses. A selected value leaves the floating state to the selection handler.
	/// </summary>
	private void OnComboBoxDropDownClosed(object? sender, EventArgs e)
	{
		if (sender != _innerComboBox) return;
		
		// Keep floating if there's a selected value, otherwise collapse
		if (SelectedItem == null)
		{
			SetFloatingState(false);
		}
	}

	/// <summary>
	/// Reads this control's SelectedItem, which the TwoWay binding from InnerComboBox has already
	/// pushed. If binding order differed, the floating state could lag by one change.
	/// </summary>
	private void OnComboBoxSelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		// Force floating when item is selected
		if (SelectedItem != null)
		{
			SetFloatingState(true);
		}
		else
		{
			// If nothing selected, collapse
			SetFloatingState(false);
		}
		// Runs even when SetFloatingState returned early because the state was unchanged. This way
		// a selection cleared while focused still re-evaluates the header classes.
		UpdateHeaderState();
		
		// Sync SelectedIndex from actual ComboBox
		if (_innerComboBox != null)
		{
			// Pulls the index back from the inner ComboBox, the source of truth. Setting
			// SelectedIndex re-enters OnPropertyChanged, where the equality check stops the loop.
			SelectedIndex = _innerComboBox.SelectedIndex;
		}
	}

	private void OnOptionalButton1Click(object? sender, RoutedEventArgs e)
	{
		// Flyout content of any other type is ignored on click. The same content is also bound as
		// the button's ContextFlyout, so a plain Flyout opens on left click and on right click
		// alike.
		if (OptionalButton1FlyoutContent is Flyout flyout)
		{
			var button = sender as Control;
			if (button != null)
			{
				flyout.ShowAt(button);
			}
		}
	}

	private void OnOptionalButton2Click(object? sender, RoutedEventArgs e)
	{
		if (OptionalButton2FlyoutContent is Flyout flyout)
		{
			var button = sender as Control;
			if (button != null)
			{
				flyout.ShowAt(button);
			}
		}
	}

	/// <summary>
	/// _isFloating tracks focus and the open dropdown. The header also floats for a non-null
	/// SelectedItem, but the container's "focused" look follows only _isFloating.
	/// </summary>
	private void SetFloatingState(bool isFloating)
	{
		// Skipping unchanged state stops repeated and duplicate event subscriptions from
		// re-applying classes and restarting transitions.
		if (_isFloating == isFloating)
			return;

		_isFloating = isFloating;
		UpdateHeaderState();
		UpdateContainerState();
	}

	private void UpdateHeaderState()
	{
		if (_headerText == null)
			return;

		// Header floats when:
		// - Control has focus or dropdown is open
		// - OR has a value selected (always floats when populated)
		if (_isFloating || SelectedItem != null)
		{
			_headerText.Classes.Remove("normal");
			_headerText.Classes.Add("floating");
		}
		else
		{
			_headerText.Classes.Remove("floating");
			_headerText.Classes.Add("normal");
		}
	}

	private void UpdateContainerState()
	{
		if (_container == null)
			return;

		// The container stays "focused" only while _isFloating is true. A selected but unfocused
		// control returns to "normal" borders while its header keeps floating.
		if (_isFloating)
		{
			_container.Classes.Remove("normal");
			_container.Classes.Add("focused");
		}
		else
		{
			_container.Classes.Remove("focused");
			_container.Classes.Add("normal");
		}
	}
}

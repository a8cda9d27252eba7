// Stand-in for Xamarin.Forms (core): only the members TelvoZo calls, plus what the Launcher needs to
// play the device (marked "device:"). No drawing: elements keep their state and raise their events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms;

/// <summary>
/// Keeps the state of each Xamarin.Forms element in plain fields and raises its events only through
/// calls from the caller; nothing is drawn. Setters such as Content, Master, Detail and the child
/// lists use Adopt to set each child's Parent. FindByName then climbs that Parent chain to the
/// nearest element that holds a name scope. LogicalChildren exposes the same tree, which
/// ListView.TextOf walks to find a row's Labels.
/// </summary>
public class Element
{
    public Element Parent { get; internal set; }
    public string StyleId { get; set; } // the x:Name (device: the launcher shows it)
    internal Dictionary<string, object> names; // the name scope of a XAML root
    internal Dictionary<string, string> bindings = new Dictionary<string, string>(); // property -> {Binding path}
    // device: the children (content, layout children, master and detail pages)
    public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();
    internal static IEnumerable<Element> Some(params Element[] e) => e.Where(x => x != null);
    internal T Adopt<T>(T child) where T : Element { if (child != null) child.Parent = this; return child; }
}

public static class NameScopeExtensions
{
    public static T FindByName<T>(this Element element, string name)
    {
        var e = element;
        while (e != null && e.names == null) e = e.Parent;
        return e != null && e.names.TryGetValue(name, out var o) ? (T)o : default(T);
    }
}

public class ElementList<T> : Collection<T> where T : Element
{
    readonly Element owner;
    internal ElementList(Element owner) { this.owner = owner; }
    protected override void InsertItem(int index, T item) { owner.Adopt(item); base.InsertItem(index, item); }
}

public class Application : Element
{
    Page main;
    public Application() { Current = this; Device.ui = SynchronizationContext.Current; }
    public static Application Current { get; set; }
    // Setting it raises Disappearing on the page it replaces.
    public Page MainPage
    {
        get => main;
        set { var old = main; main = Adopt(value); if (old != null && old != value) old.SendDisappearing(); }
    }
}

public static class Device
{
    internal static SynchronizationContext ui; // the UI thread's, taken when the Application is made
    public static void BeginInvokeOnMainThread(Action action) =>
        (ui ?? SynchronizationContext.Current ?? new SynchronizationContext()).Post(_ => action(), null);
}

public class VisualElement : Element
{
    public bool IsVisible { get; set; } = true;
    public bool IsEnabled { get; set; } = true;
    public double WidthRequest { get; set; } = -1;
    public double HeightRequest { get; set; } = -1;
    public Color BackgroundColor { get; set; }
    public event EventHandler<FocusEventArgs> Unfocused;
    /// <summary>
    /// Always returns true here without moving focus, whereas Xamarin.Forms returns whether the
    /// element actually took focus.
    /// </summary>
    public bool Focus() => true;
    public void Unfocus() => Unfocused?.Invoke(this, new FocusEventArgs()); // device: the user leaves the field
}

public class FocusEventArgs : EventArgs { }

public class Page : VisualElement
{
    public string Title { get; set; }
    public bool IsBusy { get; set; }
    public event EventHandler Disappearing;
    internal void SendDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
    // device: told of each alert (title, message, cancel); the alert is dismissed at once
    public static Action<string, string, string> AlertShown;
    /// <summary>
    /// The returned task is already complete here, whereas in Xamarin.Forms it completes only when
    /// the user dismisses the alert, so code awaiting it runs on at once.
    /// </summary>
    public Task DisplayAlert(string title, string message, string cancel)
    {
        AlertShown?.Invoke(title, message, cancel);
        return Task.CompletedTask;
    }
    protected virtual bool OnBackButtonPressed() => false;
    // The back button; false when not handled (the activity then finishes).
    public bool SendBackButtonPressed() => OnBackButtonPressed();
}

public class ContentPage : Page
{
    View content;
    public View Content { get => content; set => content = Adopt(value); }
    public override IEnumerable<Element> LogicalChildren => Some(content);
}

public class MasterDetailPage : Page
{
    Page master, detail;
    public Page Master { get => master; set => master = Adopt(value); }
    public Page Detail { get => detail; set => detail = Adopt(value); }
    public bool IsPresented { get; set; }
    public override IEnumerable<Element> LogicalChildren => Some(master, detail);
    protected override bool OnBackButtonPressed() => detail?.SendBackButtonPressed() ?? false;
}

public class NavigationPage : Page
{
    public NavigationPage() { }
    public NavigationPage(Page root) { CurrentPage = Adopt(root); }
    public Page CurrentPage { get; } // device: the page shown (the root: the app pushes none)
    /// <summary>
    /// Has an empty body here, so the value is dropped; in Xamarin.Forms it sets an attached
    /// property that hides or shows the page's navigation bar.
    /// </summary>
    public static void SetHasNavigationBar(Page page, bool value) { }
    public override IEnumerable<Element> LogicalChildren => Some(CurrentPage);
    protected override bool OnBackButtonPressed() => CurrentPage?.SendBackButtonPressed() ?? false;
}

public class View : VisualElement
{
    internal int row, column, columnSpan = 1;
    public LayoutOptions HorizontalOptions { get; set; }
    public LayoutOptions VerticalOptions { get; set; }
    public IList<GestureRecognizer> GestureRecognizers { get; } = new List<GestureRecognizer>();
}

public enum StackOrientation { Vertical, Horizontal }

public class StackLayout : View
{
    public StackLayout() { Children = new ElementList<View>(this); }
    public IList<View> Children { get; }
    public StackOrientation Orientation { get; set; }
    public override IEnumerable<Element> LogicalChildren => Children;
}

public class Grid : View
{
    public Grid() { Children = new GridChildren(this); }
    public GridChildren Children { get; }
    public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
    public IList<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    public override IEnumerable<Element> LogicalChildren => Children;
    public static void SetRow(View view, int value) => view.row = value;
    public static void SetColumn(View view, int value) => view.column = value;
    public static void SetColumnSpan(View view, int value) => view.columnSpan = value;
    public static int GetRow(View view) => view.row;
    public static int GetColumn(View view) => view.column;
    public static int GetColumnSpan(View view) => view.columnSpan;

    public class GridChildren : ElementList<View>
    {
        internal GridChildren(Grid grid) : base(grid) { }
        public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); Add(view); }
    }
}

public class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; }
public class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; }
public enum GridUnitType { Absolute, Star, Auto }

public struct GridLength
{
    public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
    public double Value { get; }
    public GridUnitType GridUnitType { get; }
    public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
    public static GridLength Star => new GridLength(1, GridUnitType.Star);
    public static implicit operator GridLength(double value) => new GridLength(value);
}

public class Label : View
{
    public string Text { get; set; }
    public FontAttributes FontAttributes { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public Color TextColor { get; set; }
    public double FontSize { get; set; }
}

public class Entry : View { public string Text { get; set; } }

public class Button : View
{
    public string Text { get; set; }
    public event EventHandler Clicked;
    public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty); // device: the user taps it
}

public class Picker : View
{
    IList source;
    int index = -1;
    public IList<string> Items { get; } = new List<string>();
    public Binding ItemDisplayBinding { get; set; }
    // Refills Items (through ItemDisplayBinding) and resets SelectedIndex to -1.
    public IList ItemsSource
    {
        get => source;
        set
        {
            source = value;
            Items.Clear();
            foreach (var o in value ?? new object[0]) Items.Add(Binding.Eval(o, ItemDisplayBinding?.Path)?.ToString());
            SelectedIndex = -1;
        }
    }
    public int SelectedIndex
    {
        get => index;
        set
        {
            value = Math.Max(-1, Math.Min(value, Items.Count - 1));
            if (value == index) return;
            index = value;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    public event EventHandler SelectedIndexChanged;
}

public class Binding
{
    public Binding(string path) { Path = path; }
    public string Path { get; set; }
    internal static object Eval(object o, string path)
    {
        if (!string.IsNullOrEmpty(path) && path != ".")
            foreach (var p in path.Split('.')) o = o?.GetType().GetProperty(p)?.GetValue(o);
        return o;
    }
}

public enum Aspect { AspectFit }

public class ImageSource
{
    readonly string file;
    ImageSource(string file) { this.file = file; }
    public static implicit operator ImageSource(string file) => new ImageSource(file);
    public override string ToString() => file;
}

public class Image : View
{
    public ImageSource Source { get; set; }
    public Aspect Aspect { get; set; }
}

public class ActivityIndicator : View { public bool IsRunning { get; set; } }

public class ListView : View
{
    object selected;
    public IEnumerable ItemsSource { get; set; }
    public DataTemplate ItemTemplate { get; set; }
    // Raises ItemSelected on every change, null included.
    public object SelectedItem
    {
        get => selected;
        set
        {
            if (Equals(selected, value)) return;
            selected = value;
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value));
        }
    }
    public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

    // device: the text a row shows for the item (its template's Labels)
    public string TextOf(object item)
    {
        var texts = Labels(ItemTemplate?.content)
            .Select(l => l.bindings.TryGetValue("Text", out var p) ? Binding.Eval(item, p)?.ToString() : l.Text)
            .Where(t => !string.IsNullOrEmpty(t)).ToList();
        return texts.Count > 0 ? string.Join(" ", texts) : item?.ToString();
    }
    static IEnumerable<Label> Labels(Element e) => e == null ? Enumerable.Empty<Label>()
        : (e is Label l ? new[] { l } : new Label[0]).Concat(e.LogicalChildren.SelectMany(Labels));
}

public class SelectedItemChangedEventArgs : EventArgs
{
    public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
    public object SelectedItem { get; }
}

// Keeps its content (a row's views and their bindings) for the list: they are not views of the page.
public class DataTemplate { internal Element content; }

public class ViewCell : Element
{
    public View View { get; set; }
    public override IEnumerable<Element> LogicalChildren => Some(View);
}

public class GestureRecognizer : Element { }

public class TapGestureRecognizer : GestureRecognizer
{
    public event EventHandler Tapped;
    public ICommand Command { get; set; }
    public int NumberOfTapsRequired { get; set; } = 1;
    // device: the user taps the view that holds this recognizer
    public void SendTapped(View view)
    {
        if (Command?.CanExecute(null) == true) Command.Execute(null);
        Tapped?.Invoke(view, EventArgs.Empty);
    }
}

public class Command : ICommand
{
    readonly Action execute;
    public Command(Action execute) { this.execute = execute ?? throw new ArgumentNullException(nameof(execute)); }
    public bool CanExecute(object parameter) => true;
    public void Execute(object parameter) => execute();
    public event EventHandler CanExecuteChanged { add { } remove { } }
}

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);
    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

/// <summary>
/// The implementor type passed to the constructor is ignored here, whereas Xamarin.Forms keeps it
/// so that DependencyService can find the registered class.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class DependencyAttribute : Attribute { public DependencyAttribute(Type implementorType) { } }

public struct LayoutOptions
{
    readonly string name;
    LayoutOptions(string name) { this.name = name; }
    public override string ToString() => name;
    public static readonly LayoutOptions Center = new LayoutOptions("Center"),
        CenterAndExpand = new LayoutOptions("CenterAndExpand"), EndAndExpand = new LayoutOptions("EndAndExpand");
}

public enum TextAlignment { Start }
[Flags] public enum FontAttributes { None = 0, Bold = 1 }

public struct Color
{
    readonly double r, g, b, a;
    public Color(double r, double g, double b, double a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static readonly Color Red = new Color(1, 0, 0), White = new Color(1, 1, 1);
    /// <summary>
    /// A four-digit "#ARGB" string is not expanded here, unlike in Xamarin.Forms. For example,
    /// "#8F00" is parsed as 0x8F00, which gives alpha 0, red 0, green 0x8F/255 and blue 0.
    /// </summary>
    public static Color FromHex(string hex) // "#RGB", "#RRGGBB" or "#AARRGGBB"
    {
        var h = hex.TrimStart('#');
        if (h.Length == 3) h = string.Concat(h.Select(c => new string(c, 2)));
        var v = uint.Parse(h.Length == 6 ? "FF" + h : h, NumberStyles.HexNumber);
        return new Color((v >> 16 & 255) / 255.0, (v >> 8 & 255) / 255.0, (v & 255) / 255.0, (v >> 24) / 255.0);
    }
}

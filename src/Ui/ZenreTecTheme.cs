using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ZenreTec;

/// <summary>
/// The house theme: the light or dark palette (walnut, cream and the warm accent of the icon), the
/// styles and fonts the window looks up, and the attached switches that MainWindow.xaml sets.
/// </summary>
public static class ZenreTecTheme
{
    public static bool IsDark { get; private set; }

    /// <summary>After <see cref="Apply"/> has put the other palette in place.</summary>
    public static event EventHandler? ThemeChanged;

    /// <summary>Every brush key with its light and dark colour.</summary>
    static readonly (string Key, string Light, string Dark)[] Palette =
    [
        ("HuisWit", "#FBF7F1", "#1C1A18"), ("HuisTekst", "#2A2420", "#F1E6D8"), ("HuisLijn", "#E3D8C8", "#3A342E"),
        ("HuisMuis", "#7A6E63", "#A89A8A"), ("HuisOranje", "#D9A46A", "#D9A46A"), ("HuisAchtergrond", "#F1E6D8", "#24211E"),
        ("HuisGummi", "#FFFFFF", "#2E2A26"), ("HuisKader", "#D9C9B4", "#4A4038"), ("HuisKader2", "#F6EFE6", "#2A2622"),
        ("HuisLaag", "#F3ECE2", "#2A2622"),
        ("AccentBrush", "#8A5A2B", "#D9A46A"), ("AccentSoftBrush", "#33D9A46A", "#40D9A46A"), ("PanelBrush", "#F6EFE6", "#2A2622"),
        ("SurfaceBrush", "#FBF7F1", "#1C1A18"), ("MutedBrush", "#7A6E63", "#A89A8A"), ("ErrorBrush", "#B03A2E", "#FF8A7A"),
        ("LineBrush", "#E3D8C8", "#3A342E"), ("DiffBrush", "#66D9A46A", "#80D9A46A"), ("PageBrush", "#FBF7F1", "#1C1A18"),
        ("TextBrush", "#2A2420", "#F1E6D8"),
    ];

    /// <summary>Fills the application's resources with the light or dark palette, the styles and the fonts.</summary>
    public static void Apply(bool dark)
    {
        var resources = Application.Current.Resources;
        foreach (var (key, light, night) in Palette)
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(dark ? night : light));
            brush.Freeze();
            resources[key] = brush;
        }
        resources["IconFont"] = new FontFamily("Segoe MDL2 Assets");
        resources["TextFont"] = new FontFamily("Georgia");
        resources["UiFont"] = new FontFamily("Segoe UI");

        resources["Muted"] = Style(typeof(TextBlock), (TextBlock.ForegroundProperty, "MutedBrush"), (TextBlock.TextWrappingProperty, TextWrapping.Wrap));
        resources["PanelHeader"] = Style(typeof(TextBlock), (TextBlock.ForegroundProperty, "MutedBrush"),
            (TextBlock.FontSizeProperty, 12.0), (TextBlock.FontWeightProperty, FontWeights.SemiBold));
        resources["Card"] = Style(typeof(Border), (Border.BackgroundProperty, "PanelBrush"), (Border.BorderBrushProperty, "LineBrush"),
            (Border.BorderThicknessProperty, new Thickness(1)), (Border.CornerRadiusProperty, new CornerRadius(12)));
        resources["ActionButton"] = Button(typeof(Button), "PanelBrush", "TextBrush", "LineBrush");
        resources["PrimaryButton"] = Button(typeof(Button), "AccentBrush", "SurfaceBrush", "AccentBrush");
        resources["ToolButton"] = Button(typeof(Button), null, "TextBrush", null);
        var chip = Button(typeof(ToggleButton), "PanelBrush", "TextBrush", "LineBrush");
        chip.Triggers.Add(new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true, Setters =
        {
            new Setter(Control.BackgroundProperty, new DynamicResourceExtension("AccentSoftBrush")),
            new Setter(Control.BorderBrushProperty, new DynamicResourceExtension("AccentBrush")),
        } });
        resources["Chip"] = chip;
        // Controls without a named style follow the palette too (the transcript, the plain buttons).
        foreach (var type in new[] { typeof(TextBox), typeof(RichTextBox) })
            resources[type] = Style(type, (Control.BackgroundProperty, "SurfaceBrush"), (Control.ForegroundProperty, "TextBrush"),
                (Control.BorderBrushProperty, "LineBrush"));
        resources[typeof(Button)] = Button(typeof(Button), "PanelBrush", "TextBrush", "LineBrush");

        IsDark = dark;
        ThemeChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>A style whose string values are resource keys (so they follow the theme) and the rest plain values.</summary>
    static Style Style(Type type, params (DependencyProperty Property, object Value)[] setters)
    {
        var style = new Style(type);
        foreach (var (property, value) in setters)
            style.Setters.Add(new Setter(property, value is string key ? new DynamicResourceExtension(key) : value));
        return style;
    }

    /// <summary>A flat, rounded button: its background, border and text colour as resource keys (null: none).</summary>
    static Style Button(Type type, string? background, string foreground, string? border)
    {
        var chrome = new FrameworkElementFactory(typeof(Border));
        chrome.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
        chrome.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
        chrome.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
        chrome.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
        chrome.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, new TemplateBindingExtension(Control.HorizontalContentAlignmentProperty));
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        chrome.AppendChild(content);

        var style = Style(type, (Control.ForegroundProperty, foreground), (Control.PaddingProperty, new Thickness(12, 5, 12, 5)),
            (Control.BorderThicknessProperty, new Thickness(border is null ? 0 : 1)), (Control.CursorProperty, System.Windows.Input.Cursors.Hand),
            (Control.TemplateProperty, new ControlTemplate(type) { VisualTree = chrome }));
        style.Setters.Add(new Setter(Control.BackgroundProperty, background is null ? Brushes.Transparent : new DynamicResourceExtension(background)));
        if (border is not null) style.Setters.Add(new Setter(Control.BorderBrushProperty, new DynamicResourceExtension(border)));
        style.Triggers.Add(new Trigger { Property = UIElement.IsMouseOverProperty, Value = true,
            Setters = { new Setter(UIElement.OpacityProperty, 0.85) } });
        style.Triggers.Add(new Trigger { Property = UIElement.IsEnabledProperty, Value = false,
            Setters = { new Setter(UIElement.OpacityProperty, 0.45) } });
        return style;
    }

    [DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

    /// <summary>The Windows title bar in the dark or light colour (attribute 20, immersive dark mode).</summary>
    public static void SetDarkTitleBar(Window window, bool dark)
    {
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero) return;
        int on = dark ? 1 : 0;
        try { DwmSetWindowAttribute(handle, 20, ref on, sizeof(int)); } catch { /* an older Windows keeps its own colour */ }
    }

    // ---- The attached switches of MainWindow.xaml -----------------------------------------------

    /// <summary>A card of the studio: a soft shadow under it.</summary>
    public static readonly DependencyProperty StudioCardProperty = Switch("StudioCard", (element, on) =>
        element.Effect = on ? new DropShadowEffect { BlurRadius = 14, ShadowDepth = 2, Opacity = 0.12 } : null);

    /// <summary>The main button of a view.</summary>
    public static readonly DependencyProperty PrimaryProperty = Switch("Primary", (element, on) =>
    {
        if (on) element.SetResourceReference(FrameworkElement.StyleProperty, "PrimaryButton");
    });

    /// <summary>A row of steps (the tabs): every toggle in it is a chip.</summary>
    public static readonly DependencyProperty StepsProperty = Switch("Steps", (element, on) =>
    {
        if (on && element is Panel panel)
            foreach (var toggle in panel.Children.OfType<ToggleButton>()) toggle.SetResourceReference(FrameworkElement.StyleProperty, "Chip");
    });

    /// <summary>A button drawn with a border in the accent colour.</summary>
    public static readonly DependencyProperty OutlineAccentProperty = Switch("OutlineAccent", (element, on) =>
    {
        if (!on || element is not Control control) return;
        control.SetResourceReference(FrameworkElement.StyleProperty, "ActionButton");
        control.SetResourceReference(Control.BorderBrushProperty, "AccentBrush");
        control.SetResourceReference(Control.ForegroundProperty, "AccentBrush");
    });

    /// <summary>An attached bool that applies itself once the element is loaded (its children are there by then).</summary>
    static DependencyProperty Switch(string name, Action<FrameworkElement, bool> apply)
        => DependencyProperty.RegisterAttached(name, typeof(bool), typeof(ZenreTecTheme), new PropertyMetadata(false, (d, e) =>
        {
            if (d is not FrameworkElement element) return;
            if (element.IsLoaded) apply(element, (bool)e.NewValue);
            else element.Loaded += (_, _) => apply(element, (bool)e.NewValue);
        }));

    public static bool GetStudioCard(DependencyObject d) => (bool)d.GetValue(StudioCardProperty);
    public static void SetStudioCard(DependencyObject d, bool value) => d.SetValue(StudioCardProperty, value);
    public static bool GetPrimary(DependencyObject d) => (bool)d.GetValue(PrimaryProperty);
    public static void SetPrimary(DependencyObject d, bool value) => d.SetValue(PrimaryProperty, value);
    public static bool GetSteps(DependencyObject d) => (bool)d.GetValue(StepsProperty);
    public static void SetSteps(DependencyObject d, bool value) => d.SetValue(StepsProperty, value);
    public static bool GetOutlineAccent(DependencyObject d) => (bool)d.GetValue(OutlineAccentProperty);
    public static void SetOutlineAccent(DependencyObject d, bool value) => d.SetValue(OutlineAccentProperty, value);
}

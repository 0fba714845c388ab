/*
 * Shows a borderless, always-on-top splash and keeps a notification-area icon whose menu and
 * double-click route to callbacks supplied by the caller. SplashWindow builds its whole visual
 * tree in code. RunAsync shows it, runs the progress animation, waits, and closes it, so callers
 * await it before continuing. TrayIconService holds the NotifyIcon and the pet menu item. It only
 * invokes the delegates it was given and asks the visible callback for the pet state. Update
 * rewrites the tooltip from a scan snapshot, and Dispose removes the icon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using WinForms = System.Windows.Forms;
using Drawing = System.Drawing;

namespace UpdateForgeUltimate;

public sealed class SplashWindow : Window
{
    private readonly ProgressBar _bar;
    public SplashWindow()
    {
        _bar = new ProgressBar { Height = 7, Minimum = 0, Maximum = 100, Margin = new Thickness(34, 22, 34, 0) };
        Width = 720; Height = 410; WindowStyle = WindowStyle.None; ResizeMode = ResizeMode.NoResize;
        // WPF only accepts AllowsTransparency when WindowStyle is None, which the previous line
        // sets. The transparent background lets the rounded border's corners and glow show
        // through.
        WindowStartupLocation = WindowStartupLocation.CenterScreen; AllowsTransparency = true; Background = Brushes.Transparent;
        ShowInTaskbar = false; Topmost = true;
        Border border = new() { CornerRadius = new CornerRadius(22), BorderThickness = new Thickness(1), BorderBrush = new SolidColorBrush(Color.FromRgb(45, 226, 230)), Background = new LinearGradientBrush(Color.FromRgb(5, 10, 20), Color.FromRgb(16, 29, 50), 45) };
        border.Effect = new DropShadowEffect { Color = Color.FromRgb(45, 226, 230), BlurRadius = 30, ShadowDepth = 0, Opacity = .35 };
        Grid root = new(); border.Child = root;
        // Scatters 24 dots with random size, alpha and position. Margins up to 690 by 340 keep
        // them inside the 720 by 410 window. Each dot pulses its opacity forever with its own
        // random period, so they twinkle out of step.
        for (int i = 0; i < 24; i++) {
            Ellipse dot = new() { Width = Random.Shared.Next(2, 7), Height = Random.Shared.Next(2, 7), Fill = new SolidColorBrush(Color.FromArgb((byte)Random.Shared.Next(55, 190), 45, 226, 230)), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(Random.Shared.Next(20, 690), Random.Shared.Next(20, 340), 0, 0) };
            root.Children.Add(dot); dot.BeginAnimation(OpacityProperty, new DoubleAnimation(.15, 1, TimeSpan.FromMilliseconds(Random.Shared.Next(600, 1700))) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever });
        }
        StackPanel text = new() { VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock { Text = "◆", FontSize = 86, Foreground = new SolidColorBrush(Color.FromRgb(45,226,230)), HorizontalAlignment = HorizontalAlignment.Center, Effect = new DropShadowEffect { Color = Color.FromRgb(45,226,230), BlurRadius = 26, ShadowDepth = 0 } });
        text.Children.Add(new TextBlock { Text = "UPDATEFORGE", FontSize = 48, FontWeight = FontWeights.Bold, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center });
        text.Children.Add(new TextBlock { Text = "U  L  T  I  M  A  T  E", FontSize = 15, Foreground=new SolidColorBrush(Color.FromRgb(45,226,230)), HorizontalAlignment=HorizontalAlignment.Center });
        text.Children.Add(new TextBlock { Text = "TAKING CONTROL OF WINDOWS STARTUP…", FontSize = 12, Foreground=new SolidColorBrush(Color.FromRgb(142,156,178)), HorizontalAlignment=HorizontalAlignment.Center, Margin=new Thickness(0,25,0,0) });
        text.Children.Add(_bar);
        root.Children.Add(text);
        Content = border;
    }
    public async Task RunAsync()
    {
        Show();
        // The bar fills from 0 to 100 in 1350 ms with an ease-in-out curve. The animation drives
        // the value, so nothing else updates _bar.
        DoubleAnimation bar = new(0,100,TimeSpan.FromMilliseconds(1350)) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut } };
        _bar.BeginAnimation(RangeBase.ValueProperty, bar);
        // Waiting 1450 ms, 100 ms longer than the animation, lets the full bar stay on screen
        // briefly before Close.
        await Task.Delay(1450);
        Close();
    }
}

public sealed class TrayIconService : IDisposable
{
    private readonly WinForms.NotifyIcon icon;
    private readonly WinForms.ToolStripMenuItem pet;
    public TrayIconService(string product, Action open, Action scan, Action tools, Action togglePet, Func<bool> visible, Action exit)
    {
        WinForms.ContextMenuStrip menu = new();
        menu.Items.Add("Open " + product, null, (_, _) => open());
        menu.Items.Add("Scan now", null, (_, _) => scan());
        menu.Items.Add("Open tools", null, (_, _) => tools());
        menu.Items.Add(new WinForms.ToolStripSeparator());
        pet = new WinForms.ToolStripMenuItem("Show Resource Pet", null, (_, _) => togglePet());
        menu.Items.Add(pet);
        menu.Items.Add(new WinForms.ToolStripSeparator());
        menu.Items.Add("Exit", null, (_, _) => exit());
        // The label is recomputed from visible() each time the menu opens, so it reflects the
        // pet's current state without the service tracking it.
        menu.Opening += (_, _) => pet.Text = visible() ? "Hide Resource Pet" : "Show Resource Pet";
        icon = new WinForms.NotifyIcon { Visible = true, Text = product, Icon = Drawing.SystemIcons.Application, ContextMenuStrip = menu };
        // Double-click does the same as the first menu entry.
        icon.DoubleClick += (_, _) => open();
    }
    /// <summary>
    /// Counts findings whose Risk is exactly "Review", "Warning" or "Critical"; any other value,
    /// including different casing, is not counted. For example, 12 findings with 3 such risks give
    /// "Forge • 12 findings • 3 review".
    /// </summary>
    public void Update(ScanSnapshot s) { int review = s.Findings.Count(x => x.Risk is "Review" or "Warning" or "Critical"); icon.Text = $"Forge • {s.Findings.Count} findings • {review} review"; }
    /// <summary>
    /// Hiding before disposing takes the icon out of the notification area at once.
    /// </summary>
    public void Dispose() { icon.Visible = false; icon.Dispose(); }
}

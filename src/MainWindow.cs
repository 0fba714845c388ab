/*
 * Builds the main dashboard window in code and wires it to a product adapter that scans the system
 * and runs tools. Each scan replaces the shared snapshot and the findings collection, then
 * refreshes the gauges, tray, overlay and pet window, so every view reads the same latest state.
 * Pages are rebuilt from scratch on every navigation into one content grid, while the findings,
 * history and log collections persist, so bound grids and lists stay current. Tool runs go through
 * optional confirmation and an administrator check, are saved to history and trigger a silent
 * rescan on success. Closing either hides the window to the tray or shuts down the application.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using UpdateForgeUltimate.Controls;
namespace UpdateForgeUltimate;
public sealed class MainWindow:Window
{
    private readonly IProductAdapter adapter;
    private ForgeSettings settings;
    /// <summary>
    /// Latest scan result. It starts empty so that export, the overlay and the pet have something
    /// to show before the first scan finishes.
    /// </summary>
    private ScanSnapshot snap=new();
    /// <summary>
    /// The inventory grid binds to this one instance, and scans refill it in place, so the grid
    /// never needs rebinding.
    /// </summary>
    private readonly ObservableCollection<Finding> findings=[];
    private readonly ObservableCollection<ActionRecord> history=[];
    private readonly ObservableCollection<string> log=[];
    private readonly Grid content=new();
    private readonly TextBlock title=new(),subtitle=new(),clock=new(),status=new();
    /// <summary>
    /// Keyed by gauge label. Dashboard rebuilds this map each time that page is shown; UpdateGauges
    /// does nothing while it is empty.
    /// </summary>
    private readonly Dictionary<string,RadialGauge> gauges=[];
    private readonly DispatcherTimer timer=new();
    /// <summary>
    /// Stays null until the Inventory page is first built, which is why every use goes through a
    /// null-conditional access. Tool preview and run read their target from its current selection.
    /// </summary>
    private DataGrid grid=default!;
    private readonly TextBox toolOutput=new(){IsReadOnly=true,AcceptsReturn=true,TextWrapping=TextWrapping.Wrap,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,Height=240};
    private TrayIconService? tray;
    private ForgeOsdWindow? osd;
    private ResourcePetWindow? pet;
    /// <summary>
    /// scanning blocks overlapping scans from the button, the timer and tool runs; allowExit lets a
    /// tray-initiated close go past close-to-tray.
    /// </summary>
    private bool scanning,allowExit;

    public MainWindow()
    {
        adapter=new ProductAdapter();
        settings=SettingsStore.Load();
        Title=adapter.Product; Width=1510;Height=930;MinWidth=1120;MinHeight=720;WindowStartupLocation=WindowStartupLocation.CenterScreen;
        Background=B("#080B12");Foreground=B("#F4F7FB");
        // History is loaded before Build so the history grid and the action gauge see saved
        // records from the start.
        foreach(var h in SettingsStore.LoadHistory()) history.Add(h);
        Build();
        CreateTray();
        ShowPage("Command Center");
        // The first scan waits for Loaded, so the gauges and status bar it updates already exist.
        Loaded+=async (_,_)=>await Scan();
        // A stored refresh interval outside 1 to 1440 minutes is clamped; for example 0 becomes 1
        // minute and 5000 becomes 1440.
        timer.Interval=TimeSpan.FromMinutes(Math.Clamp(settings.RefreshMinutes,1,1440));
        // Timer scans pass false, so they leave the status bar and activity log unchanged unless
        // they fail.
        timer.Tick+=async(_,_)=>await Scan(false);
        if(settings.Monitor)timer.Start();
        // CloseApp decides whether closing hides the window or ends the application.
        Closing+=CloseApp;
        if(settings.OsdEnabled) ShowOsd();
        if(settings.PetEnabled) ShowPet();
    }

    /// <summary>
    /// Lays out a fixed 252-pixel sidebar with navigation buttons, and a main column with a header
    /// row, a scrolling content area and a status bar. ShowPage later swaps only what sits inside
    /// content.
    /// </summary>
    private void Build()
    {
        var root=new Grid{Background=B("#080B12")};
        root.ColumnDefinitions.Add(new(){Width=new(252)});
        root.ColumnDefinitions.Add(new(){Width=new(1,GridUnitType.Star)});
        Content=root;
        content.Background=B("#080B12");
        var side=new DockPanel{Background=B("#0A0F19")};Grid.SetColumn(side,0);root.Children.Add(side);
        var brand=new StackPanel{Margin=new(20,24,12,18)};
        brand.Children.Add(T(adapter.Brand,24,FontWeights.Bold));
        brand.Children.Add(T("U L T I M A T E",10,FontWeights.SemiBold,"#2DE2E6"));
        DockPanel.SetDock(brand,Dock.Top);side.Children.Add(brand);
        var nav=new StackPanel();string[] pages=["Command Center","Inventory","Tools","Action History","Settings"];
        // Each button captures its own page name from the foreach variable and sends it to
        // ShowPage, and the page names must match the cases in ShowPage's switch.
        foreach(var pg in pages){var b=Btn(pg,()=>ShowPage(pg),false);b.Style=(Style)FindResource("NavButtonStyle");nav.Children.Add(b);}
        side.Children.Add(nav);
        // The label and its color both follow whether the process is elevated, which is the same
        // check RunTool uses for tools that need administrator rights.
        var admin=T(Environment.IsPrivilegedProcess?"ADMINISTRATOR • VALDETIX SOFTWARE":"STANDARD USER • VALDETIX SOFTWARE",10,FontWeights.SemiBold,Environment.IsPrivilegedProcess?"#66F2B5":"#FFB454");
        admin.Margin=new(16);DockPanel.SetDock(admin,Dock.Bottom);side.Children.Add(admin);

        var main=new Grid{Background=B("#080B12")};
        main.RowDefinitions.Add(new(){Height=new(82)});
        main.RowDefinitions.Add(new(){Height=new(1,GridUnitType.Star)});
        main.RowDefinitions.Add(new(){Height=new(38)});
        Grid.SetColumn(main,1);root.Children.Add(main);

        var top=new Grid{Background=B("#080B12"),Margin=new(22,10,22,10)};
        top.ColumnDefinitions.Add(new(){Width=new(1,GridUnitType.Star)});
        top.ColumnDefinitions.Add(new(){Width=GridLength.Auto});
        var texts=new StackPanel{VerticalAlignment=VerticalAlignment.Center};
        title.FontSize=24;title.FontWeight=FontWeights.Bold;title.Foreground=B("#F4F7FB");
        subtitle.Foreground=B("#8E9CB2");
        texts.Children.Add(title);texts.Children.Add(subtitle);top.Children.Add(texts);
        var actions=new StackPanel{Orientation=Orientation.Horizontal,VerticalAlignment=VerticalAlignment.Center};
        clock.FontSize=17;clock.Foreground=B("#F4F7FB");clock.Margin=new(12);
        actions.Children.Add(clock);
        actions.Children.Add(Btn("SCAN NOW",async()=>await Scan()));
        Grid.SetColumn(actions,1);top.Children.Add(actions);Grid.SetRow(top,0);main.Children.Add(top);

        // Every page is placed in the shared content grid inside this scroll viewer, so long pages
        // scroll rather than grow the window.
        var scroll=new ScrollViewer{Content=content,Background=B("#080B12"),Foreground=B("#344158"),VerticalScrollBarVisibility=ScrollBarVisibility.Auto};
        Grid.SetRow(scroll,1);main.Children.Add(scroll);
        var statusPanel=new Border{Background=B("#0B111C"),BorderBrush=B("#263247"),BorderThickness=new(1,1,0,0),Padding=new(16,8,16,8),Child=status};
        status.Foreground=B("#9FB8D8");Grid.SetRow(statusPanel,2);main.Children.Add(statusPanel);
    }
    /// <summary>
    /// Clears the old page and builds a new one on every call. Any name not matched in the switch,
    /// including "Settings", falls through to the settings page.
    /// </summary>
    private void ShowPage(string p)
    {
        title.Text=p.ToUpperInvariant();
        content.Children.Clear();
        content.Margin=new(22,18,22,28);
        content.Children.Add(p switch{"Command Center"=>Dashboard(),"Inventory"=>Inventory(),"Tools"=>Tools(),"Action History"=>History(),_=>Settings()});
    }
    /// <summary>
    /// Builds the dashboard from the brand's experience description: a mission card, one radial
    /// gauge per gauge spec, workflow cards, operator buttons and a list of tools. It fills the
    /// gauges at once from the current findings.
    /// </summary>
    private UIElement Dashboard()
    {
        var e=ForgeExperience.For(adapter.Brand);
        subtitle.Text=e.Mission;
        var panel=new StackPanel();
        var mission=new StackPanel();
        mission.Children.Add(T(e.Hero,22,FontWeights.Bold));
        mission.Children.Add(T(e.Mission,14,FontWeights.Normal,"#9FB8D8"));
        mission.Children.Add(T($"{adapter.Tools.Count} implemented controls • measured inventory • guarded changes • recorded outcomes",12,FontWeights.SemiBold,"#66F2B5"));
        panel.Children.Add(Card("MISSION",mission));
        // The gauge map is cleared because its controls are recreated each time the dashboard is
        // shown.
        var gg=new System.Windows.Controls.Primitives.UniformGrid{Columns=4};gauges.Clear();
        foreach(var spec in e.Gauges)
        {var gauge=new RadialGauge{Width=235,Height=184,Label=spec.Label,ValueText="—",Detail=spec.Detail,Accent=B("#2DE2E6")};gauges[spec.Label]=gauge;gg.Children.Add(new Border{Style=(Style)FindResource("CardStyle"),Margin=new(5),Padding=new(2),Child=gauge});}
        panel.Children.Add(gg);
        // At most three workflow columns; with two workflows the grid uses two columns.
        var wf=new System.Windows.Controls.Primitives.UniformGrid{Columns=Math.Min(3,e.Workflows.Count)};
        foreach(var item in e.Workflows)wf.Children.Add(new Border{Style=(Style)FindResource("CardStyle"),Margin=new(5),Padding=new(12),Child=T(item,13,FontWeights.SemiBold,"#AFC0D8")});
        panel.Children.Add(Card("ULTIMATE WORKFLOWS",wf));
        var buttons=new WrapPanel();
        buttons.Children.Add(Btn("SCAN LIVE STATE",async()=>await Scan()));
        buttons.Children.Add(Btn("OPEN INVENTORY",()=>ShowPage("Inventory")));
        buttons.Children.Add(Btn("OPEN TOOL ARSENAL",()=>ShowPage("Tools")));
        buttons.Children.Add(Btn("EXPORT EVIDENCE",Export,false));
        // Opens the data directory through the shell, which shows it in the default file browser.
        buttons.Children.Add(Btn("OPEN RECOVERY DATA",()=>{Process.Start(new ProcessStartInfo(SettingsStore.DataDirectory){UseShellExecute=true});},false));
        panel.Children.Add(Card("OPERATOR CONTROLS",buttons));
        var arsenal=new WrapPanel();
        foreach(var tool in adapter.Tools)
        {
            // Risky tools are prefixed and given a different color so guarded actions stand out
            // from the rest.
            var b=T(tool.Risky?"GUARDED • "+tool.Name:tool.Name,12,FontWeights.SemiBold,tool.Risky?"#FFB454":"#66F2B5");
            b.Background=B("#111927");b.Padding=new(10,7,10,7);b.Margin=new(4);
            arsenal.Children.Add(b);
        }
        panel.Children.Add(Card("IMPLEMENTED TOOL ARSENAL",arsenal));
        // Gauges are filled before the panel is returned, so a revisit shows the current values
        // without waiting for the next scan.
        UpdateGauges();
        return panel;
    }
    private UIElement Inventory()
    {
        subtitle.Text=adapter.InventoryTitle;
        var panel=new StackPanel();
        var search=new TextBox{MinWidth=330};
        // Categories come from the findings at the moment the page is built, so categories found
        // by later scans appear only after the page is opened again.
        var category=new ComboBox{ItemsSource=new[]{"All"}.Concat(findings.Select(x=>x.Category).Distinct()).ToList(),SelectedIndex=0,Width=190};
        // The filter runs only when APPLY is pressed. The search text is matched
        // case-insensitively against name, value, details and path joined together, and the
        // category must equal the selected text unless it is "All".
        void refresh(){grid.Items.Filter=item=>{var o=(Finding)item;return(string.IsNullOrWhiteSpace(search.Text)||(o.Name+o.Value+o.Details+o.Path).Contains(search.Text,StringComparison.OrdinalIgnoreCase))&&(category.Text=="All"||o.Category==category.Text);};}
        panel.Children.Add(Card("FILTERS",new WrapPanel{Children={L("Search"),search,L("Category"),category,Btn("APPLY",refresh,false),Btn("CLEAR",()=>{search.Clear();category.SelectedIndex=0;grid?.Items.Refresh();},false)}}));
        // The grid is replaced on each visit, which also drops any earlier selection used as a
        // tool target.
        grid=GridFor(findings);grid.Columns.Add(C("Category","Category",150));grid.Columns.Add(C("Name","Name",230));grid.Columns.Add(C("Status","Status",110));grid.Columns.Add(C("Value","Value",190));grid.Columns.Add(C("Risk","Risk",100));grid.Columns.Add(C("Details","Details",390));grid.Columns.Add(C("Path / target","Path",390));
        panel.Children.Add(Card(adapter.InventoryTitle,grid,610));
        return panel;
    }
    private UIElement Tools()
    {
        subtitle.Text="Guarded product actions with recorded outcomes";
        var panel=new StackPanel();
        foreach(var tool in adapter.Tools)
        {
            var row=new DockPanel();
            row.Children.Add(new StackPanel{Children={T(tool.Name,17,FontWeights.Bold),T(tool.Description,13,FontWeights.Normal,"#9FB8D8")}});
            var actions=new StackPanel{Orientation=Orientation.Horizontal};
            actions.Children.Add(Btn("PREVIEW",()=>PreviewTool(tool),false));
            // Safe tools get the primary style and risky ones the secondary; the wrapped async Btn
            // disables the button while the run is in progress.
            actions.Children.Add(Btn(tool.Risky?"RUN WITH CONFIRMATION":"RUN",async()=>await RunTool(tool),!tool.Risky));
            DockPanel.SetDock(actions,Dock.Right);row.Children.Add(actions);
            panel.Children.Add(Card(tool.Id.ToUpperInvariant(),row));
        }
        panel.Children.Add(Card("TOOL OUTPUT",toolOutput,285));
        return panel;
    }
    private UIElement History()
    {
        subtitle.Text="Measured tool outcomes and targets";
        var table=GridFor(history);
        table.Columns.Add(C("Time","At",170));table.Columns.Add(C("Tool","Tool",170));table.Columns.Add(C("Target","Target",300));table.Columns.Add(C("Success","Success",75));table.Columns.Add(C("Message","Message",520));
        return Card("ACTION HISTORY",table,680);
    }
    private UIElement Settings()
    {
        subtitle.Text="Monitoring, product scope, startup, OSD and themed Resource Pets";
        var panel=new StackPanel();
        // These controls only show the stored settings; nothing changes until SAVE SETTINGS copies
        // their values back.
        var startup=Check("Start quietly with Windows",settings.StartWithWindows);
        var alwaysAdmin=Check("Always start dashboard as Administrator",settings.AlwaysAdmin);
        var close=Check("Close to notification area",settings.CloseToTray);
        var monitor=Check("Run inventory monitor automatically",settings.Monitor);
        var osdCheck=Check("Enable OSD",settings.OsdEnabled);
        var petCheck=Check("Enable Resource Pet",settings.PetEnabled);
        var minutes=new Slider{Minimum=1,Maximum=1440,Value=settings.RefreshMinutes};
        var minutesText=L($"Refresh every {settings.RefreshMinutes} minutes");
        minutes.ValueChanged+=(_,_)=>minutesText.Text=$"Refresh every {(int)minutes.Value} minutes";
        var root=new TextBox{Text=settings.Root,MinWidth=620};
        var endpoints=new TextBox{Text=settings.Endpoints,MinWidth=620};
        var chars=new ComboBox{ItemsSource=ForgeExperience.For(adapter.Brand).Pets,SelectedItem=settings.PetCharacter,Width=190};
        // A stored character not offered by this brand is replaced with "Robot" in memory, so the
        // combo box always has a valid selection.
        if(!ForgeExperience.For(adapter.Brand).Pets.Contains(settings.PetCharacter)){settings.PetCharacter="Robot";chars.SelectedItem="Robot";}
        panel.Children.Add(Card("SYSTEM",new StackPanel{Children={startup,alwaysAdmin,close,monitor,minutesText,minutes}}));
        panel.Children.Add(Card("PRODUCT INPUTS",new StackPanel{Children={new WrapPanel{Children={L("Primary scope / root"),root}},new WrapPanel{Children={L("Endpoints / workspace"),endpoints}}}}));
        // TEST PET applies the chosen character to the in-memory settings and shows the pet, but
        // it saves nothing.
        panel.Children.Add(Card("DISPLAY & RESOURCE PET",new StackPanel{Children={osdCheck,petCheck,new WrapPanel{Children={L("Character"),chars,Btn("TEST PET",()=>{settings.PetCharacter=chars.Text;ShowPet();})}},T("Robot is always available. Additional characters are themed for this Forge.",12,FontWeights.Normal,"#9FB8D8")}}));
        panel.Children.Add(Btn("SAVE SETTINGS",()=>{
            settings.StartWithWindows=startup.IsChecked==true;settings.AlwaysAdmin=alwaysAdmin.IsChecked==true;settings.CloseToTray=close.IsChecked==true;settings.Monitor=monitor.IsChecked==true;
            settings.OsdEnabled=osdCheck.IsChecked==true;settings.PetEnabled=petCheck.IsChecked==true;settings.PetCharacter=chars.Text;
            settings.RefreshMinutes=(int)minutes.Value;settings.Root=root.Text;settings.Endpoints=endpoints.Text;
            SettingsStore.Save(settings);SettingsStore.SetStartup(settings.StartWithWindows,adapter.Product);
            // The new interval applies at once, and the timer is started or stopped to match the
            // monitor option.
            timer.Interval=TimeSpan.FromMinutes(settings.RefreshMinutes);if(settings.Monitor)timer.Start();else timer.Stop();
            // A disabled overlay or pet window is closed and its field cleared, so enabling it
            // again creates a new window.
            if(settings.OsdEnabled)ShowOsd();else{osd?.Close();osd=null;}
            if(settings.PetEnabled)ShowPet();else{pet?.Close();pet=null;}
            SetStatus("Settings saved.");
        }));
        panel.Children.Add(Card("ACTIVITY",new ListBox{ItemsSource=log,Height=220}));
        return panel;
    }
    /// <summary>
    /// Scans the system through the adapter and sends the result to every view. The show flag
    /// decides whether progress and completion are reported in the status bar and log.
    /// </summary>
    private async Task Scan(bool show=true)
    {
        // A call made while a scan is running returns at once and does not queue, so a timer tick
        // during a manual scan is skipped.
        if(scanning)return;scanning=true;
        if(show)SetStatus("Scanning real system state…");
        try
        {
            snap=await adapter.ScanAsync(settings);
            // The findings are replaced in place, so bound grids and the gauge metrics all see the
            // new list.
            Fill(findings,snap.Findings);
            SettingsStore.Snapshot(snap);
            clock.Text=DateTime.Now.ToString("HH:mm:ss");
            UpdateGauges();tray?.Update(snap);osd?.Update(snap,adapter.Brand);pet?.Update(snap);
            // Finishing is marked as an error when the snapshot carries an error text, even though
            // the scan itself returned normally.
            if(show)SetStatus($"Scan complete • {findings.Count} findings",!string.IsNullOrWhiteSpace(snap.Error));
        }
        catch(Exception e){SetStatus(e.Message,true);}
        finally{scanning=false;}
    }
    /// <summary>
    /// Writes a description of what the tool would do to the output box without calling the
    /// adapter; with no selected finding the target reads as "General system".
    /// </summary>
    private void PreviewTool(ToolSpec tool)
    {
        var selected=grid?.SelectedItem as Finding;
        toolOutput.Text=$"DRY RUN — NO CHANGES\n\nTool: {tool.Name}\nID: {tool.Id}\nTarget: {selected?.Name ?? "General system"}\nPath: {selected?.Path ?? "None"}\nRisky: {tool.Risky}\nAdministrator required: {tool.RequiresAdmin}\n\n{tool.Description}";
        SetStatus("Dry-run preview prepared; no action executed.");
    }

    private async Task RunTool(ToolSpec tool)
    {
        // The target is whatever finding is selected in the inventory grid, or null, which the
        // adapter receives as a run against the whole system.
        var target=grid?.SelectedItem as Finding;
        // Only risky tools ask for confirmation; any answer but Yes ends the run before the
        // privilege check and before anything is recorded.
        if(tool.Risky&&MessageBox.Show($"Run {tool.Name}?\n\nTarget: {target?.Name ?? "general system"}\n\nThe action and outcome will be recorded.",adapter.Product,MessageBoxButton.YesNo,MessageBoxImage.Warning)!=MessageBoxResult.Yes)return;
        if(tool.RequiresAdmin&&!Environment.IsPrivilegedProcess){SetStatus("This tool requires Administrator rights.",true);return;}
        SetStatus("Running "+tool.Name+"…");
        var result=await adapter.RunAsync(tool.Id,target,settings);
        // Shows the tool's own output, or its message when the output is blank.
        toolOutput.Text=string.IsNullOrWhiteSpace(result.Output)?result.Message:result.Output;
        // The recorded target prefers the finding's path, then its name, then "System" when no
        // finding was selected.
        var record=new ActionRecord(DateTime.Now,tool.Name,target?.Path ?? target?.Name ?? "System",result.Success,result.Message);
        // Each record is persisted first and then inserted at index 0, so the history grid lists
        // the newest run first.
        SettingsStore.Add(record);history.Insert(0,record);
        SetStatus(result.Message,!result.Success);
        // Only a successful run triggers a silent rescan, so the inventory reflects any change the
        // tool made.
        if(result.Success)await Scan(false);
    }

    /// <summary>
    /// Recomputes each gauge in the brand's gauge list from its token and pushes the text, percent
    /// and detail into the matching control.
    /// </summary>
    private void UpdateGauges()
    {
        if(gauges.Count==0)return;
        var experience=ForgeExperience.For(adapter.Brand);
        foreach(var spec in experience.Gauges)
        {
            var metric=Metric(spec.Token);
            G(spec.Label,metric.text,metric.percent,spec.Detail);
        }
    }
    /// <summary>
    /// Turns a gauge token into display text and a 0 to 100 percent. Most tokens count matching
    /// findings as a share of all findings; for example 10 matches out of 40 findings gives "10"
    /// and 25. With no findings the percent is 0.
    /// </summary>
    private (string text,double percent) Metric(string token)
    {
        var total=findings.Count;
        int value;
        if(token=="@all")value=total;
        else if(token=="@healthy")value=findings.Count(x=>x.Risk.Equals("Normal",StringComparison.OrdinalIgnoreCase)||x.Status.Equals("OK",StringComparison.OrdinalIgnoreCase));
        else if(token=="@review")value=findings.Count(x=>x.Risk is "Review" or "Warning"||x.Status.Contains("Review",StringComparison.OrdinalIgnoreCase)||x.Status.Contains("Failed",StringComparison.OrdinalIgnoreCase));
        else if(token=="@critical")value=findings.Count(x=>x.Risk.Equals("Critical",StringComparison.OrdinalIgnoreCase));
        else if(token=="@categories")value=findings.Select(x=>x.Category).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        else if(token=="@tools")return(adapter.Tools.Count.ToString(),Math.Min(100,adapter.Tools.Count*6));
        else if(token=="@actions")return(history.Count.ToString(),Math.Min(100,history.Count*5));
        else if(token=="@readiness")
        {
            var critical=findings.Count(x=>x.Risk=="Critical");var warning=findings.Count(x=>x.Risk is "Review" or "Warning");
            // Readiness is chosen in order: no findings gives CHECK at 0, any critical gives
            // ACTION at 25, any review or warning gives REVIEW at 65, and otherwise READY at 100.
            return(total==0?"CHECK":critical>0?"ACTION":warning>0?"REVIEW":"READY",total==0?0:critical>0?25:warning>0?65:100);
        }
        else
        {
            // Any other token is a list of terms separated by |. A finding counts once if any term
            // appears case-insensitively in its category, name, status, value or details; for
            // example "disk|drive" matches "Drive C".
            var tokens=token.Split('|',StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);
            value=findings.Count(x=>tokens.Any(t=>(x.Category+" "+x.Name+" "+x.Status+" "+x.Value+" "+x.Details).Contains(t,StringComparison.OrdinalIgnoreCase)));
        }
        return(value.ToString(),total==0?0:Math.Min(100,value*100.0/total));
    }
    private void G(string n,int v,double p,string d)=>G(n,v.ToString(),p,d);
    /// <summary>
    /// A label with no gauge is ignored. Gauges labeled CRITICAL or WARNING switch to a different
    /// accent only when their percent is above zero.
    /// </summary>
    private void G(string n,string v,double p,string d)
    {if(gauges.TryGetValue(n,out var g)){g.Value=p;g.ValueText=v;g.Detail=d;g.Accent=B(n is "CRITICAL" or "WARNING"&&p>0?"#FFB454":"#2DE2E6");}}
    /// <summary>
    /// Writes the whole latest snapshot as indented JSON, not the filtered grid view; cancelling
    /// the dialog writes nothing.
    /// </summary>
    private void Export()
    {var d=new SaveFileDialog{FileName=adapter.Brand+"-inventory.json",Filter="JSON|*.json"};if(d.ShowDialog()==true)File.WriteAllText(d.FileName,JsonSerializer.Serialize(snap,new JsonSerializerOptions{WriteIndented=true}));}
    private void CreateTray()
    {
        // Each tray action is run on the window's dispatcher through Invoke. The exit action sets
        // allowExit before Close, so CloseApp shuts down instead of hiding to the tray.
        tray=new TrayIconService(adapter.Product,
            ()=>Dispatcher.Invoke(Open),
            ()=>Dispatcher.Invoke(async()=>await Scan()),
            ()=>Dispatcher.Invoke(()=>ShowPage("Tools")),
            ()=>Dispatcher.Invoke(TogglePet),
            ()=>pet?.IsVisible==true,
            ()=>Dispatcher.Invoke(()=>{allowExit=true;Close();})
        );
    }
    private void Open(){Show();WindowState=WindowState.Normal;Activate();}
    /// <summary>
    /// A closed window cannot be shown again, so a new overlay is created when there is none or the
    /// old one is no longer loaded. The same rule applies to the pet window below.
    /// </summary>
    private void ShowOsd(){if(osd==null||!osd.IsLoaded)osd=new ForgeOsdWindow();osd.Update(snap,adapter.Brand);osd.Show();}
    private void ShowPet(){if(pet==null||!pet.IsLoaded)pet=new ResourcePetWindow();pet.SetCharacter(settings.PetCharacter);pet.Update(snap);pet.Show();}
    private void TogglePet(){if(pet?.IsVisible==true)pet.Hide();else ShowPet();}
    /// <summary>
    /// With close-to-tray on and no exit request, the close is cancelled and the window only hides.
    /// Otherwise the timer, tray icon and side windows are stopped or closed before the application
    /// shuts down.
    /// </summary>
    private void CloseApp(object? s,CancelEventArgs e){if(!allowExit&&settings.CloseToTray){e.Cancel=true;Hide();return;}timer.Stop();tray?.Dispose();osd?.Close();pet?.Close();Application.Current.Shutdown();}
    /// <summary>
    /// Every status message is also added to the top of the activity log with a time stamp; error
    /// messages get a different color.
    /// </summary>
    private void SetStatus(string x,bool err=false){status.Text=x;status.Foreground=B(err?"#FF7C8B":"#9FB8D8");log.Insert(0,$"{DateTime.Now:HH:mm:ss}  {x}");}
    private static void Fill<T>(ObservableCollection<T> c,IEnumerable<T> x)
    {
        c.Clear();
        foreach(var i in x)
            c.Add(i);
    }

    /// <summary>
    /// Wraps content in a titled card using the application's card style; a given height fixes the
    /// card size, which keeps data grids from growing without limit.
    /// </summary>
    private static Border Card(string n,UIElement child,double? h=null)
    {
        var s=new StackPanel();
        var title=L(n);
        title.Foreground=B("#2DE2E6");title.FontWeight=FontWeights.SemiBold;title.Margin=new(0,0,0,10);
        s.Children.Add(title);
        s.Children.Add(child);
        var b=new Border{Style=(Style)Application.Current.FindResource("CardStyle"),Margin=new(0,0,0,12),Child=s};
        if(h.HasValue)b.Height=h.Value;
        return b;
    }

    private static TextBlock T(string s,double z=14,FontWeight? w=null,string c="#F4F7FB")=>
        new()
        {
            Text=s,
            FontSize=z,
            FontWeight=w??FontWeights.Normal,
            Foreground=B(c),
            TextWrapping=TextWrapping.Wrap,
            Margin=new(7)
        };

    private static TextBlock L(string s)=>new(){Text=s,Foreground=B("#AFC0D8"),Margin=new(7),VerticalAlignment=VerticalAlignment.Center};

    private static Button Btn(string s,Action a,bool p=true)
    {
        var b=new Button{Content=s,Style=(Style)Application.Current.FindResource(p?"PrimaryButtonStyle":"SecondaryButtonStyle")};
        b.Click+=(_,_)=>a();
        return b;
    }

    /// <summary>
    /// The button is disabled while the task runs and re-enabled in finally, so double clicks
    /// cannot start a second run and a failing task does not leave the button stuck.
    /// </summary>
    private static Button Btn(string s,Func<Task> a,bool p=true)
    {
        var b=new Button{Content=s,Style=(Style)Application.Current.FindResource(p?"PrimaryButtonStyle":"SecondaryButtonStyle")};
        b.Click+=async(_,_)=>
        {
            b.IsEnabled=false;
            try
            {
                await a();
            }
            finally
            {
                b.IsEnabled=true;
            }
        };
        return b;
    }

    private static CheckBox Check(string s,bool v)=>new(){Content=s,IsChecked=v};
    /// <summary>
    /// Parses a color string into a new solid brush on every call, and throws if the string is not
    /// a valid color.
    /// </summary>
    private static SolidColorBrush B(string h)=>new SolidColorBrush((Color)ColorConverter.ConvertFromString(h));

    private static DataGrid GridFor(System.Collections.IEnumerable s)=>
        new()
        {
            ItemsSource=s,
            AutoGenerateColumns=false,
            IsReadOnly=true,
            CanUserAddRows=false,
            SelectionMode=DataGridSelectionMode.Single,
            MinHeight=180
        };

    /// <summary>
    /// Builds a read-only text column whose binding path p names a property on the row object.
    /// </summary>
    private static DataGridTextColumn C(string h,string p,double w)=>new(){Header=h,Binding=new System.Windows.Data.Binding(p),Width=w};
    private async void OnScanClick(object sender,RoutedEventArgs e)=>await Scan();
    private async void OnTimerTick(object? sender,EventArgs e)=>await Scan(false);
}

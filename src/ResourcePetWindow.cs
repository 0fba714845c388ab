/*
 * Shows a small borderless, always-on-top floating window in the corner of the screen, with a
 * character image and a one-line status summarising a scan snapshot.
 */
using System.Windows;using System.Windows.Controls;using System.Windows.Input;using System.Windows.Media;using System.Windows.Media.Animation;using System.Windows.Media.Imaging;
namespace UpdateForgeUltimate;
public sealed class ResourcePetWindow:Window{readonly Image image=new(){Width=150,Height=170,Stretch=Stretch.Uniform};readonly TextBlock status=new(){FontWeight=FontWeights.Bold,Foreground=Brushes.White,HorizontalAlignment=HorizontalAlignment.Center};
/// <summary>
/// The window is placed 22 pixels in from the bottom-right of the work area. Its content bobs
/// between -7 and 8 pixels on a 1.2-second eased loop. A right-click hides the window rather than
/// closing it, so it can be shown again later.
/// </summary>
public ResourcePetWindow(){Width=220;Height=235;WindowStyle=WindowStyle.None;AllowsTransparency=true;Background=Brushes.Transparent;Topmost=true;ShowInTaskbar=false;ResizeMode=ResizeMode.NoResize;var p=new StackPanel{Children={image,status}};Content=p;var a=SystemParameters.WorkArea;Left=a.Right-Width-22;Top=a.Bottom-Height-22;var t=new TranslateTransform();p.RenderTransform=t;t.BeginAnimation(TranslateTransform.YProperty,new DoubleAnimation(-7,8,TimeSpan.FromMilliseconds(1200)){AutoReverse=true,RepeatBehavior=RepeatBehavior.Forever,EasingFunction=new SineEase()});MouseRightButtonUp+=(_,_)=>Hide();}
/// <summary>
/// Unknown names use the robot GIF. If loading fails, the exception is swallowed and the previous
/// image stays.
/// </summary>
public void SetCharacter(string name){string file=name switch{"Nova"=>"nova-poses.png","Skye"=>"skye-poses.png","Atlas"=>"atlas-poses.png","Teddy"=>"teddy-poses.png","Cyberfox"=>"cyberfox-poses.png","Patch Panda"=>"patch-panda.png",_=>""};string uri=file==""?"pack://application:,,,/Assets/PixelRobot/robot-idle.gif":"pack://application:,,,/Assets/ResourcePets/"+file;try{image.Source=new BitmapImage(new Uri(uri));}catch{}}
/// <summary>
/// Critical findings take priority over Review or Warning ones. For example, 0 critical and 3
/// review findings show "3 NEED REVIEW" in amber.
/// </summary>
public void Update(ScanSnapshot s){int crit=s.Findings.Count(x=>x.Risk=="Critical");int review=s.Findings.Count(x=>x.Risk is "Review" or "Warning");status.Text=crit>0?$"{crit} CRITICAL":review>0?$"{review} NEED REVIEW":"ALL CLEAR";status.Foreground=new SolidColorBrush(crit>0?Color.FromRgb(255,124,139):review>0?Color.FromRgb(255,180,84):Color.FromRgb(102,242,181));}}

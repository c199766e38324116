/*
 * Static extension helpers for WPF elements built on CxControls types. The tree walkers collect
 * `CxTextBox` fields, or only those whose `Validate` returns non-null, and find the `Window` or
 * `Popup` hosting an element. `_IsMyWndReady` and `_QuitMyWnd` use that host to decide whether a
 * control may close it, and then close it, storing `Result` and optionally `ResultExtended` on a
 * `CxDialogWnd`. The `_ShowAs...` methods wrap content in a `CxDialogWnd`, call `Show(owner)`,
 * then read `Result` and detach the content, so the value returned is whatever `_QuitMyWnd`
 * stored. The rest covers bitmap recolouring, embedded PNG loading, monitor-relative point maths
 * and colour-string parsing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace CxControls
  {
  public static class _Extensions
    {


    /// <summary>
    /// plosna for validovani
    /// </summary>
    public static System.Collections.Generic.IEnumerable<UIElement> _IoCheck (this UIElement elm)
      {
      // Depth-first walk in visual-child order. A `CxTextBox` ends its branch, so its own children
      // are never searched. It is listed only when `Validate` returns non-null, so an empty list
      // means nothing failed.
      List<UIElement> l = new List<UIElement>();
      if(elm is CxTextBox)
        {
        CxTextBox tb = (CxTextBox)elm;
        if(tb.Validate() != null) l.Add(tb);
        return l;
        }
      for(int i = 0;i < VisualTreeHelper.GetChildrenCount(elm);i++)
        {
        var cl = _IoCheck((UIElement)VisualTreeHelper.GetChild(elm,i));
        l.AddRange(cl);
        }
      return l;
      } // _IoCheck
    /// <summary>
    /// plosna pro validovani v oknu, kde je
    /// </summary>
    public static System.Collections.Generic.IEnumerable<UIElement> _IoCheckMyWnd (this UIElement elm)
      {
      // Popup content sits in a separate visual tree from the window, so for a popup the walk
      // starts at `pop.Child`. An element with neither host gives an empty array.
      Window wnd = elm._MyWindow();
      if(wnd != null) return _IoCheck(wnd);

      Popup pop = elm._MyPopup();
      if(pop != null) return _IoCheck(pop.Child);

      return new UIElement[] { };
      } // _IoCheckMyWnd

    /// <summary>
    /// plosne upravitelnych poli
    /// </summary>
    public static System.Collections.Generic.IEnumerable<UIElement> _IoFields (this UIElement elm)
      {
      // Same walk as `_IoCheck`, but every `CxTextBox` is collected whether or not it is valid.
      List<UIElement> l = new List<UIElement>();
      if(elm is CxTextBox)
        {
        CxTextBox tb = (CxTextBox)elm;
        l.Add(tb);
        return l;
        }
      for(int i = 0;i < VisualTreeHelper.GetChildrenCount(elm);i++)
        l.AddRange(_IoFields((UIElement)VisualTreeHelper.GetChild(elm,i)));

      return l;
      } // _IoFields


    /// <summary>
    /// je okno okno siteplikace pripravene k zavirani?
    /// </summary>
    public static bool _IsMyWndReady (this UIElement cntl)
      {
      // najdi wnd
      Window wnd = cntl._MyWindow();
      // A `CxWindow` answers with its own `IsReady`, and any other window only while it is active.
      // A popup host always counts as ready, and no host at all gives false.
      if(wnd != null)
        {
        if(wnd is CxWindow) return ((CxWindow)wnd).IsReady;
        return wnd.IsActive;
        }
      Popup pop = cntl._MyPopup();
      if(pop != null) return true;
      return false;
      } // _IsMyWndReady

    /// <summary>
    /// predpoklada se vlastnost MyDialogProperty = CxDialogWnd jako atachovany u CxControlu
    /// </summary>
    public static CxDialogWnd _MyDialog (this UIElement cntl)
      {
      // Reads the attached `MyDialogProperty` value from the element and casts it to
      // `CxDialogWnd`.
      return (CxDialogWnd)cntl.GetValue(CxDialogWnd.MyDialogProperty);
      } // MyDialog

    public static Popup _MyPopup (this UIElement cntl)
      {
      // Starts at the element itself. Where the visual chain ends it falls back to the logical
      // parent, which lets the climb reach a `Popup` from content in its separate tree. A parent
      // that is not a `UIElement` ends the search with null.
      UIElement c = cntl;
      do
        {
        string t = c.GetType().Name;
        if(c is Popup) return (Popup)c;
        DependencyObject p = VisualTreeHelper.GetParent(c);
        if(p == null) p = LogicalTreeHelper.GetParent(c);
        c = p as UIElement;
        } while(c != null);
      return null;
      }

    public static Window _MyWindow (this UIElement cntl)
      {
      // Climbs visual parents only, so content inside a popup finds no window here.
      UIElement c = cntl;
      do
        {
        string t = c.GetType().Name;
        if(c is Window) break;
        c = VisualTreeHelper.GetParent(c) as UIElement;
        } while(c != null);
      // No window found gives null. A window that is not loaded also gives null, so callers treat
      // it as having no host.
      if(c == null) return null;
      // mej jistotu, okno se muze zavirat
      Window wnd = (Window)c;
      if(wnd.IsLoaded == false) wnd = null; // v duchu pravidla , kdy zavri dialog , zavri se i ten kdo ho zavolal
      return wnd;
      } // MyWindow

    /// <summary>
    /// zavrit okno, kde controla je zobrazen
    /// - atechovany result se vrati "hostiteli
    /// - a animace podle cxWindow modu
    /// </summary>
    /// <param name="cntl"></param>
    /// <param name="result"></param>
    public static void _QuitMyWnd (this UIElement cntl,object result = null,AnimationMode? anim = null)
      {
      // najdi wnd
      Window wnd = cntl._MyWindow();
      // The `Result` is stored before `Close`, so the code that opened the `CxDialogWnd` can read
      // it afterwards. The close animation is started only for a `CxWindow` and only when `anim`
      // is given. Without a window the popup is closed instead, and with neither host nothing
      // happens.
      if(wnd != null)
        {
        if(wnd is CxDialogWnd) ((CxDialogWnd)wnd).Result = result;
        if(wnd is CxWindow && anim != null) ((CxWindow)wnd).CloseAnimation((AnimationMode)anim);
        wnd.Close();
        return;
        }
      Popup pop = cntl._MyPopup();
      if(pop != null) pop.IsOpen = false;
      return;
      } // _QuitWnd

    /// <summary>
    /// rozsireno o vraceni extra stavu
    /// </summary>
   
    public static void _QuitMyWnd (this UIElement cntl,object result,bool isRbHolidaysChecked,AnimationMode? anim = null)
      {
      // najdi wnd
      Window wnd = cntl._MyWindow();
      if(wnd != null)
        {
        // Also stores `ResultExtended`, which `_ShowAsDialogBubEx` copies back into its `ref`
        // argument.
        if(wnd is CxDialogWnd)
          {
          ((CxDialogWnd)wnd).ResultExtended = isRbHolidaysChecked;
          ((CxDialogWnd)wnd).Result = result;
          }
        if(wnd is CxWindow && anim != null) ((CxWindow)wnd).CloseAnimation((AnimationMode)anim);
        wnd.Close();
        return;
        }
      Popup pop = cntl._MyPopup();
      if(pop != null) pop.IsOpen = false;
      return;
      } // _QuitWnd


    /// <summary>
    /// vyvolani content jako dialogove okno v buble - podle nastaveni
    /// </summary>
    private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch("_showasdialogbub","Protokoluje rozhranni _ShowAsDialogBub","0");

    /// <summary>
    /// Shows the content inside a `CxBubble` in a borderless, transparent `CxDialogWnd` and returns
    /// its `Result`.
    /// </summary>
    public static object _ShowAsDialogBub (this FrameworkElement content,FrameworkElement owner,ParkingMode pmod = ParkingMode.None,QuitMode qmod = QuitMode.Modal,CxBubble.BubblePointerEnum point = CxBubble.BubblePointerEnum.PointerLocation)
      {
      // These `Trace` lines are written only when the `BooleanSwitch` `_showasdialogbub` is
      // enabled in configuration; its default of "0" leaves them off.
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#1");
      CxDialogWnd wnd = new CxDialogWnd();
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#2");
      CxBubble bub = new CxBubble();
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#3");
      bub.Content = content;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#4");
      bub.BubblePointer = point;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#5");
      // The bubble takes the content's background only when the content is a `Control`; otherwise
      // the bubble keeps its own.
      if(content is Control)
        {
        bub.Background = ((Control)content).Background;
        }
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#6");
      wnd.Content = bub;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#7");
      wnd.ParkingMode = pmod;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#8");
      wnd.QuitMode = qmod;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#9");

      wnd.WindowStyle = WindowStyle.None;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#10");
      wnd.AllowsTransparency = true;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#12");
      wnd.Background = Brushes.Transparent;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#13");
      // `OnCheckParking` runs when the window content is first rendered, so the bubble can place
      // itself. It is unhooked after `Show` returns.
      wnd.ContentRendered += bub.OnCheckParking;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#14");
      // Each step is checked for null, because there may be no application, main window,
      // presentation source or composition target yet.
      if(Application.Current != null && Application.Current.MainWindow != null)
        {
        PresentationSource src = PresentationSource.FromVisual(Application.Current.MainWindow);
        if(src != null)
          {
          Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#15");
          if(src.CompositionTarget != null)
            {
            Matrix m = src.CompositionTarget.TransformToDevice;
            Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#16");
            // `M22` is the vertical device scale, so a value of 1.25 means 125% display scaling.
            // Only when scaling is above 100% is content whose type name contains
            // "MultiSelectList" forced to `ScreenCenter`, overriding `pmod`.
            if(m.M22 > 1.0)
              {
              Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#17");
              if(content != null)
                {
                Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#18");
                string tn = content.GetType().ToString();
                Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#19");
                if(tn.Contains("MultiSelectList"))
                  {
                  Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#20");
                  wnd.ParkingMode = ParkingMode.ScreenCenter;
                  }
                }
              }
            }
          }
        }
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#21");
      wnd.Show(owner);
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#22");
      // pokud se to nevyvola, tak se to "uvolni" pri uvolneni okna
      wnd.ContentRendered -= bub.OnCheckParking;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#23");
      wnd.Content = null; // odstraneni umozni pouziti znovu
      bub.Content = null;
      Trace.WriteLineIf(ssIntf.Enabled,"_ShowAsDialogBub.#23");
      // This is the value that `_QuitMyWnd` stored when the dialog was closed.
      return wnd.Result;
      } // _ShowAsDialogBub
    /// <summary>
    /// navaze extra na navratove hodnoty
    /// </summary>
    
    public static object _ShowAsDialogBubEx (this FrameworkElement content,ref bool resultEx,FrameworkElement owner,ParkingMode pmod = ParkingMode.None,QuitMode qmod = QuitMode.Modal,CxBubble.BubblePointerEnum point = CxBubble.BubblePointerEnum.PointerLocation)
      {
      // Same setup as `_ShowAsDialogBub`, without tracing or the high-DPI override. `resultEx` is
      // changed only when `ResultExtended` is non-null; otherwise it keeps the caller's value.
      CxDialogWnd wnd = new CxDialogWnd();
      CxBubble bub = new CxBubble();
      bub.Content = content;
      bub.BubblePointer = point;
      if(content is Control)
        {
        bub.Background = ((Control)content).Background;
        }
      wnd.Content = bub;
      wnd.ParkingMode = pmod;
      wnd.QuitMode = qmod;
      
      wnd.WindowStyle = WindowStyle.None;
      wnd.AllowsTransparency = true;
      wnd.Background = Brushes.Transparent;
      wnd.ContentRendered += bub.OnCheckParking;
      wnd.Show(owner);
      // pokud se to nevyvola, tak se to "uvolni" pri uvolneni okna
      wnd.ContentRendered -= bub.OnCheckParking;
      wnd.Content = null; // odstraneni umozni pouziti znovu
      bub.Content = null;
      // extended
      if(wnd.ResultExtended != null) resultEx = (bool)wnd.ResultExtended;

      return wnd.Result;
      } // _ShowAsDialogBub

    /// <summary>
    /// vyvoleni jako picker - bez bubliny
    /// </summary>
    public static object _ShowAsDialogPicker (this FrameworkElement content,FrameworkElement owner,ParkingMode pmod = ParkingMode.TargetBottom,QuitMode qmod = QuitMode.ClickOut)
      {
      // Shows the content framed by a `CxPicker` instead of a bubble. By default it parks below
      // the owner and closes on a click outside.
      CxDialogWnd wnd = new CxDialogWnd();
      CxPicker pick = new CxPicker();
      // An enum picker is made exactly as wide as its owner.
      if(content is IoPicker_Enum) pick.Width = owner.ActualWidth;
      // pro kalendar vloz dokalendare text z ownera
      if(content is IoPicker_Calendar && owner is CxTextBox)
        {
        IoPicker_Calendar cal = content as IoPicker_Calendar;
        CxTextBox own = owner as CxTextBox;
        // The calendar opens on the owner text box's current `Value`.
        cal.Value = own.Value;
        }
      pick.Content = content;
      wnd.Content = pick;
      wnd.ParkingMode = pmod;
      wnd.QuitMode = qmod;
      
      wnd.WindowStyle = WindowStyle.None;
      wnd.AllowsTransparency = true;
      wnd.Background = Brushes.Transparent;
      wnd.Show(owner);
      wnd.Content = null; // odstraneni umozni pouziti znovu
      pick.Content = null;
      return wnd.Result;
      } // _ShowAsDialogBub

    public static object _ShowAsDialogWnd (this FrameworkElement owner,FrameworkElement content,Point XY,QuitMode qmod = QuitMode.Modal)
      {
      // Forwards with `ParkingMode.None`, because the internal overload applies `XY` only in that
      // mode.
      return owner._ShowAsDialogWnd(content,ParkingMode.None,qmod,XY);
      } // _ShowAsDialogWx
    public static object _ShowAsEmptyWnd (this FrameworkElement owner,FrameworkElement content,Point XY,QuitMode quitMode = QuitMode.Modal,AnimationMode animationMode = CxControls.AnimationMode.None,int animationTime = 500)
      {
      // Same forwarding as above, so `XY` takes effect.
      return owner._ShowAsEmptyWnd(content,ParkingMode.None,quitMode,animationMode,animationTime,XY);
      } // _ShowAsDialogWx
    /// <summary>
    /// vyvola message box jako bublinu - standardni
    /// </summary>
   

    public static object _ShowAsMessageBox (this FrameworkElement cntl,string caption,object content,IEnumerable<CxButton> buttons = null,ImageSource icon = null,ParkingMode pmod = ParkingMode.TargetBottom,QuitMode qmod = QuitMode.Modal,Point? XY = null)
      {
      // Builds a `CxMessageBox` and shows it with `BubblePointer` set to `None`, so the bubble
      // draws no pointer.
      CxMessageBox m = new CxMessageBox();
      m.Caption = caption;
      m.Body = content;
      m.Buttons = buttons;
      m.MessageIcon = icon;

      // vyvolani
      object res = _ShowAsDialogBub(m,cntl,pmod,qmod,CxBubble.BubblePointerEnum.None);
      // az po navratu uvolnit od contentu
      m.Body = null;
      // `Body` was cleared before this return, so the caller's content object no longer belongs to
      // the message box and can be placed elsewhere.
      return res;
      } // _ShowAsMessageBub

    public static object _ShowAsMessageBub (this FrameworkElement cntl,string caption,object content,IEnumerable<CxButton> buttons = null,ImageSource icon = null,ParkingMode pmod = ParkingMode.TargetBottom,QuitMode qmod = QuitMode.Modal)
      {
      // Same as `_ShowAsMessageBox`, but the bubble keeps the default `PointerLocation` pointer.
      CxMessageBox m = new CxMessageBox();
      m.Caption = caption;
      m.Body = content;
      m.Buttons = buttons;
      m.MessageIcon = icon;

      // vyvolani
      object res = _ShowAsDialogBub(m,cntl,pmod,qmod);
      // az po navratu uvolnit od contentu
      m.Body = null;
      return res;
      } // _ShowAsMessageBub


    /// <summary>
    /// rozsireno o vraceni extra stavu
    /// </summary>
    
    public static object _ShowAsMessageBubEx (this FrameworkElement cntl,ref bool resultEx,string caption,object content,IEnumerable<CxButton> buttons = null,ImageSource icon = null,ParkingMode pmod = ParkingMode.TargetBottom,QuitMode qmod = QuitMode.Modal)
      {
      // Routes through `_ShowAsDialogBubEx`, so a `ResultExtended` stored by `_QuitMyWnd` reaches
      // `resultEx`.
      CxMessageBox m = new CxMessageBox();
      m.Caption = caption;
      m.Body = content;
      m.Buttons = buttons;
      m.MessageIcon = icon;

      // vyvolani
      object res = _ShowAsDialogBubEx(m,ref resultEx,cntl,pmod,qmod);
      // az po navratu uvolnit od contentu
      m.Body = null;
      return res;
      } // _ShowAsMessageBub
    /// <summary>
    /// zobrazit jako vlastni okno
    /// </summary>
    internal static object _ShowAsDialogWnd (this FrameworkElement owner,FrameworkElement content,ParkingMode pmod = ParkingMode.None,QuitMode qmod = QuitMode.Modal,Point? XY = null)
      {
      // This dialog keeps the normal window frame.
      CxDialogWnd wnd = new CxDialogWnd();
      wnd.Content = content;
      wnd.ParkingMode = pmod;
      wnd.QuitMode = qmod;
      // `XY` is first rescaled by `Monitor.PointToScaledPoint`. It then sets `Left` and `Top` only
      // when no parking mode is chosen.
      if(XY != null) XY = Monitor.PointToScaledPoint(((Point)XY));
      if(pmod == ParkingMode.None && XY != null)
        {
        wnd.Left = ((Point)XY).X;
        wnd.Top = ((Point)XY).Y;
        }
      wnd.Show(owner);
      return wnd.Result;
      } // _ShowAsDialogWnd
    /// <summary>
    /// zobrazit jako vlastni okno bez okenka a kolem se da kliknout pro zruseni
    /// </summary>
    internal static object _ShowAsEmptyWnd (this FrameworkElement owner,FrameworkElement content,ParkingMode pmod = ParkingMode.None,QuitMode qmod = QuitMode.Modal,AnimationMode anim = AnimationMode.None,int anitime = 500,Point? XY = null)
      {
      // Borderless, transparent window whose opening animation comes from `anim` and `anitime`.
      CxDialogWnd wnd = new CxDialogWnd();
      wnd.Content = content;
      wnd.ParkingMode = pmod;
      wnd.QuitMode = qmod;

      wnd.WindowStyle = WindowStyle.None;
      wnd.AllowsTransparency = true;
      wnd.Background = Brushes.Transparent;
      wnd.AnimationMode = anim;
      wnd.AnimationTime = anitime;
      if(XY != null) XY = Monitor.PointToScaledPoint(((Point)XY));
      if(pmod == ParkingMode.None && XY != null)
        {
        // `Manual` start-up location makes the window use the `Left` and `Top` set below.
        wnd.WindowStartupLocation = WindowStartupLocation.Manual;
        wnd.Left = ((Point)XY).X;
        wnd.Top = ((Point)XY).Y;
        }
      wnd.Show(owner);
      wnd.Content = null; // odstraneni umozni pouziti znovu
      return wnd.Result;
      } // _ShowAsDialogWnd
    /// <summary>
    /// Forces the image to `Bgra32` and copies its pixels into an array, 4 bytes per pixel. Pixels
    /// that exactly equal `from`, alpha included, become `to`. The result is a new
    /// `WriteableBitmap` with the source DPI, and the input image is not changed.
    /// </summary>
    public static ImageSource ConvertPbgra32Color (BitmapSource img,Color from,Color to)
      {
      if(img.Format != PixelFormats.Bgra32)
        img = new FormatConvertedBitmap(img,PixelFormats.Bgra32,null,0);
      int w = img.PixelWidth;
      int h = img.PixelHeight;
      // d vypocet 
      int stride = img.PixelWidth * 4;
      byte[] pixelData = new byte[h * stride];
      img.CopyPixels(pixelData,stride,0);
      for(int ii = 0;ii < img.PixelWidth;ii++)
        {
        for(int jj = 0;jj < img.PixelHeight;jj++)
          {
          // Pixel bytes are stored in the order B, G, R, A. For an image 3 pixels wide, the stride
          // is 12, so pixel (x 2, y 1) starts at 1*12 + 2*4 = 20.
          int i = jj * stride + ii * 4;
          byte b = pixelData[i + 0];
          byte g = pixelData[i + 1];
          byte r = pixelData[i + 2];
          byte a = pixelData[i + 3];

          if(Color.FromArgb(a,r,g,b) == from)
            {
            pixelData[i] = to.B;
            pixelData[i + 1] = to.G;
            pixelData[i + 2] = to.R;
            pixelData[i + 3] = to.A;
            }
          }
        }
      // z dat udelat dalsi
      WriteableBitmap nimg = new WriteableBitmap(
        img.PixelWidth,
        img.PixelHeight,
        img.DpiX,
        img.DpiY,
        PixelFormats.Bgra32,
        null);
      nimg.WritePixels(new Int32Rect(0,0,img.PixelWidth,img.PixelHeight),pixelData,stride,0);
      return nimg;
      }
    /// <summary>
    /// Same copy-and-rewrite steps as `ConvertPbgra32Color`, with a different rule for which pixels
    /// are replaced.
    /// </summary>
    public static ImageSource ConvertPbgra32ColorTest (BitmapSource img,Color from,Color to)
      {
      if(img.Format != PixelFormats.Bgra32)
        img = new FormatConvertedBitmap(img,PixelFormats.Bgra32,null,0);
      int w = img.PixelWidth;
      int h = img.PixelHeight;
      // d vypocet 
      int stride = img.PixelWidth * 4;
      byte[] pixelData = new byte[h * stride];
      img.CopyPixels(pixelData,stride,0);
      for(int ii = 0;ii < img.PixelWidth;ii++)
        {
        for(int jj = 0;jj < img.PixelHeight;jj++)
          {
          int i = jj * stride + ii * 4;
          byte b = pixelData[i + 0];
          byte g = pixelData[i + 1];
          byte r = pixelData[i + 2];
          byte a = pixelData[i + 3];
          int df = 100;
          // Recolours pixels that differ from `from` but whose R, G and B are each at least
          // `from`'s channel minus 100. Alpha is not checked against a threshold, and exact `from`
          // pixels are left alone. For example, with `from` R 200, G 50, B 50 the limits are 100,
          // -50 and -50, so every other pixel with R of 100 or more is replaced.
          if(Color.FromArgb(a,r,g,b) != from && r >= (from.R - df) && g >= (from.G - df) && b >= (from.B - df))
            {
            pixelData[i + 0] = to.B;
            pixelData[i + 1] = to.G;
            pixelData[i + 2] = to.R;
            pixelData[i + 3] = to.A;
            }
          }
        }
      // z dat udelat dalsi
      WriteableBitmap nimg = new WriteableBitmap(
        img.PixelWidth,
        img.PixelHeight,
        img.DpiX,
        img.DpiY,
        PixelFormats.Bgra32,
        null);
      nimg.WritePixels(new Int32Rect(0,0,img.PixelWidth,img.PixelHeight),pixelData,stride,0);
      return nimg;
      }
    public static BitmapSource ImageSourceFromEmbededRes (string file,Type type = null)
      {
      // Without a type, this assembly and the `CxControls` namespace are used. For example, file
      // "a.png" is looked up as "CxControls.a.png".
      if(type == null) type = typeof(_Extensions);
      Assembly assm = Assembly.GetAssembly(type);
      file = type.Namespace + "." + file;

      return ImageSourceFromEmbededRes(file,assm);
      } // ImageSourceFromEmbededRes
    public static BitmapSource ImageSourceFromEmbededRes (string file,Assembly asm)
      {
      // Decodes the resource stream as PNG and keeps only its first frame. Freezing makes the
      // bitmap read-only and usable from other threads.
      BitmapFrame img = new PngBitmapDecoder(asm.GetManifestResourceStream(file),BitmapCreateOptions.PreservePixelFormat,BitmapCacheOption.Default).Frames[0];
      img.Freeze();
      return img;
      } // ImageSourceFromEmbededRes

    /// <summary>
    /// monitor na kterem je prvek prvek
    /// </summary>
    public static Monitor MyMonitor (this FrameworkElement elm)
      {
      return Monitor.FindMyMonitor(elm);
      } // MyMonitor

    /// <summary>
    /// prepocet bodu pro monitor
    /// </summary>
    public static Point PointFromMonitor (this FrameworkElement elm,Point xy)
      {
      // Turns a point relative to the element's monitor into element coordinates. With the monitor
      // at `Left` 1920, `Top` 0, the point (100, 50) becomes screen (2020, 50) before
      // `PointFromScreen`.
      Monitor m = elm.MyMonitor();
      // prvne udelej monitor
      xy = new Point(xy.X + m.Bounds.Left,xy.Y + m.Bounds.Top);
      xy = elm.PointFromScreen(xy);
      return xy;
      } // MyMonitor
    public static Point PointScreenFromMonitor (this Monitor m,Point xy)
      {
      // prvne udelej monitor
      xy = new Point(xy.X + m.Bounds.Left,xy.Y + m.Bounds.Top);
      // Adds the monitor's top-left offset; `PointScreenToMonitor` subtracts the same offset.
      return xy;
      } // MyMonitor
    public static Point PointScreenToMonitor (this Monitor m,Point xy)
      {
      // prvne udelej monitor
      xy = new Point(xy.X - m.Bounds.Left,xy.Y - m.Bounds.Top);
      return xy;
      } // MyMonitor
    public static Point PointToMonitor (this FrameworkElement elm,Point xy)
      {
      // Goes element → screen → monitor-relative, the reverse of `PointFromMonitor`.
      Monitor m = elm.MyMonitor();
      // prvne udelej absolutni
      xy = elm.PointToScreen(xy);
      // prvne udelej monitor
      xy = new Point(xy.X - m.Bounds.Left,xy.Y - m.Bounds.Top);
      return xy;
      } // MyMonitor
    public static Point PointToScreenScaled (this FrameworkElement elm,Point xy)
      {
      // Divides screen coordinates by `Monitor.Scale`. With a scale of 1.5, screen (300, 150)
      // becomes (200, 100).
      Size s = Monitor.Scale;
      // prvne udelej absolutni
      xy = elm.PointToScreen(xy);
      // scalni
      xy = new Point(xy.X / s.Width,xy.Y / s.Height);
      return xy;
      } // MyMonitor
    public static SolidColorBrush ToSolidBrush (this string color,double opacity = 1.0)
      {
      // Null or empty text gives a transparent brush. Any other string must be a form
      // `ColorConverter` can parse, such as "Red" or "#FF0000", or the parse throws.
      if(color == null) color = "";
      Color c;
      if(color == "") c = Colors.Transparent;
      else c = (Color)ColorConverter.ConvertFromString(color);
      SolidColorBrush b = new SolidColorBrush(c);
      // Opacity is set on the brush and the colour's alpha is left as is. The brush is frozen, so
      // it cannot be changed afterwards.
      b.Opacity = opacity;
      b.Freeze();
      return b;
      }
    public static Color ToSolidColor (this string color,double opacity = 1.0)
      {
      if(color == null) color = "";
      Color c;
      if(color == "") c = Colors.Transparent;
      else c = (Color)ColorConverter.ConvertFromString(color);
      // Here opacity scales the alpha channel instead. For example, "#FF0000" with 0.5 gives A =
      // 255 * 0.5 = 127.5, truncated to 127.
      c.A = (byte)(c.A * opacity);
      return c;
      }

    public static Pen ToSolidPen (string color,double width = 1.0)
      {
      // The string goes straight to `ColorConverter`, without the null or empty handling of the
      // two methods above. Freezing the pen also freezes the brush it holds.
      Pen b = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString(color)),width);
      b.Freeze();
      return b;
      }
    }
  }

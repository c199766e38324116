// CxControls CxPopup.cs
//
// Prerequisites:
//
//  Std. prerequisites to be Control (StyleKeyNotNeeded, DefaultStyleKey).
//
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace CxControls
{
	// This class places content into a popup with closing abilities.
	// Quit mode and close timer can be set for a popup. Closing timer can hide your content automatically if needed.
	public class CxPopup : System.Windows.Controls.Primitives.Popup
	{
		// Close timer - if setup upon zero, there is adding at least hiding after period
		[Category("Closing Mode")]
		public static readonly DependencyProperty CloseTimerProperty = DependencyProperty.Register("CloseTimer", typeof(TimeSpan), typeof(CxPopup),
				new FrameworkPropertyMetadata(new TimeSpan(), FrameworkPropertyMetadataOptions.None, OnCloseTimerChanged));


		// Popup mode - how to leave and close popup - eithe parent specific (like button), or popup specific
		public static readonly DependencyProperty PopupModeProperty = DependencyProperty.Register("PopupMode", typeof(QuitMode), typeof(CxPopup),
				new FrameworkPropertyMetadata(QuitMode.Modal, FrameworkPropertyMetadataOptions.None, OnPopupModeChanged));


		// Tracing
		static private BooleanSwitch ssIntf = new BooleanSwitch(typeof(CxPopup).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(CxPopup).ToString(), "1");


		// Owner element of the popup
		public FrameworkElement Owner { get; private set; }


		// Timer for closing feature
		private DispatcherTimer _timer;


		// Check type of content - add to UIElement if isn't - else add to content.
		public virtual object Content
		{
			get
			{
				return this.Child;
			}

			set
			{
				if (value == null)
				{
					(this.Child as Grid)?.Children.Clear();
					this.Child = null;
					return;
				}

				var ncont = new Grid();
				ncont.Children.Add(value as UIElement ?? new ContentPresenter() { Content = value });
				this.Child = ncont;
			}
		}


		// Close timer - closing while timer elapses
		public TimeSpan CloseTimer
		{
			get
			{
				return (TimeSpan)GetValue(CloseTimerProperty);
			}

			set
			{
				SetValue(CloseTimerProperty, value);
			}
		}


		// Quit popup mode - define how to leave and close window - eithe parent specific (like button), or popup specific
		[Category("PopupMode")]
		public QuitMode PopupMode
		{
			get
			{
				return (QuitMode)GetValue(PopupModeProperty);
			}

			set
			{
				SetValue(PopupModeProperty, value);
			}
		}


		// Top parent element the popup is linked to
		public FrameworkElement TopParent { get; private set; }


		// Change event - CloseTimer
		private static void OnCloseTimerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CxPopup dlg = (CxPopup)d;

			if (dlg._timer == null)
			{
				dlg._timer = new DispatcherTimer(DispatcherPriority.Background);
				dlg._timer.Tick += dlg.OnCloseTimer;
			}

			var val = (TimeSpan)e.NewValue;

			if (val.TotalMilliseconds <= 0)
			{
				dlg._timer.Stop();
				return;
			}

			dlg._timer.Interval = val;
			dlg._timer.Start();
			return;
		}


		// Change event - PopupMode
		private static void OnPopupModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CxPopup popup = (CxPopup)d;
		}


		// Close on timer elapse - set isopen to false
		private void OnCloseTimer(object sender, EventArgs e)
		{
			_timer?.Stop();
			this.IsOpen = false;
		}


		// Restart the close timer each time the popup opens
		protected override void OnOpened(EventArgs e)
		{
			base.OnOpened(e);

			if (_timer != null && CloseTimer.TotalMilliseconds > 0)
			{
				_timer.Start();
			}
		}


		// Show popup dialog
		static public void Show(FrameworkElement owner, Object content = null, PlacementMode pmod = PlacementMode.Top, QuitMode? qmod = QuitMode.ClickOut)
		{
			CxPopup dlg = new CxPopup() { AllowsTransparency = true, PlacementTarget = owner, Placement = pmod };
			dlg.ShowAndWaitForQuit(owner, qmod, content);
		}


		// Show bubble information content
		static public void ShowBubble(FrameworkElement owner, Object content = null, PlacementMode pmod = PlacementMode.Top, QuitMode? qmod = QuitMode.ClickOut)
		{
			CxBubble bubb = new CxBubble();
			CxPopup dlg = new CxPopup() { AllowsTransparency = true, PlacementTarget = owner, Placement = pmod };

			if (content != null)
			{
				bubb.Content = content;
			}

			dlg.Opened += bubb.OnCheckParking;
			dlg.ShowAndWaitForQuit(owner, qmod, bubb);

			if (content != null)
			{
				bubb.Content = null;
			}
		}


		// Show info popup
		static public void ShowInfo(FrameworkElement owner, Object content = null, PlacementMode pmod = PlacementMode.Top, QuitMode? qmod = QuitMode.ClickOut)
		{
			ShowBubble(owner, content, pmod, qmod);
		}


		// Close popup window
		public void ClosePopup()
		{
			IsOpen = false;
		}


		// Show and wait until quit
		public void ShowAndWaitForQuit(FrameworkElement owner, QuitMode? closing = QuitMode.Modal, Object content = null)
		{
			Owner = owner;

			if (closing != null)
			{
				PopupMode = (QuitMode)closing;
			}

			this.Content = content;
			this.IsOpen = true;

			// find parent for popup link
			FrameworkElement par = owner;
			FrameworkElement last;

			while (true)
			{
				last = par;

				if (last is Window || last is Popup)
				{
					break;
				}

				par = LogicalTreeHelper.GetParent(last) as FrameworkElement;

				if (par == null)
				{
					break;
				}
			}

			if (par == null)
			{
				par = last;
			}

			// relink popup content - add event handlers
			TopParent = par;
			par.PreviewKeyDown += this.OutsidePreviewKey;
			par.PreviewMouseDown += this.OutsidePreviewMouse;
			par.PreviewMouseWheel += this.OutsidePreviewMouse;
			this.PreviewKeyDown += this.InsidePreviewKey;
			this.PreviewMouseDown += this.InsidePreviewMouse;

			// disable all controls
			bool wenabled = par.IsEnabled;

			if (PopupMode == QuitMode.Modal || PopupMode == QuitMode.ClickIn)
			{
				par.IsEnabled = false;
			}

			// closing event revolver
			while (true)
			{
				if (Dispatcher.HasShutdownStarted || Dispatcher.HasShutdownFinished)
				{
					break;
				}

				Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

				if (!IsOpen)
				{
					break;
				}

				System.Threading.Thread.Sleep(20);
			}

			_timer?.Stop();

			// controls restore
			if (wenabled)
			{
				par.IsEnabled = true;
			}

			// event handlers removal
			this.PreviewKeyDown -= this.InsidePreviewKey;
			this.PreviewMouseDown -= this.InsidePreviewMouse;
			par.PreviewMouseWheel -= this.OutsidePreviewMouse;
			par.PreviewKeyDown -= this.OutsidePreviewKey;
			par.PreviewMouseDown -= this.OutsidePreviewMouse;

			// last cleaning
			this.Content = null;
		}


		// Control key press event
		private void InsidePreviewKey(object sender, KeyEventArgs e)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{3}]|+InsidePreviewKey|{0}|key: {1}|handled: {2}", DateTime.Now.ToString("o"), e.Key.ToString(), e.Handled.ToString(), ssIntf.DisplayName));

			if (e.Key == Key.Escape && (PopupMode & QuitMode.Escape) == QuitMode.Escape)
			{
				this.IsOpen = false;
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{3}]|-InsidePreviewKey|{0}|key: {1}|handled: {2}", DateTime.Now.ToString("o"), e.Key.ToString(), e.Handled.ToString(), ssIntf.DisplayName));
		}


		// Control mouse press event
		private void InsidePreviewMouse(object sender, MouseEventArgs e)
		{
			if ((PopupMode & QuitMode.ClickIn) == QuitMode.ClickIn)
			{
				this.IsOpen = false;
			}
		}


		// Mouse cancel on outside event
		private void MouseCancel(object sender, MouseEventArgs e)
		{
			IsOpen = false;
		}


		// Control key press event
		private void OutsidePreviewKey(object sender, KeyEventArgs e)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{3}]|+OutsidePreviewKey|{0}|key: {1}|handled: {2}", DateTime.Now.ToString("o"), e.Key.ToString(), e.Handled.ToString(), ssIntf.DisplayName));

			if (e.Key == Key.Escape && (PopupMode & QuitMode.Escape) == QuitMode.Escape)
			{
				this.IsOpen = false;
			}

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{3}]|-OutsidePreviewKey|{0}|key: {1}|handled: {2}", DateTime.Now.ToString("o"), e.Key.ToString(), e.Handled.ToString(), ssIntf.DisplayName));
		}


		// Control mouse press event
		private void OutsidePreviewMouse(object sender, MouseEventArgs e)
		{
			if ((PopupMode & QuitMode.ClickOut) == QuitMode.ClickOut)
			{
				this.IsOpen = false;
			}
		}
	}
}

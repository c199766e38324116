/*
 * Provides a base content control that has a read-only `IsReady` dependency property. Any change
 * to that property raises a bubbling `IsReady` routed event, so windows or other ancestors can
 * react to it. Only code in the same assembly can set the property.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CxControls
  {
  /// <summary>
  /// výchozí obsah
  /// </summary>
  [Designer("System.Windows.Forms.Design.ParentControlDesigner, System.Design",typeof(System.ComponentModel.Design.IDesigner))]
  public class CxContent:UserControl
    {
    /// <summary>
    /// okno reaguje na to
    ///   
    /// </summary>
    public static readonly RoutedEvent IsReadyEvent = EventManager.RegisterRoutedEvent("IsReady",
      RoutingStrategy.Bubble,typeof(RoutedEventHandler),typeof(CxContent));

    /// <summary>
    /// Wraps the routed event registered as "IsReady", so handlers added here go through
    /// `AddHandler` on `IsReadyEvent`. Because the event bubbles, ancestors can listen to it as
    /// well.
    /// </summary>
    public event RoutedEventHandler IsReadyChanged
      {
      add { AddHandler(IsReadyEvent,value); }
      remove { RemoveHandler(IsReadyEvent,value); }
      }
    /// <summary>
    /// vestaveno, kdyz je nastaven sablonou
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsReady
      {
      get { return (bool)GetValue(IsReadyProperty); }
      // Internal setter, so outside the assembly the value stays at the metadata default of false.
      internal set { SetValue(IsReadyProperty,value); }
      }
    /// <summary>
    /// Registered after `IsReadyEvent`, and static fields initialise in text order, so the event
    /// already exists when this callback first fires.
    /// </summary>
    public static readonly DependencyProperty IsReadyProperty = DependencyProperty.Register("IsReady",typeof(bool),typeof(CxContent),new FrameworkPropertyMetadata(false,FrameworkPropertyMetadataOptions.None,new PropertyChangedCallback(OnIsReadyChanged)));
    private static void OnIsReadyChanged (DependencyObject d,DependencyPropertyChangedEventArgs e)
      {
      CxContent c = (CxContent)d;
      // Raises `IsReadyChangedEventArgs` with the new value cast to bool. The event carries the
      // new state, not only the fact that it changed.
      if(e.OldValue != e.NewValue) c.RaiseEvent(new IsReadyChangedEventArgs(IsReadyEvent,(bool)e.NewValue));
      } // OnIsReadyChanged

    public CxContent ()
      {
      } // CxContent

    }
  }

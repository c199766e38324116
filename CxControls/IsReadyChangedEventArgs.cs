/*
 * Routed event arguments that carry the new `IsReady` state.
 */
using System.Windows;

namespace CxControls
  {
  public class IsReadyChangedEventArgs:RoutedEventArgs
    {
    public IsReadyChangedEventArgs (RoutedEvent id,bool ready):base(id)
      {
      IsReady = ready;
      }
    public bool IsReady { set; get; }
    } // IsReadyChangedEventArgs
  }

/*
 * Shows the booking main window and returns its Win32 handle so the host application can embed or
 * track it. The existing instance is reused whenever MainWindow.RecycleMainWindow allows it. On
 * first load outside developer mode, a splash screen covers the opening. A finally block closes
 * the splash even if showing the window throws.
 */
using System;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Drawing.Imaging;
using System.Windows;
using System.Configuration;
using System.Windows.Interop;
using System.Diagnostics;

namespace EBooking
{
    public static class MainWindowFactory
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch( typeof( MainWindowFactory ).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof( MainWindowFactory ).ToString(), "1" );

        /// <summary>
        /// <para>Vytvoří hlavní okno a zobrazí ho.</para>
        /// </summary>
        /// <param name="model">Model hlavního okna, nastaví se jako jeho DataContext.</param>
        /// <param name="applicationLoaded">pokud false, zobrazí se během otevírání úvodní obrazovka</param>
        /// <returns>Handle zobrazeného hlavního okna.</returns>
        public static IntPtr G2Open( MainWindowModel model, bool applicationLoaded )
        {
            Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|+G2Open|{1}|applicationLoaded:{2}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ), applicationLoaded ) );
            var mainWindowHandle = IntPtr.Zero;

            SplashScreen ss;
            // The splash appears only when the application is not yet loaded and the DeveloperMode
            // app setting is missing or blank; any non-blank value, even "false", suppresses it.
            if ( !applicationLoaded && String.IsNullOrWhiteSpace( ConfigurationManager.AppSettings[ "DeveloperMode" ] ) )
            {
                ss = new SplashScreen( Assembly.GetExecutingAssembly(), "splashscreen.png" );
                ss.Show( autoClose: false, topMost: true );
                applicationLoaded = true;
            }
            else
            {
                ss = null;
            }
            try
            {
                MainWindow window;
                if ( MainWindow.RecycleMainWindow() )
                {
                    Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|G2Open - use MainWindow.Instance|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                    window = MainWindow.Instance;
                }
                else
                {
                    Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|G2Open - use new MainWindow|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                    window = new MainWindow();
                }
                // Modeless UIElement : Using Keyboard Inside Child Forms
                ElementHost.EnableModelessKeyboardInterop( window );

                // The previous model is captured before the new one is assigned and disposed only
                // afterwards, so the window's bindings move to the new model before the old one is
                // torn down; a model that is not IDisposable is simply dropped.
                IDisposable oldModel = window.DataContext as IDisposable;
                window.DataContext = model;
                if ( oldModel != null )
                {
                    Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|G2Open - MainWindow oldModel is not null|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                    oldModel.Dispose();
                }
                else
                    Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|G2Open - MainWindow oldModel is null|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|G2Open - mainWindow.Show - before|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                window.Show();
                // The handle is read after Show, because WindowInteropHelper.Handle stays
                // IntPtr.Zero until the native window exists.
                mainWindowHandle = new WindowInteropHelper( window ).Handle;
                Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|G2Open - mainWindow.Show - after|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
            }
            finally
            {
                // Runs on both success and exception, so a topmost splash shown with autoClose off
                // is never left on screen.
                if ( ss != null )
                    ss.Close( TimeSpan.FromTicks( 300 ) );
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-G2Open|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), mainWindowHandle));
            return mainWindowHandle;
        }

    }
}

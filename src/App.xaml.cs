/*
 * Starts the WPF application by setting MainWindow.xaml as the startup window, then running the
 * message loop.
 */
using System;
using System.Windows;

namespace Head
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public class App : Application
  {
    public void InitializeComponent()
    {
      this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
    }

    [System.STAThreadAttribute()]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public static void Main()
    {
      App app = new App();
      // Must come before Run, which opens the StartupUri window.
      app.InitializeComponent();
      app.Run();
    }
  }  
}

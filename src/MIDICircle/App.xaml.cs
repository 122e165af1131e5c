using System.Windows;

namespace MIDICircle {
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application {
    }
}

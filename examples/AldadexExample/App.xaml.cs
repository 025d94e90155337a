using System.Windows;

namespace AldadexExample
{
    public partial class App : Application
    {
    }
}

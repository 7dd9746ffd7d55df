using System.Windows;

namespace HandPunchAdmin
{
    public partial class App : Application
    {
    }
}

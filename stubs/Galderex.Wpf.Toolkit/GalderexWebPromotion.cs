// Stand-in for the maker's promotion control, an ad service that is not rebuilt: it shows the
// default promotion and fetches nothing.
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Galderex.Wpf.Toolkit.Controls
{
    public class GalderexWebPromotion : ContentControl
    {
        public string DefaultPromo { get; set; }

        public Task StartAsync()
        {
            Content = DefaultPromo;
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            return Task.CompletedTask;
        }
    }
}

/*
 * Contract for one unrestrictor: enabled and link-or-host checks, plus Go, which returns an int.
 */
namespace Megaget
{
    public abstract class IUnrestrictor
    {
        public abstract bool IsEnabled();
        public abstract bool IsValidFor(string LinkOrHost);
        public abstract int Go(Downloader manager, WebClientEx wc);      
    }
}

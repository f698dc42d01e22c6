
/*
 * Wraps a hostname string in an observable property for binding; a null name becomes empty, and
 * ToString returns the hostname.
 */
namespace Talratix
{
    class DdeHostnameHolder : BaseObservable
    {
        string hostname;
        public string Hostname
        {
            get
            {
                return hostname;
            }
            set
            {
                hostname = value;
                OnPropertyChanged("Hostname");
            }
        }

        public DdeHostnameHolder(string hname = null)
        {
            hostname = hname ?? "";
        }

        public override string ToString()
        {
            return Hostname;
        }
    }
}

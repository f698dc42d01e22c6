/*
 * Base for objects that raise INotifyPropertyChanged, either for one property or for all of them
 * at once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Talratix
{
	abstract class BaseObservable : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public void OnAllPropertiesChanged()
		{
			// An empty property name tells listeners that every property may have changed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
		}
	}
}

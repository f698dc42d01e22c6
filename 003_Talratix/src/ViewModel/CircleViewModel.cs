/*
 * Wraps one circle member for a list, with its icon, a public display name built from full name
 * and email, and a selectable flag.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
	internal class CircleViewModel : BaseViewModel
	{
		bool isSelected = false;
		internal CircleUser User;

		public string IconUrl { get => User.User.IconURI; }
		public string Name { get => Util.GetPublicUserDisplayName(User.User.FullName,User.Email); }
		public bool IsSelected { get => isSelected; set { isSelected = value; OnPropertyChanged("IsSelected"); } }

		public CircleViewModel(CircleUser user)
		{
			User = user;
		}
	}
}

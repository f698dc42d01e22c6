/*
 * Lets the user edit the server host URI, prefilled with ClientDefaults.InitialCentralUri. Save
 * persists the entry, updates ClientDefaults, starts MainActivity in a new task, and then closes
 * this screen.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Talratix.Droid.Activities;

namespace Talratix.Droid.Fragments.Login
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTask)]		
	class SetHostUriActivity : Activity
	{
		public const string HostName = "hostName";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// The layout and the save handler are set up only on first creation, not when the
			// activity is restored from saved state.
			if (savedInstanceState == null)
			{
				SetContentView(Resource.Layout.activity_set_host_uri);

				EditText hostUri = FindViewById<EditText>(Resource.Id.editTextHostUri);
				Button saveButton = FindViewById<Button>(Resource.Id.buttonSave);

				hostUri.Text = ClientDefaults.InitialCentralUri;

				saveButton.Click += async (sender, args) =>
				{
					await AppContext.SaveDebugHostUriAsync(hostUri.Text);
					ClientDefaults.InitialCentralUri = hostUri.Text;

				    var intent = new Intent(this, typeof(MainActivity));
				    intent.AddFlags(ActivityFlags.NewTask);
				    StartActivity(intent);

				    Finish();
				};
			}
        }
	}
}

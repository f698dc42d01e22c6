/*
 * Shows three pairing-instruction steps for a connectivity controller, picked by a protocol id
 * passed through the fragment arguments. NewInstance stores the id in a Bundle, OnCreate reads it
 * back, and OnCreateView fills the three text views only when the id matches the single protocol
 * handled here. For any other id the layout's own text is left in place.
 */
using System;
using Android.OS;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.Home
{
    internal class ConnectivityControllerInstructionsFragment : BaseFragment
    {
        public const string TAG = nameof(ConnectivityControllerInstructionsFragment);

        /// <summary>
        /// Bundle key shared by NewInstance and OnCreate; both must use this same string or the id
        /// reads back as null.
        /// </summary>
        private const string ProtocolIdKey = "protocolId";

        private string _protocolId;

        public static ConnectivityControllerInstructionsFragment NewInstance(string protocolId)
        {
            var args = new Bundle();
            args.PutString(ProtocolIdKey, protocolId);
            return new ConnectivityControllerInstructionsFragment
            {
                Arguments = args
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Arguments are kept by the fragment manager when it recreates the fragment, so the id
            // survives a restore as well as first creation.
            _protocolId = Arguments.GetString(ProtocolIdKey);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            Android.Views.View view = inflater.Inflate(Resource.Layout.fragment_connectivity_controller_instructions, container, false);

            TextView step1 = view.FindViewById<TextView>(Resource.Id.pairingInstruction1);
            TextView step2 = view.FindViewById<TextView>(Resource.Id.pairingInstruction2);
            TextView step3 = view.FindViewById<TextView>(Resource.Id.pairingInstruction3);

            // Ordinal string comparison: a null or any other id skips the block and leaves the
            // three views as inflated.
            if (_protocolId == "com.dalvadex.hue")
            {
                step1.Text = I18N.String(I18N.McdHueInstruction1);
                step2.Text = I18N.String(I18N.McdHueInstruction2);
                step3.Text = I18N.String(I18N.McdHueInstruction3);
            }

            return view;
        }
    }
}

/*
 * Shows onboarding messages one at a time as an indefinite snackbar on the registered activity,
 * after asking the controller whether the key still needs showing. Register must supply the
 * activity and context first; until then DisplayMessage returns without doing anything. The
 * snackbar's button hides it and opens the full content in a dialog. Once shown, the key is marked
 * as seen in the background, and controller errors are logged.
 */
using System;
using System.Threading.Tasks;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.Cloud;
using Talratix.Droid;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.Droid.NewUserMessages;

namespace Talratix
{
	class NumService
	{
		/// <summary>
		/// True from the moment a snackbar is built until HideMessage clears it.
		/// </summary>
		public static bool HasDisplayedMessage => _bar != null;

		static Snackbar _bar;
		static ICoordinatorBasedActivity _activity;
		static Android.Content.Context _context;

		public static void Handle(NewUserMessage.Key messageKey, object data = null) => 
			HandleAsync(messageKey, data).FireAndForget();

		static async Task HandleAsync(NewUserMessage.Key messageKey, object data)
		{
			if (await AppContext.NumController.NeedsToShowAsync(messageKey, data,
				(errorArgs) =>
				{
					Util.LogEx(errorArgs.Ex);
					return true;
				},
				AppContext.LogoutToken))
			{
				NewUserMessage.MessageContent messageContent = NewUserMessage.GetMessageContent(messageKey);
				if (messageContent == null)
				{
					DebugAlert.Fail($"GetMessagetContent failed for key {messageKey}");
				}
				DisplayMessage(messageKey, messageContent);
			}
		}

		public static void DisplayMessage(NewUserMessage.Key key, NewUserMessage.MessageContent content)
		{
			// A message arriving while another is shown is dropped, not queued, and is not marked
			// as seen.
			if (HasDisplayedMessage)
			{
				return;
			}

			if (_activity == null)
			{
				return;
			}

			var text = content.HasMobileText ?
				content.MobileText :
				content.Text;

			_bar = BaseFragment.BuildSnackbar(
				_activity.GetBaseLayout(),
				text,
				Snackbar.LengthIndefinite,
				I18N.String(I18N.NumMoreButton),
				new NewUserMessageClickListener(() =>
				{
					// A click that comes after HideMessage has already cleared the bar does
					// nothing.
					if (_bar == null)
					{
						return;
					}

					HideMessage();
					ShowInDialog(content);
				}),
				2);

			_bar.Show();
			// Runs only after Show, so a key is marked as seen only once its message has actually
			// been displayed.
			AppContext.NumController.MarkAsSeenAsync(
				key,
				(errorArgs) =>
				{
					Util.LogEx(errorArgs.Ex);
					return true;
				},
				AppContext.LogoutToken).FireAndForget();
		}

		public static void HideMessage()
		{
			if (_bar == null)
			{
				return;
			}

			_bar.Dismiss();
			_bar = null;
		}

		public static void Register(
			Android.Content.Context context,
			ICoordinatorBasedActivity activity)
		{
			_activity = activity;
			_context = context;
		}
		/// <summary>
		/// Leaves any current bar in place, so HasDisplayedMessage stays true until HideMessage
		/// runs.
		/// </summary>
		public static void Deregister()
		{
			_activity = null;
			_context = null;
		}

		static void ShowInDialog(NewUserMessage.MessageContent content)
		{
			NewUserMessageDialog.Show(_context, content);
		}

		/// <summary>
		/// Wraps a managed delegate in a Java object so Android can call it as a click listener.
		/// </summary>
		internal class NewUserMessageClickListener : Java.Lang.Object, View.IOnClickListener
		{
			readonly Action _onClickHandler;

			public NewUserMessageClickListener(Action a)
			{
				_onClickHandler = a;
			}

			public void OnClick(View v)
			{
				_onClickHandler();
			}
		}
	}
}

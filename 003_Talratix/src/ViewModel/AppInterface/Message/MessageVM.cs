/*
 * View model for a mapped message element of one of three kinds: an incoming Android notification,
 * an outgoing email or an outgoing SMS. Fields for each kind are reached by casting the element's
 * message properties with as. For a kind that does not match, the text getters return an empty
 * string and the setters do nothing. Email and SMS recipients are MessageTarget entries matched by
 * username against the list given to SetMessageTargets, which must be called before those target
 * getters are read for their kinds.
 */
using System;
using System.Collections.Generic;
using Talratix.Model;
using static Talratix.Model.MapperMessageProperties;
using JetBrains.Annotations;
using System.Linq;

namespace Talratix.ViewModel.AppInterface.Message
{
    internal class MessageVM : InterfaceElementVM
    {
        #region Properties

        /// <summary>
        /// A selectable recipient. It is either built from a CircleUser, taking that user's display
        /// name and username, or it is a meta target built from a label and a fixed username value,
        /// such as None and DAppOwner below.
        /// </summary>
        public class MessageTarget : BaseObservable
        {
            /// <summary>
            /// The new modifier hides a DisplayName member inherited from BaseObservable.
            /// </summary>
            public new string DisplayName { get; }
            public string Username { get; }
            public bool IsMetaTarget { get; }

            public MessageTarget(CircleUser user)
            {
                DisplayName = user.User.DisplayName;
                Username = user.User.Username;
            }

            public MessageTarget(string displayName, string usernameValue)
            {
                DisplayName = displayName;
                Username = usernameValue;
                IsMetaTarget = true;
            }

            /// <summary>
            /// None's username is null, so a stored target of null matches None whenever None is in
            /// the available list.
            /// </summary>
            public const string TARGET_NONE = null;
            public const string TARGET_DAPP_OWNER = "";
            /// <summary>
            /// Both static targets resolve their localized labels once, when the type is first
            /// initialized.
            /// </summary>
            public static readonly MessageTarget None = new MessageTarget(I18N.String(I18N.AdpMapperMessageToNoneLabel), TARGET_NONE);

            public static readonly MessageTarget DAppOwner =
                new MessageTarget(I18N.String(I18N.AdpMapperMessageToDAppOwnerLabel), TARGET_DAPP_OWNER);
        }

        public InterfaceElement.MessageKind MessageType => element.MessageType;
        public int MappingId => element.MappingId;
        public bool IsTypeAndroidNotifIn => MessageType == InterfaceElement.MessageKind.AndroidNotificationIn;
        public bool IsTypeEmailOut => MessageType == InterfaceElement.MessageKind.EmailOut;
        public bool IsTypeSMSOut => MessageType == InterfaceElement.MessageKind.SmsOut;

        /// <summary>
        /// Stays null until SetMessageTargets is called. SingleOrDefault in the target getters
        /// throws if two entries share the stored username.
        /// </summary>
        public List<MessageTarget> AvailableMessageTargets { get; private set; }

        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string AppName
        {
            // Returns an empty string when the element is not an Android notification or the field
            // is null. For other kinds the setter is ignored and raises no notification.
            get => AndroidNotifInCastProps?.AppName ?? "";
            set
            {
                if (AndroidNotifInCastProps != null)
                {
                    AndroidNotifInCastProps.AppName = value;
                    OnPropertyChanged("AppName");
                }
            }
        }

        public string NotifTitle
        {
            get => AndroidNotifInCastProps?.AppTitle ?? "";
            set
            {
                if (AndroidNotifInCastProps != null)
                {
                    AndroidNotifInCastProps.AppTitle = value;
                    OnPropertyChanged("NotifTitle");
                }
            }
        }

        public string NotifBody
        {
            get => AndroidNotifInCastProps?.AppBody ?? "";
            set
            {
                if (AndroidNotifInCastProps != null)
                {
                    AndroidNotifInCastProps.AppBody = value;
                    OnPropertyChanged("NotifBody");
                }
            }
        }

        public MessageTarget EmailTarget
        {
            // Maps the stored CircleTarget username back to an entry of AvailableMessageTargets.
            // Returns null for other kinds or when no entry matches.
            get => IsTypeEmailOut
                ? AvailableMessageTargets.SingleOrDefault(x => x.Username == EmailOutCastProps.CircleTarget)
                : null;
            set
            {
                if (EmailOutCastProps != null)
                {
                    // Only the username is stored, so the chosen entry itself is not kept; the
                    // getter looks it up again by username.
                    EmailOutCastProps.CircleTarget = value.Username;
                    OnPropertyChanged("EmailTarget");
                }
            }
        }

        public string EmailSubject
        {
            get => EmailOutCastProps?.MessageSubject ?? "";
            set
            {
                if (EmailOutCastProps != null)
                {
                    EmailOutCastProps.MessageSubject = value;
                    OnPropertyChanged("EmailSubject");
                }
            }
        }

        public string EmailBody
        {
            get => EmailOutCastProps?.MessageBody ?? "";
            set
            {
                if (EmailOutCastProps != null)
                {
                    EmailOutCastProps.MessageBody = value;
                    OnPropertyChanged("EmailBody");
                }
            }
        }

        public MessageTarget SMSTarget
        {
            // Same lookup as EmailTarget, but against the SMS properties' CircleTarget.
            get => IsTypeSMSOut
                ? AvailableMessageTargets.SingleOrDefault(x => x.Username == SMSOutCastProps.CircleTarget)
                : null;
            set
            {
                if (SMSOutCastProps != null)
                {
                    SMSOutCastProps.CircleTarget = value.Username;
                    OnPropertyChanged("SMSTarget");
                }
            }
        }

        public string SMSBody
        {
            get => SMSOutCastProps?.MessageBody ?? "";
            set
            {
                if (SMSOutCastProps != null)
                {
                    SMSOutCastProps.MessageBody = value;
                    OnPropertyChanged("SMSBody");
                }
            }
        }

        /// <summary>
        /// These return null whenever the element's message properties are of another kind, and
        /// every kind-specific property above relies on that.
        /// </summary>
        [DoNotNotify]
        public AndroidNotifInProperties AndroidNotifInCastProps => element.MessageProperties as AndroidNotifInProperties;

        [DoNotNotify]
        public EmailOutProperties EmailOutCastProps => element.MessageProperties as EmailOutProperties;

        [DoNotNotify]
        public SMSOutProperties SMSOutCastProps => element.MessageProperties as SMSOutProperties;

        public string DisplayName
        {
            get
            {
                // Any kind other than the four listed throws ArgumentOutOfRangeException.
                switch (MessageType)
                {
                    case InterfaceElement.MessageKind.None:
                        return string.Empty;
                    case InterfaceElement.MessageKind.AndroidNotificationIn:
                        return I18N.String(I18N.MprMsgAndroidNotifName);
                    case InterfaceElement.MessageKind.EmailOut:
                        return I18N.String(I18N.MprMsgEmailOutName);
                    case InterfaceElement.MessageKind.SmsOut:
                        return I18N.String(I18N.MprMsgSMSOutName);
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public bool Enabled
        {
            get => element.Enabled;
            set
            {
                // Writes through to the element, so the flag persists on the model.
                element.Enabled = value;
                OnPropertyChanged("Enabled");
            }
        }
        #endregion

        public MessageVM(InterfaceElement element)
            : base(element) { }

        public InterfaceElement GetModel()
        {
            // Returns the wrapped element itself, so changes made through it raise no
            // notifications from this view model.
            return element;
        }

        public void SetMessageTargets(List<MessageTarget> targets)
        {
            // Replaces the list reference without raising a notification for
            // AvailableMessageTargets or either target property.
            AvailableMessageTargets = targets;
        }
    }
}

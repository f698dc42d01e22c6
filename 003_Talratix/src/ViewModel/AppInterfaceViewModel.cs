/*
 * Drives the control panel of one home app. It loads the app's details and picks one of three
 * layouts (four colored buttons, directional pad or keypad) from the interface definition's name.
 * It also turns a released button into a write of one server variable. FetchApp takes the detail
 * from DataBroker and the HomeApp entry from CloudCache, then fills App and the label-to-event-id
 * map. SendInputEventAsync maps a UI key to a label and that label to an event id through the map.
 * The second constructor takes a definition directly. Cache notifications that replace this app
 * trigger a new fetch under the same lock.
 */
using Talratix.Cloud;
using Talratix.Model;
using Talratix.ViewModel.AppInterface.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// This class is used for apps on home.
    /// It interacts with apps on home (different from publish ui).
    /// Home - App
    /// </summary>
    class AppInterfaceViewModel : ConnectedViewModel,
    DataModel.IDataCollectionChangedHandler<HomeApp>
    {
        /// <summary>
        /// UI-side button keys; SendInputEventAsync switches on these, and any sender name outside
        /// this set makes it throw ArgumentException.
        /// </summary>
        public const string ButtonGreenKey = "buttonGreen";
        public const string ButtonRedKey = "buttonRed";
        public const string ButtonOrangeKey = "buttonOrange";
        public const string ButtonPurpleKey = "buttonPurple";
        public const string ButtonUpKey = "buttonUp";
        public const string ButtonDownKey = "buttonDown";
        public const string ButtonLeftKey = "buttonLeft";
        public const string ButtonRightKey = "buttonRight";
        public const string ButtonAKey = "buttonA";
        public const string ButtonBKey = "buttonB";
        public const string ButtonCKey = "buttonC";
        public const string ButtonDKey = "buttonD";
        public const string KeypadButton0Key = "keypadButton0";
        public const string KeypadButton1Key = "keypadButton1";
        public const string KeypadButton2Key = "keypadButton2";
        public const string KeypadButton3Key = "keypadButton3";
        public const string KeypadButton4Key = "keypadButton4";
        public const string KeypadButton5Key = "keypadButton5";
        public const string KeypadButton6Key = "keypadButton6";
        public const string KeypadButton7Key = "keypadButton7";
        public const string KeypadButton8Key = "keypadButton8";
        public const string KeypadButton9Key = "keypadButton9";
        public const string KeypadButtonStarKey = "keypadButtonStar";
        public const string KeypadButtonPoundKey = "keypadButtonPound";

        internal static class InputConstants
        {
            /// <summary>
            /// SendInputEventAsync acts only on RELEASED; any other event type returns false and
            /// sends nothing.
            /// </summary>
            internal static class ButtonEventTypes
            {
                public const string PRESSED = "pressed";
                public const string RELEASED = "released";
            }

            /// <summary>
            /// Labels used as keys into buttonMap, so they must equal the keys in the definition's
            /// Mapping for a press to reach the server.
            /// </summary>
            internal static class Buttons
            {
                public const string GREEN_BUTTON = "Green";
                public const string RED_BUTTON = "Red";
                public const string PURPLE_BUTTON = "Purple";
                public const string ORANGE_BUTTON = "Orange";
                public const string UP_BUTTON = "⇧";
                public const string DOWN_BUTTON = "⇩";
                public const string LEFT_BUTTON = "⇦";
                public const string RIGHT_BUTTON = "⇨";
                public const string A_BUTTON = "A";
                public const string B_BUTTON = "B";
                public const string C_BUTTON = "C";
                public const string D_BUTTON = "D";
                public const string KEYPAD_1_BUTTON = "1";
                public const string KEYPAD_2_BUTTON = "2";
                public const string KEYPAD_3_BUTTON = "3";
                public const string KEYPAD_4_BUTTON = "4";
                public const string KEYPAD_5_BUTTON = "5";
                public const string KEYPAD_6_BUTTON = "6";
                public const string KEYPAD_7_BUTTON = "7";
                public const string KEYPAD_8_BUTTON = "8";
                public const string KEYPAD_9_BUTTON = "9";
                public const string KEYPAD_STAR_BUTTON = "*";
                public const string KEYPAD_0_BUTTON = "0";
                public const string KEYPAD_POUND_BUTTON = "#";
            }
        }

        //When appInterfaceDef != null, to test without connecting to server
        bool alwaysEnabled = false;

        /// <summary>
        /// HomeApp entry from the cache, re-read on each successful FetchApp; its Status gates
        /// IsEnabled.
        /// </summary>
        Talratix.Model.HomeApp homeApp;

        public HomeAppDetail App
        {
            get { return app; }
            set
            {
                app = value;
                // An empty property name signals that every property changed, so IsEnabled and the
                // three layout flags are re-read whenever App is replaced.
                OnPropertyChanged(string.Empty);
            }
        }
        private HomeAppDetail app;
        /// <summary>
        /// Set only by the definition constructor; the layout flags fall back to its Name when App
        /// does not supply an old interface.
        /// </summary>
        private AppInterfaceDefOld appInterfaceDef;

        public bool IsEnabled
        {
            get
            {
                // True for a panel built from a definition; otherwise true only when the cached
                // app is Started, and false while homeApp is still null.
                return alwaysEnabled || homeApp?.Status == AppStatus.Started;
            }
        }

        public bool IsHitTestVisible
        {
            get
            {
                return isHitTestVisible;
            }
            set
            {
                isHitTestVisible = value;
                OnPropertyChanged($"IsHitTestVisible");
            }
        }

        bool isHitTestVisible = true;

        

        public bool IsAppUsingInputFourButtons
        {
            get {
                // Matches on the definition name from either App or the constructor's definition;
                // with "colors-app-interface" this is true and the directional and keypad flags
                // are false for that source.
                return (App != null && App.HasAppInterfaceOld &&
                    (
                        App.AppInterfaceDefOld.Name == "colors-app-interface"
                    ))
                    ||
                    (appInterfaceDef != null && appInterfaceDef.Name.Equals("colors-app-interface"));
            }
        }

        public bool IsAppUsingInputDirectionalControl
        { 
            get {
                return (App != null && App.HasAppInterfaceOld && 
                    (
                        App.AppInterfaceDefOld.Name == "directional-app-interface"
                    ))
                    ||
                    (appInterfaceDef != null && appInterfaceDef.Name.Equals("directional-app-interface"));
            }         
        }

        public bool IsAppUsingInputKeypad
        {
            get
            {
                return (App != null && App.HasAppInterfaceOld &&
                    (
                        App.AppInterfaceDefOld.Name == "keypad-app-interface"
                    ))
                    ||
                    (appInterfaceDef != null && appInterfaceDef.Name.Equals("keypad-app-interface"));

            }
        }


        // default mapping of ui buttons names to state var id values passed to server
        Dictionary<string, string> buttonMap = new Dictionary<string, string>();

        /// <summary>
        /// Rebuilds the label-to-event-id map from the definition's Mapping; with no App, no old
        /// interface or no Mapping the map is left empty, so every later send returns false.
        /// </summary>
        private void UpdateButtonMap()
        {
            if(App != null && App.HasAppInterfaceOld && App.AppInterfaceDefOld.Mapping != null)
            {
                // Cleared before copying so entries from an earlier fetch don't linger.
                buttonMap.Clear();
                buttonMap.AddRange(App.AppInterfaceDefOld.Mapping);
            }
            else
            {
                buttonMap.Clear();
            }
        }

        /// <summary>
        /// Serializes FetchApp, so init, refresh and rename-triggered fetches don't interleave
        /// their writes to homeApp, App and buttonMap.
        /// </summary>
        AsyncLock FetchLock = new AsyncLock();
        string name;
        /// <summary>
        /// Fixed at construction, while name can change when the app is renamed.
        /// </summary>
        readonly string ownerName;

        public AppInterfaceViewModel(string appName, string ownerName)
        {
            this.name = appName;
            this.ownerName = ownerName;
        }
        /// <summary>
        /// Builds a panel from a definition alone: hit testing is turned off and IsEnabled is
        /// always true.
        /// </summary>
        public AppInterfaceViewModel(AppInterfaceDefOld appInterfaceDef)
        {
            this.appInterfaceDef = appInterfaceDef;
            this.IsHitTestVisible = false;
            this.alwaysEnabled = true;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await FetchApp(cancellationToken, false);
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await FetchApp(cancellationToken, force);
        }

        async Task<bool> FetchApp(CancellationToken cancellationToken, bool force = false)
        {
            // The lock is taken before the using block, so disposing the releaser frees it on
            // every exit, including early returns and exceptions.
            AsyncLock.Releaser releaser = await FetchLock.LockAsync();
            using (releaser)
            {
                var result = await DataBroker.GetHomeAppDetailAsync(name, ownerName, DefaultErrorHandler, cancellationToken, force);
                // On failure the previous App, homeApp and button map stay as they were.
                if (!result.Succeeded)
                    return false;

                // homeApp is assigned before App, so the notification raised by the App setter
                // already sees the new status.
                this.homeApp = CloudCache.GetHomeApp(name, ownerName);

                this.App = result.Data;

                UpdateButtonMap();

                OnPropertyChanged(string.Empty);

                return true;
            }
        }

        //IDataCollectionChangedHandler
        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Registers for home app list changes; of the handlers only ItemReplaced does any
            // work.
            CloudCache.StartListenHomeAppList(this);
            return Task.FromResult(true);
        }
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Sets the boolean event id variable to true on the server.
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="ctoken"></param>
        /// <returns></returns>
        async Task<bool> SendInputEventHelperAsync(string eventId, CancellationToken ctoken)
        {
            // Writes the value 1 to the variable named eventId on this app. It is reached only
            // after a successful map lookup, and the map is filled only from a non-null App.
            var result =  await DataBroker.SetAppVarAsync(App.Name, this.ownerName, eventId, 1, DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }

        /// <summary>
        /// Example: ("buttonUp", "released") becomes label "⇧"; if Mapping has "⇧", its event id is
        /// set on the server. Returns false for a non-release event, an unmapped label or a failed
        /// call.
        /// </summary>
        public async Task<bool> SendInputEventAsync(string ClickEffectButtonName, string eventType, CancellationToken ctoken)
        {
            if (eventType != InputConstants.ButtonEventTypes.RELEASED)
                return false;

            string buttonName = "";
            switch (ClickEffectButtonName)
            {
                case ButtonGreenKey:
                    buttonName = InputConstants.Buttons.GREEN_BUTTON;
                    break;

                case ButtonRedKey:
                    buttonName = InputConstants.Buttons.RED_BUTTON;
                    break;

                case ButtonOrangeKey:
                    buttonName = InputConstants.Buttons.ORANGE_BUTTON;
                    break;

                case ButtonPurpleKey:
                    buttonName = InputConstants.Buttons.PURPLE_BUTTON;
                    break;

                case ButtonUpKey:
                    buttonName = InputConstants.Buttons.UP_BUTTON;
                    break;

                case ButtonDownKey:
                    buttonName = InputConstants.Buttons.DOWN_BUTTON;
                    break;

                case ButtonLeftKey:
                    buttonName = InputConstants.Buttons.LEFT_BUTTON;
                    break;

                case ButtonRightKey:
                    buttonName = InputConstants.Buttons.RIGHT_BUTTON;
                    break;

                case ButtonAKey:
                    buttonName = InputConstants.Buttons.A_BUTTON;
                    break;

                case ButtonBKey:
                    buttonName = InputConstants.Buttons.B_BUTTON;
                    break;

                case ButtonCKey:
                    buttonName = InputConstants.Buttons.C_BUTTON;
                    break;

                case ButtonDKey:
                    buttonName = InputConstants.Buttons.D_BUTTON;
                    break;

                case KeypadButton1Key:
                    buttonName = InputConstants.Buttons.KEYPAD_1_BUTTON;
                    break;
                case KeypadButton2Key:
                    buttonName = InputConstants.Buttons.KEYPAD_2_BUTTON;
                    break;
                case KeypadButton3Key:
                    buttonName = InputConstants.Buttons.KEYPAD_3_BUTTON;
                    break;
                case KeypadButton4Key:
                    buttonName = InputConstants.Buttons.KEYPAD_4_BUTTON;
                    break;
                case KeypadButton5Key:
                    buttonName = InputConstants.Buttons.KEYPAD_5_BUTTON;
                    break;
                case KeypadButton6Key:
                    buttonName = InputConstants.Buttons.KEYPAD_6_BUTTON;
                    break;
                case KeypadButton7Key:
                    buttonName = InputConstants.Buttons.KEYPAD_7_BUTTON;
                    break;
                case KeypadButton8Key:
                    buttonName = InputConstants.Buttons.KEYPAD_8_BUTTON;
                    break;
                case KeypadButton9Key:
                    buttonName = InputConstants.Buttons.KEYPAD_9_BUTTON;
                    break;
                case KeypadButtonStarKey:
                    buttonName = InputConstants.Buttons.KEYPAD_STAR_BUTTON;
                    break;
                case KeypadButton0Key:
                    buttonName = InputConstants.Buttons.KEYPAD_0_BUTTON;
                    break;
                case KeypadButtonPoundKey:
                    buttonName = InputConstants.Buttons.KEYPAD_POUND_BUTTON;
                    break;

                default:
                    throw new ArgumentException("ButtonUp event sender " + ClickEffectButtonName + " is not a known button." +
                        "Try changing the name in the UI, or adding the button name to the switch statement.");
            }

            // && short-circuits, so an unmapped label returns false without a server call.
            return (buttonMap.TryGetValue(buttonName, out var eventId)) && await SendInputEventHelperAsync(eventId, ctoken);
        }

        public void ItemAdded(HomeApp item, int index)
        {
        }

        public void ItemRemoved(HomeApp item, int index)
        {
        }

        /// <summary>
        /// Matches the replaced entry by its old name and owner. It adopts the new name before
        /// fetching, so the detail lookup uses the renamed app. Any replacement of this app
        /// refetches, without checking what changed.
        /// </summary>
        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            if (oldItem.Name == name && oldItem.Owner.Username == ownerName)
            {             
                name = newItem.Name;
                await FetchApp(EventToken, false);

            }
        }

        public void CollectionSet(List<HomeApp> items)
        {
        }

       
    }
}

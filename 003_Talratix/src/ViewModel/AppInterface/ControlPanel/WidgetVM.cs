using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    /// <summary>
    /// The View Model class for Widgets of a Control Panel.
    /// Value updating needs to be implemented by the deriving widget.
    /// </summary>
    abstract class WidgetVM : PageElementVM
    {
        /// <summary>
        /// Both values are read through the element, so they reflect the panel definition and
        /// cannot be changed on the widget.
        /// </summary>
        public InterfaceElement.WidgetKind WidgetType => element.WidgetType;
        public int MappingId => element.MappingId;

        protected readonly MapperAction Action;
        protected readonly Mapper Mapper;
        protected readonly DataValueVM DataValue;
        private CancellationTokenSource AsyncMessageTS;

        /// <summary>
        /// When the mapper has no action for this mapping id, Action and DataValue stay null and
        /// the widget has nothing to send or show.
        /// </summary>
        public WidgetVM(InterfaceElement element, Mapper mapper) : base(element)
        {
            Mapper = mapper;
            Action = Mapper.GetAction(MappingId);
            if (Action == null)
            {
                return;
            }

            if (!Action.IsCommand)
            {
                // Only value actions get a DataValueVM; command actions leave DataValue null, so
                // MapperSetValue and HandleEnumValueUpdated assume a non-command action.
                DataValue = new DataValueVM(Action.GetDataType());
            }
        }

        /// <summary>
        /// This constructor sets no Mapper, so the send and observe paths, which all go through
        /// Mapper, need the other constructor. First throws if no mapping in the definition has
        /// this widget's mapping id.
        /// </summary>
        public WidgetVM(InterfaceElement element, MapperDef def) : base(element)
        {
            Action = def.Mappings.First(x => x.MappingId == MappingId).Action;
            if (Action == null)
            {
                return;
            }

            if (!Action.IsCommand)
            {
                DataValue = new DataValueVM(Action.ValueConstraint.ValueDataType);
            }
        }
        
        /// <summary>
        /// Called when the value from the gateway arrives.
        /// </summary>
        public void MapperSetValue(DataValue value)
        {
            // The incoming value is stored before the widget is told to refresh, so
            // HandleValueUpdated reads the new value.
            DataValue.SetValueExternal(value.Value);
            HandleValueUpdated();
        }

        /// <summary>
        /// Called when the value of the widget needs to be updated
        /// </summary>
        protected abstract void HandleValueUpdated();

        /// <summary>
        /// Handles UI events.
        /// </summary>
        protected async Task UISetValueAsync(object newValue)
        {
            try
            {
                // A newer UI event cancels the token of the one still in flight, so only the
                // latest input keeps a live token.
                AsyncMessageTS?.Cancel();
                AsyncMessageTS = new CancellationTokenSource();

                //Rough implementation of honouring the MapperAction Value contraints
                if (Action.IsCommand)
                {
                    await Mapper.HandleUIEventAsync(MappingId, null, AsyncMessageTS.Token);
                    return;
                }

                if (newValue == null)
                {
                    Log.Debug("UISetValueAsync newValue is null, not sending message");
                    return;
                }
                //We will send to the mapper only, it will make future decisions
                //on passing the command to the DApp and updating the widgets
                var ret = await Mapper.HandleUIEventAsync(MappingId, newValue, AsyncMessageTS.Token);
                // A null reply or one carrying data.error makes the widget redraw from the stored
                // value, so the UI falls back to the last accepted value instead of the rejected
                // input.
                if (ret == null || ret["data"]["error"] != null)
                {
                    //NOTE: MapperVM when sending the command to the DApp, cannot know
                    //if the DApp accepted the command or not. For that, we would need
                    //to wait for the response. We can instead communicate the error here;
                    //i.e. if MapperVM sets the error in the responseJson, the DataValue
                    //will eventually notice and not update until the command is accepted.
                    HandleValueUpdated();
                }
            }
            finally
            {
                // The source is dropped without being disposed, whether the call succeeded,
                // returned early or threw.
                AsyncMessageTS = null;
            }
        }

        /// <summary>
        /// Unlike UISetValueAsync, this sends without waiting for the reply and without a
        /// cancellation token, so a rejected value does not trigger a redraw.
        /// </summary>
        protected void UISetValue(object newValue)
        {
            try
            {
                //Rough implementation of honouring the MapperAction Value contraints
                if (Action.IsCommand)
                {
                    // Commands carry no value, so whatever the widget passed is ignored.
                    Mapper.HandleUIEventAsync(MappingId, null, AppContext.LogoutToken).FireAndForget();
                    return;
                }

                if (newValue == null)
                {
                    Log.Debug("UISetValue newValue is null, not sending message");
                    return;
                }

                // For integer actions a double or float from the widget is rounded, e.g. 2.6
                // becomes 3. Math.Round uses banker's rounding, so 2.5 becomes 2. NaN and
                // infinities are sent unchanged.
                if (Action.ValueConstraint.ValueDataType == MapperAction.ValueDataType.Integer)
                {
                    double? number = newValue as double? ?? newValue as float?;
                    if (number.HasValue && !double.IsNaN(number.Value) && !double.IsInfinity(number.Value) &&
                        !double.IsNegativeInfinity(number.Value))
                    {
                        newValue = (int) Math.Round(number.Value);
                    }
                }

                //We will send to the mapper only, it will make future decisions
                //on passing the command to the DApp and updating the widgets
                Mapper.HandleUIEventAsync(MappingId, newValue, AppContext.LogoutToken).FireAndForget();
            }
            catch( AsyncMessageHandlerErrorException ex)
            {
                Util.LogEx(ex);
            }
        }

        /// <summary>
        /// Returns null for app-variable targets and when the action's link name matches no device link of
        /// the app; otherwise the first matching link picks the device by name and owner.
        /// </summary>
        protected HomeDevice GetDevice()
        {
            if (Action.Target.TargetType == ActionTarget.Type.AppVar)
            {
                return null;
            }

            string linkName = Action.Target.DeviceLinkName;
            var homeApp = CloudCache.GetHomeApp(Mapper.DAppAddress);
            var data = homeApp.DeviceLinks.Where(d => d.LinkName == linkName)
                .Select(d => new Tuple<string,string>(d.LinkedDeviceName, d.LinkedDeviceOwnerName)).FirstOrDefault();

            if (data == null)
            {
                DebugAlert.Fail("The link was not found in this dapp");
                return null;
            }

            return CloudCache.GetHomeDevice(data.Item1, data.Item2);
        }


        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return base.InitInternalAsync(cancellationToken);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Registration with the mapper is what lets MapperSetValue be called for this widget;
            // it is undone on stop observing.
            Mapper.Register(this);
            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            Mapper.Deregister(this);
            return Task.FromResult(true);
        }

        /// <summary>
        /// If Action.ValueConstraint is of type Enum and has at least two constants,
        /// the first constant corresponds to bool false and the second maps to bool true.
        /// Otherwise the value is sent as a normal boolean.
        /// </summary>
        protected void SetEnumUpdate(bool Value)
        {
            //Set to the second enum value (true)
            if (Action.ValueConstraint != null &&
                Action.ValueConstraint.ConstraintType == MapperAction.ConstraintType.Enum &&
                             Action.ValueConstraint.EnumConstants.Count >= 2)
            {
                // Only the first two constants are used; any later constants are never sent.
                if (Value)
                {
                    UISetValue(Action.ValueConstraint.EnumConstants[1]);
                }
                else //False or Not Set, Set to the first enum value (false)
                {
                    UISetValue(Action.ValueConstraint.EnumConstants[0]);
                }
            }
            else //Normal boolean action
            {
                UISetValue(DataValueVM.GetValueByType(Value, Action.GetDataType()));
            }
        }

        /// <summary>
        /// If Action.ValueConstraint is of type Enum and has at least two constants,
        /// the first constant corresponds to bool false and the second maps to bool true
        /// (i.e. return true if set to second constant).
        /// Otherwise the boolean data value is returned.
        /// </summary>
        protected bool HandleEnumValueUpdated()
        {
            //Set to the second enum value (true)
            if (Action.ValueConstraint != null &&
                Action.ValueConstraint.ConstraintType == MapperAction.ConstraintType.Enum &&
                             Action.ValueConstraint.EnumConstants.Count >= 2)
            {
                //Data value is a string
                return Action.ValueConstraint.EnumConstants[1] == DataValue.StringValue;
            }

            //Data value is a boolean
            return DataValue.BoolValue;
        }


    }
}

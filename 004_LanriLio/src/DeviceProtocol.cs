/*
 * Base for devices that expose one hardware panel with three commands and three readable
 * variables. The constructor builds all of them once into the description returned by Description.
 * The commands and the refreshable string variable are wired to the abstract methods, so a
 * subclass supplies its behaviour by overriding those. Initialization runs one refresh, stopping
 * does nothing, and the protected helpers push variable updates to the panel without waiting for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanriLio.Bridge.Protocols.Builtin;
using LanriLio.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

abstract internal class DeviceProtocol : PanelDevice
{
    private static readonly Logger _logger = Logger.GetInstance(ResourceStrings.Lookup(25624), ResourceStrings.Lookup(7670));

    private readonly DeviceDesc _deviceDesc;
    public override DeviceDesc Description => _deviceDesc;

    protected abstract Task RefreshValue();
    protected abstract Task<JToken> SetValue(JObject parameters);
    protected abstract Task<JToken> Poll(JObject parameters);
    protected abstract Task<JToken> SendString(JObject parameters);

    public DeviceProtocol(ProtocolBase server, string manufacturer, string model)
        : base(server, manufacturer, model)
    {
        // Each abstract method group becomes a delegate here, and the object's runtime type is
        // already the subclass, so the delegates call its overrides. The set command's parameter
        // uses the same lookup key as the string variable that SendText updates.
        _deviceDesc = new DeviceDesc
        {
            Manufacturer = manufacturer,
            Model = model,
            Category = DeviceCategory.Robots,

            HwPanel = new Dictionary<string, Service>
            {
                [ResourceStrings.Lookup(25804)] = new Service()
                {
                    Commands = new Dictionary<string, Command>
                    {
                        [ResourceStrings.Lookup(25847)] = new Command()
                        {
                            ExecAsync = SendString,
                            Parameters = new Dictionary<string, object>
                            {
                                [ResourceStrings.Lookup(5754)] = new StringParam(),
                            },
                        },

                        [ResourceStrings.Lookup(25849)] = new Command()
                        {
                            ExecAsync = Poll,
                        },

                        [ResourceStrings.Lookup(25826)] = new Command()
                        {
                            ExecAsync = SetValue,
                            Parameters = new Dictionary<string, object>
                            {
                                [ResourceStrings.Lookup(25244)] = new StringParam(),
                            },
                        }
                    },

                    PVars = new Dictionary<string, PVar>
                    {
                        [ResourceStrings.Lookup(25832)] = new BasicPVar()
                        {
                            Access = AccessMode.Read,
                        },
                        [ResourceStrings.Lookup(25616)] = new BasicPVar()
                        {
                            Access = AccessMode.Read,
                        },
                        [ResourceStrings.Lookup(25244)] = new StringPVar()
                        {
                            Access = AccessMode.Read,
                            RefreshAsync = RefreshValue
                        }
                    }
                }
            }
        };
    }

    protected override async Task InitializeAsync()
    {
        // Initialization is a single awaited refresh call, so any exception it throws reaches the
        // caller.
        await RefreshAsync(null);
    }

    protected override Task StopAsync()
    {
        // Nothing is held open, so stopping completes at once.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Declared with new, so it hides the base member instead of overriding it, and callers typed
    /// as the base class do not reach it. It publishes false for the second read-only variable.
    /// </summary>
    protected new void InitializeHwIdAsync()
    {
        TaskExtensions2.ObserveExceptions(DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = ResourceStrings.Lookup(25804),
            PVarName = ResourceStrings.Lookup(25616),
            PVarValue = false
        }), true);
    }

    protected void RequestMode()
    {
        // The delivery task is not awaited but handed to ObserveExceptions, so the method returns
        // before the update is delivered.
        TaskExtensions2.ObserveExceptions(DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = ResourceStrings.Lookup(25804),
            PVarName = ResourceStrings.Lookup(25832),
            PVarValue = false
        }), true);
    }

    protected void SendText(string value)
    {
        // Publishes the given text as the value of the string variable, the same variable whose
        // refresh hook is RefreshValue.
        TaskExtensions2.ObserveExceptions(DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = ResourceStrings.Lookup(25804),
            PVarName = ResourceStrings.Lookup(25244),
            PVarValue = value
        }), true);
    }
}

/*
 * Publishes four groups of device sensors as the services of one panel device: the orientation
 * listener, the rotation-vector listener, the linear acceleration sensor and the proximity switch
 * sensor. The constructor only describes the pvars; StartAsync creates the sensor objects whose
 * support checks pass, wires their events and then refreshes. Readings travel from each sensor
 * event, through a ChangeFilter for orientation and rotation, into handlers that push
 * PanelPVarUpdateEvent messages. Refresh and set requests go through small guard helpers that
 * refuse to run while the matching sensor field is still null.
 */
using Android.Hardware;
using Android.OS;
using LanriLio.Bridge.Protocols.Builtin;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Each sensor field stays null when its support check fails in StartAsync. The refresh and set
/// paths for enabled flags, tolerances and thresholds therefore reach those fields only through
/// SendValidatedValueAsync or ApplyValue.
/// </summary>
internal class MotionSensorsDevice : PanelDevice {
    /// <summary>
    /// Built once in the constructor and returned unchanged by Description.
    /// </summary>
    private readonly DeviceDesc description;
    private const string ManufacturerName = "Android";
    private const string ModelName = "Motion Sensors";
    /// <summary>
    /// The minimum is advertised on the orientation tolerance IntegerPVar; the default is the
    /// starting Tolerance of orientationFilter in StartAsync.
    /// </summary>
    private const int OrientationToleranceMinimum = 2;
    private const int OrientationToleranceDefault = 10;
    /// <summary>
    /// The same pairing as the orientation constants, applied to the rotation tolerance pvar and
    /// rotationFilter.
    /// </summary>
    private const int RotationToleranceMinimum = 2;
    private const int RotationToleranceDefault = 10;
    /// <summary>
    /// The defaults seed UpperThreshold (5) and LowerThreshold (1) of the acceleration sensor; the
    /// minimums are declared on the two threshold DoublePVars.
    /// </summary>
    private const float ThresholdMinimum = 0f;
    private const float ThresholdDefault = 5f;
    private const float SecondThresholdMinimum = 0f;
    private const float SecondThresholdDefault = 1f;
    /// <summary>
    /// orientationListener and orientationFilter are assigned together in StartAsync, only when
    /// SensorListener.IsSupported() is true, so either both are null or both are set.
    /// </summary>
    private SensorListener orientationListener;
    private ChangeFilter orientationFilter;
    /// <summary>
    /// Paired with rotationFilter in the same way, under
    /// RotationVectorListener.IsRotationVectorSupported().
    /// </summary>
    private RotationVectorListener rotationListener;
    private ChangeFilter rotationFilter;
    /// <summary>
    /// Each stays null unless its own availability check in StartAsync passes.
    /// </summary>
    private LinearAccelerationSensor accelerationSensor;
    private SwitchSensor proximitySensor;

    public override DeviceDesc Description {
        get {
            return description;
        }
    }

    public override string DeviceName {
        get {
            return ResourceStrings.Lookup(25704);
        }
    }

    /// <summary>
    /// The same two looked-up strings go to the base constructor and into description's
    /// Manufacturer and Model. The pvar lambdas capture this, so the sensor fields are read when a
    /// refresh or set runs, not here.
    /// </summary>
    public MotionSensorsDevice(SensorsProtocol context)
        : base(context, ResourceStrings.Lookup(7055), ResourceStrings.Lookup(25997)) {
        // Each of the four services reuses the key Lookup(26026) for a read-only support pvar and
        // Lookup(20846) for a read-write enabled pvar. Several pvars have no RefreshAsync: 26064,
        // 25068, 26096, the rotation ObjectPVar, 25898 and 25938. They change only when the sensor
        // event handlers below push an update.
        description = new DeviceDesc {
            Manufacturer = ResourceStrings.Lookup(7055),
            Model = ResourceStrings.Lookup(25997),
            Category = DeviceCategory.Sensors,
            HwPanel = new Dictionary<string, Service> {
                {
                    ResourceStrings.Lookup(26044),
                    new Service {
                        PVars = new Dictionary<string, PVar> {
                            {
                                ResourceStrings.Lookup(26026), new BasicPVar {
                                    Access = AccessMode.Read,
                                    RefreshAsync = () => RefreshProximitySupported()
                                }
                            },
                            {
                                ResourceStrings.Lookup(20846), new BasicPVar {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = () => RefreshProximityEnabled(),
                                    Set = value => SetProximityEnabled(value)
                                }
                            },
                            {
                                ResourceStrings.Lookup(26064), new StringPVar {
                                    Access = AccessMode.Read,
                                    Enum = new[] { ResourceStrings.Lookup(26073), ResourceStrings.Lookup(26050) }
                                }
                            }
                        }
                    }
                },
                {
                    ResourceStrings.Lookup(26054),
                    new Service {
                        PVars = new Dictionary<string, PVar> {
                            {
                                ResourceStrings.Lookup(26026), new BasicPVar {
                                    Access = AccessMode.Read,
                                    RefreshAsync = () => RefreshOrientationSupported()
                                }
                            },
                            {
                                ResourceStrings.Lookup(20846), new BasicPVar {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = () => RefreshOrientationEnabled(),
                                    Set = value => SetOrientationEnabled(value)
                                }
                            },
                            {
                                ResourceStrings.Lookup(26062), new IntegerPVar {
                                    Minimum = OrientationToleranceMinimum,
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = () => RefreshOrientationTolerance(),
                                    Set = value => SetOrientationTolerance(value)
                                }
                            },
                            {
                                ResourceStrings.Lookup(25068), new IntegerPVar {
                                    Access = AccessMode.Read
                                }
                            },
                            {
                                ResourceStrings.Lookup(26096), new IntegerPVar {
                                    Access = AccessMode.Read
                                }
                            }
                        }
                    }
                },
                {
                    ResourceStrings.Lookup(26104),
                    new Service {
                        PVars = new Dictionary<string, PVar> {
                            {
                                ResourceStrings.Lookup(26026), new BasicPVar {
                                    Access = AccessMode.Read,
                                    RefreshAsync = () => RefreshRotationSupported()
                                }
                            },
                            {
                                ResourceStrings.Lookup(20846), new BasicPVar {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = () => RefreshRotationEnabled(),
                                    Set = value => SetRotationEnabled(value)
                                }
                            },
                            {
                                ResourceStrings.Lookup(26062), new IntegerPVar {
                                    Minimum = RotationToleranceMinimum,
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = () => RefreshRotationTolerance(),
                                    Set = value => SetRotationTolerance(value)
                                }
                            },
                            {
                                ResourceStrings.Lookup(26087), new ObjectPVar {
                                    Access = AccessMode.Read,
                                    Elements = new Dictionary<string, PVar> {
                                        {
                                            ResourceStrings.Lookup(25875), new IntegerPVar()
                                        },
                                        {
                                            ResourceStrings.Lookup(25879), new IntegerPVar()
                                        },
                                        {
                                            ResourceStrings.Lookup(25881), new IntegerPVar()
                                        }
                                    }
                                }
                            }
                        }
                    }
                },
                {
                    ResourceStrings.Lookup(25858),
                    new Service {
                        PVars = new Dictionary<string, PVar> {
                            {
                                ResourceStrings.Lookup(26026), new BasicPVar {
                                    Access = AccessMode.Read,
                                    RefreshAsync = () => RefreshAccelerationSupported()
                                }
                            },
                            {
                                ResourceStrings.Lookup(20846), new BasicPVar {
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = () => RefreshAccelerationEnabled(),
                                    Set = value => SetAccelerationEnabled(value)
                                }
                            },
                            {
                                ResourceStrings.Lookup(25860), new DoublePVar {
                                    Minimum = ThresholdMinimum,
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = () => RefreshAccelerationThreshold(),
                                    Set = value => SetAccelerationThreshold(value)
                                }
                            },
                            {
                                ResourceStrings.Lookup(25909), new DoublePVar {
                                    Minimum = SecondThresholdMinimum,
                                    Access = AccessMode.ReadWrite,
                                    RefreshAsync = () => RefreshAccelerationSecondThreshold(),
                                    Set = value => SetAccelerationSecondThreshold(value)
                                }
                            },
                            {
                                ResourceStrings.Lookup(25898), new BasicPVar {
                                    Access = AccessMode.Read
                                }
                            },
                            {
                                ResourceStrings.Lookup(25938), new BasicPVar {
                                    Access = AccessMode.Read
                                }
                            }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// getValue runs while the event is being built, so the value is read at send time. There is no
    /// null check, which suits the support pvars: they call static checks and work even before
    /// StartAsync.
    /// </summary>
    private async Task SendValueAsync(string service, string pvar, Func<JToken> getValue) {
        await DeliverMessage(new PanelPVarUpdateEvent(DeviceId) {
            PanelId = service,
            PVarName = pvar,
            PVarValue = getValue()
        });
    }

    /// <summary>
    /// target is only tested, never used. Passing the sensor field here makes a refresh of a sensor
    /// that was never created throw a LanriLioException wrapping a TimeoutError. Without the guard,
    /// getValue would dereference the null field.
    /// </summary>
    private async Task SendValidatedValueAsync<T>(string service, string pvar, T target, Func<JToken> getValue) {
        if (target == null) {
            throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(25605), true));
        }
        await DeliverMessage(new PanelPVarUpdateEvent(DeviceId) {
            PanelId = service,
            PVarName = pvar,
            PVarValue = getValue()
        });
    }

    /// <summary>
    /// Uses the same guard as SendValidatedValueAsync, but for setters. The method is not async, so
    /// a guard failure or an exception from a JToken cast inside apply is thrown directly to the
    /// caller, not carried by the returned task.
    /// </summary>
    private Task ApplyValue<T>(JToken value, T target, Action<JToken> apply) {
        if (target == null) {
            throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(25605), true));
        }
        apply(value);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Turns off only objects that exist and are currently enabled. The fields and filters, with
    /// their tolerances and thresholds, are kept, so a later set of the enabled pvar can switch a
    /// sensor back on.
    /// </summary>
    protected override Task DisableSensorsAsync() {
        if (orientationListener != null && orientationListener.Enabled) {
            orientationListener.Enabled = false;
        }
        if (rotationListener != null && rotationListener.Enabled) {
            rotationListener.Enabled = false;
        }
        if (accelerationSensor != null && accelerationSensor.Enabled) {
            accelerationSensor.Enabled = false;
        }
        if (proximitySensor != null && proximitySensor.Enabled) {
            proximitySensor.Enabled = false;
        }

        return Task.CompletedTask;
    }

    protected override async Task StartAsync() {
        // One Handler from the protocol is shared by all four sensor objects for their callbacks.
        // The cast throws InvalidCastException if Protocol is not a SensorsProtocol.
        Handler handler = ((SensorsProtocol)Protocol).m_sensorHandler;
        if (SensorListener.IsSupported()) {
            orientationListener = new SensorListener();
            orientationListener.SensorHandler = handler;
            // Built with 1 because OnOrientationFiltered reads only samples[0]. The rotation
            // filter below is built with 3 to match the three entries OnRotationFiltered reads.
            orientationFilter = new ChangeFilter(1) {
                Tolerance = OrientationToleranceDefault
            };
            // The orientation chain is: raw readings go to OnOrientationSamples, then PushSamples
            // on the filter, then SamplesReceived, then OnOrientationFiltered, which delivers the
            // update.
            orientationFilter.SamplesReceived += this.OnOrientationFiltered;
            orientationListener.ReadingChanged += this.OnOrientationSamples;
            orientationListener.AccuracyChanged += this.OnOrientationAccuracyChanged;
        }
        // Rotation follows the same chain: OnRotationSamples, then rotationFilter, then
        // OnRotationFiltered.
        if (RotationVectorListener.IsRotationVectorSupported()) {
            rotationListener = new RotationVectorListener();
            rotationListener.CallbackHandler = handler;
            rotationFilter = new ChangeFilter(3) {
                Tolerance = RotationToleranceDefault
            };
            rotationFilter.SamplesReceived += this.OnRotationFiltered;
            rotationListener.SensorChanged += this.OnRotationSamples;
        }
        if (LinearAccelerationSensor.IsAvailable()) {
            // Starts with UpperThreshold 5 and LowerThreshold 1. The set handlers can replace both
            // later; they do no clamping of their own.
            accelerationSensor = new LinearAccelerationSensor {
                UpperThreshold = ThresholdDefault,
                LowerThreshold = SecondThresholdDefault
            };
            accelerationSensor.CallbackHandler = handler;
            accelerationSensor.SensorChanged += this.OnAccelerationChanged;
        }
        // Uses the same SwitchSensor.IsEnabled test as RefreshProximitySupported, so the reported
        // support flag matches whether proximitySensor exists.
        if (SwitchSensor.IsEnabled(SensorType.Proximity)) {
            proximitySensor = new SwitchSensor(SensorType.Proximity);
            proximitySensor.CallbackHandler = handler;
            proximitySensor.SensorChanged += this.OnProximityChanged;
        }
        // Runs only after every supported field is assigned, so the guarded refreshes find their
        // targets. For an unsupported sensor, its guarded refreshes throw.
        await RefreshAsync(null);
    }

    /// <summary>
    /// A reading at or above the sensor's MaximumRange maps to Lookup(26050); anything below maps
    /// to Lookup(26073). These are the two Enum values declared on the 26064 StringPVar. With
    /// MaximumRange 5, a reading of 5 gives 26050 and a reading of 0 gives 26073. Event handlers
    /// cannot await, so the delivery task goes to ObserveExceptions.
    /// </summary>
    private void OnProximityChanged(object sender, float[] samples) {
        TaskExtensions2.ObserveExceptions(base.DeliverMessage(new PanelPVarUpdateEvent(DeviceId) {
            PanelId = ResourceStrings.Lookup(26044),
            PVarName = ResourceStrings.Lookup(26064),
            PVarValue = (samples[0] >= proximitySensor.Sensor.MaximumRange) ? ResourceStrings.Lookup(26050) : ResourceStrings.Lookup(26073)
        }), true);
    }

    /// <summary>
    /// The two entries become two separate boolean pvars, each true when non-zero. A sample {1, 0}
    /// sends true for 25898 and false for 25938. The two deliveries are started one after another
    /// and neither is awaited.
    /// </summary>
    private void OnAccelerationChanged(object sender, float[] samples) {
        TaskExtensions2.ObserveExceptions(base.DeliverMessage(new PanelPVarUpdateEvent(DeviceId) {
            PanelId = ResourceStrings.Lookup(25858),
            PVarName = ResourceStrings.Lookup(25898),
            PVarValue = samples[0] != 0f
        }), true);
        TaskExtensions2.ObserveExceptions(base.DeliverMessage(new PanelPVarUpdateEvent(DeviceId) {
            PanelId = ResourceStrings.Lookup(25858),
            PVarName = ResourceStrings.Lookup(25938),
            PVarValue = samples[1] != 0f
        }), true);
    }

    /// <summary>
    /// Each component is truncated toward zero by the int cast: 12.9 becomes 12 and -3.7 becomes
    /// -3. The keys match the Elements of the rotation ObjectPVar.
    /// </summary>
    private void OnRotationFiltered(object sender, float[] samples) {
        JObject rotation = new JObject {
            [ResourceStrings.Lookup(25875)] = (int)samples[0],
            [ResourceStrings.Lookup(25879)] = (int)samples[1],
            [ResourceStrings.Lookup(25881)] = (int)samples[2]
        };
        TaskExtensions2.ObserveExceptions(base.DeliverMessage(new PanelPVarUpdateEvent(DeviceId) {
            PanelId = ResourceStrings.Lookup(26104),
            PVarName = ResourceStrings.Lookup(26087),
            PVarValue = rotation
        }), true);
    }

    /// <summary>
    /// Only the first filtered value is sent, truncated to int: 359.6 becomes 359.
    /// </summary>
    private void OnOrientationFiltered(object sender, float[] samples) {
        TaskExtensions2.ObserveExceptions(base.DeliverMessage(new PanelPVarUpdateEvent(DeviceId) {
            PanelId = ResourceStrings.Lookup(26054),
            PVarName = ResourceStrings.Lookup(26096),
            PVarValue = (int)samples[0]
        }), true);
    }

    /// <summary>
    /// The accuracy value is cast to int for the read-only 25068 pvar. Nothing else in this class
    /// reads it.
    /// </summary>
    private void OnOrientationAccuracyChanged(object sender, AccuracyChangedEventArgs args) {
        TaskExtensions2.ObserveExceptions(base.DeliverMessage(new PanelPVarUpdateEvent(DeviceId) {
            PanelId = ResourceStrings.Lookup(26054),
            PVarName = ResourceStrings.Lookup(25068),
            PVarValue = (int)args.Accuracy
        }), true);
    }

    /// <summary>
    /// Answered from the static check, so it works before StartAsync and reports false on devices
    /// where the sensor was never created.
    /// </summary>
    private Task RefreshProximitySupported() {
        return SendValueAsync(ResourceStrings.Lookup(26044), ResourceStrings.Lookup(26026), () => SwitchSensor.IsEnabled(SensorType.Proximity));
    }

    private Task RefreshProximityEnabled() {
        return SendValidatedValueAsync(ResourceStrings.Lookup(26044), ResourceStrings.Lookup(20846), proximitySensor, GetProximityEnabled);
    }

    /// <summary>
    /// Dereferences proximitySensor without a check. It is reached only as the getValue of
    /// SendValidatedValueAsync, after the null guard.
    /// </summary>
    private JToken GetProximityEnabled() {
        return proximitySensor.Enabled;
    }

    private Task SetProximityEnabled(JToken value) {
        return ApplyValue(value, proximitySensor, ApplyProximityEnabled);
    }

    /// <summary>
    /// Newtonsoft's explicit bool conversion throws for tokens it cannot convert. Through
    /// ApplyValue, that exception reaches the caller of SetProximityEnabled.
    /// </summary>
    private void ApplyProximityEnabled(JToken value) {
        proximitySensor.Enabled = (bool)value;
    }

    private Task RefreshOrientationSupported() {
        // Like the proximity support refresh, this uses the static check, so it works whether or
        // not orientationListener exists.
        return SendValueAsync(ResourceStrings.Lookup(26054), ResourceStrings.Lookup(26026), () => SensorListener.IsSupported());
    }

    private Task RefreshOrientationEnabled() {
        return SendValidatedValueAsync(ResourceStrings.Lookup(26054), ResourceStrings.Lookup(20846), orientationListener, GetOrientationEnabled);
    }

    /// <summary>
    /// Reached only after SendValidatedValueAsync has confirmed orientationListener is not null.
    /// </summary>
    private JToken GetOrientationEnabled() {
        return orientationListener.Enabled;
    }

    private Task SetOrientationEnabled(JToken value) {
        return ApplyValue(value, orientationListener, ApplyOrientationEnabled);
    }

    private void ApplyOrientationEnabled(JToken value) {
        // Enabling is what lets readings flow again into OnOrientationSamples and on through the
        // filter.
        orientationListener.Enabled = (bool)value;
    }

    private Task RefreshOrientationTolerance() {
        return SendValidatedValueAsync(ResourceStrings.Lookup(26054), ResourceStrings.Lookup(26062), orientationFilter, GetOrientationTolerance);
    }

    /// <summary>
    /// The filter holds a float, but the pvar is an IntegerPVar, so the value is truncated: a
    /// tolerance of 10.7 is reported as 10.
    /// </summary>
    private JToken GetOrientationTolerance() {
        return (int)orientationFilter.Tolerance;
    }

    private Task SetOrientationTolerance(JToken value) {
        return ApplyValue(value, orientationFilter, ApplyOrientationTolerance);
    }

    /// <summary>
    /// Accepts any number the token converts to float, fractions included. The minimum of 2 appears
    /// only in the pvar description and is not checked here.
    /// </summary>
    private void ApplyOrientationTolerance(JToken value) {
        orientationFilter.Tolerance = (float)value;
    }

    private Task RefreshRotationSupported() {
        // The static check keeps this refresh working even when rotationListener was never
        // created.
        return SendValueAsync(ResourceStrings.Lookup(26104), ResourceStrings.Lookup(26026), () => RotationVectorListener.IsRotationVectorSupported());
    }

    private Task RefreshRotationEnabled() {
        return SendValidatedValueAsync(ResourceStrings.Lookup(26104), ResourceStrings.Lookup(20846), rotationListener, GetRotationEnabled);
    }

    /// <summary>
    /// Reached only behind the null guard in SendValidatedValueAsync.
    /// </summary>
    private JToken GetRotationEnabled() {
        return rotationListener.Enabled;
    }

    private Task SetRotationEnabled(JToken value) {
        return ApplyValue(value, rotationListener, ApplyRotationEnabled);
    }

    private void ApplyRotationEnabled(JToken value) {
        // Controls whether OnRotationSamples keeps receiving readings to push into rotationFilter.
        rotationListener.Enabled = (bool)value;
    }

    private Task RefreshRotationTolerance() {
        return SendValidatedValueAsync(ResourceStrings.Lookup(26104), ResourceStrings.Lookup(26062), rotationFilter, GetRotationTolerance);
    }

    private JToken GetRotationTolerance() {
        // Truncated to int for the IntegerPVar, as with the orientation tolerance.
        return (int)rotationFilter.Tolerance;
    }

    private Task SetRotationTolerance(JToken value) {
        return ApplyValue(value, rotationFilter, ApplyRotationTolerance);
    }

    private void ApplyRotationTolerance(JToken value) {
        // Stored as float without clamping; the declared minimum is not enforced here.
        rotationFilter.Tolerance = (float)value;
    }

    private Task RefreshAccelerationSupported() {
        // The static availability check keeps this refresh working before StartAsync.
        return SendValueAsync(ResourceStrings.Lookup(25858), ResourceStrings.Lookup(26026), () => LinearAccelerationSensor.IsAvailable());
    }

    private Task RefreshAccelerationEnabled() {
        return SendValidatedValueAsync(ResourceStrings.Lookup(25858), ResourceStrings.Lookup(20846), accelerationSensor, GetAccelerationEnabled);
    }

    private JToken GetAccelerationEnabled() {
        // Reached only after the null guard has checked accelerationSensor.
        return accelerationSensor.Enabled;
    }

    private Task SetAccelerationEnabled(JToken value) {
        return ApplyValue(value, accelerationSensor, ApplyAccelerationEnabled);
    }

    private void ApplyAccelerationEnabled(JToken value) {
        // While disabled, OnAccelerationChanged receives no readings, so the 25898 and 25938 pvars
        // keep their last pushed values.
        accelerationSensor.Enabled = (bool)value;
    }

    private Task RefreshAccelerationThreshold() {
        return SendValidatedValueAsync(ResourceStrings.Lookup(25858), ResourceStrings.Lookup(25860), accelerationSensor, GetAccelerationThreshold);
    }

    private JToken GetAccelerationThreshold() {
        // Sent as a float, with no truncation, because the pvar is a DoublePVar.
        return accelerationSensor.UpperThreshold;
    }

    private Task SetAccelerationThreshold(JToken value) {
        return ApplyValue(value, accelerationSensor, ApplyAccelerationThreshold);
    }

    private void ApplyAccelerationThreshold(JToken value) {
        // The value is converted to float, so a double from the token may lose precision.
        accelerationSensor.UpperThreshold = (float)value;
    }

    private Task RefreshAccelerationSecondThreshold() {
        return SendValidatedValueAsync(ResourceStrings.Lookup(25858), ResourceStrings.Lookup(25909), accelerationSensor, GetAccelerationSecondThreshold);
    }

    private JToken GetAccelerationSecondThreshold() {
        // Read from LowerThreshold, the property the second-threshold pvar maps to.
        return accelerationSensor.LowerThreshold;
    }

    private Task SetAccelerationSecondThreshold(JToken value) {
        return ApplyValue(value, accelerationSensor, ApplyAccelerationSecondThreshold);
    }

    private void ApplyAccelerationSecondThreshold(JToken value) {
        // Writes LowerThreshold independently of UpperThreshold. The two thresholds are not
        // compared against each other here.
        accelerationSensor.LowerThreshold = (float)value;
    }

    /// <summary>
    /// Subscribed only after orientationFilter was created, so the filter is set whenever this
    /// runs.
    /// </summary>
    private void OnOrientationSamples(object sender, float[] samples) {
        orientationFilter.PushSamples(samples);
    }

    /// <summary>
    /// As with orientation, rotationFilter exists before this handler is attached.
    /// </summary>
    private void OnRotationSamples(object sender, float[] samples) {
        rotationFilter.PushSamples(samples);
    }
}

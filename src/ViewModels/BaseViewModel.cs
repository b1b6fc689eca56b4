/*
 * Holds the state a realtime display binds to: application and brand labels, column widths and
 * alignment, connection and loading indicators, sensor readings with their progress-bar values, an
 * error list, a data log and one chart overlay list per sensor. Each public property reads a
 * private field and writes through SetProperty, which stores the value and raises PropertyChanged
 * only when it differs from the current one. The RPM setter also writes RPMFull, so one assignment
 * can raise two notifications. List properties notify only when a different list is assigned, not
 * when items are added to the current one.
 */
using MyApp.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Net.Sockets;

namespace MyApp.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private string applicationName = "ECU V1.0";
        private string brandName = "AltaRen";
        private int brandCode = 1;
        /// <summary>
        /// Layout widths start at fixed defaults and can be changed through their properties; a
        /// change reaches any bound view through PropertyChanged like every other property.
        /// </summary>
        private int nameColumnWidth = 115;
        private int valueColumnWidth = 50;
        private int sensorsFirstDescriptionColumnWidth = 110;
        private int sensorsSecondDescriptionColumnWidth = 110;
        private string valueColumnHorizontalTextAlignment = "Center";
        private int graphTuningModeIndex = 0;
        private bool showAllGraphLines = false;
        private int graphTuneOptionsSize = 175;
        private string deviceConnectionImage = "icon_unplugged.png";
        private string iconIndicator = "gif_connected.gif";
        private bool offlineMap = false;
        private bool showLoadingIndicator = false;
        private string loadingIndicatorMessage = "Loading please wait...";
        /// <summary>
        /// This field is public, so code that writes it directly changes the value without raising
        /// PropertyChanged; only assigning through ShowOptionsButtons notifies listeners.
        /// </summary>
        public bool showOptionsButtons = false;
        private bool logRealtimeData = false;
        /// <summary>
        /// SetProperty compares lists by reference, so adding entries to this list raises no
        /// notification; assigning a new list through LoggedData does.
        /// </summary>
        private List<DataLogEntry> loggedData = new List<DataLogEntry>();
        private int rpm = 0;
        /// <summary>
        /// Within this class rpmFull is written by its own property and by the RPM setter, which
        /// keeps it at one hundred times rpm.
        /// </summary>
        private int rpmFull = 0;
        private int tps = 0;
        /// <summary>
        /// The progress-bar fields are separate from their readings: nothing in this class computes
        /// them from TPS, MapSensor and the others, so callers must set both.
        /// </summary>
        private decimal tpsProgressBar = 0;
        private int tpsRaw = 0;
        private double mapSensor = 0;
        private decimal mapSensorProgressBar = 0;
        private int mapSensorRaw = 0;
        private int lambda = 0;
        private decimal lambdaProgressBar = 0;
        private double waterTemperature = 0;
        private double airTemperature = 0;
        private int pot = 0;
        private decimal potProgressBar = 0;
        private double batteryVolts = 0;
        private double injector = 0;
        private decimal injectorProgressBar = 0;
        private double altitude = 0;
        private double fuelPressure = 0;
        private int timing = 0;
        private double injectorDuty = 0;
        private decimal injectorDutyProgressBar = 0;
        /// <summary>
        /// The error list and every overlay list below start empty rather than null, so bindings
        /// can read them before any data arrives.
        /// </summary>
        private List<RealTimeError> realtimeErrorList = new List<RealTimeError>();
        private List<ChartDataPoint> rpmRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> tpsRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> mapRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> lambdaRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> waterTempRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> airTempRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> potRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> batteryRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> injectorRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> altitudeRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> fuelPressureRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> timingRealtimeOverlayList = new List<ChartDataPoint>();
        private List<ChartDataPoint> injectorDutyRealtimeOverlayList = new List<ChartDataPoint>();

        #region Properties

        /// <summary>
        /// The constructor does nothing; all starting state comes from the field initializers
        /// above.
        /// </summary>
        public BaseViewModel()
        {
        }

        public string ApplicationName
        {
            get => applicationName;
            set => SetProperty(ref applicationName, value);
        }

        public string BrandName
        {
            get => brandName;
            set => SetProperty(ref brandName, value);
        }

        public int BrandCode
        {
            get => brandCode;
            set => SetProperty(ref brandCode, value);
        }

        public int NameColumnWidth
        {
            get => nameColumnWidth;
            set => SetProperty(ref nameColumnWidth, value);
        }

        public int ValueColumnWidth
        {
            get => valueColumnWidth;
            set => SetProperty(ref valueColumnWidth, value);
        }

        public int SensorsFirstDescriptionColumnWidth
        {
            get => sensorsFirstDescriptionColumnWidth;
            set => SetProperty(ref sensorsFirstDescriptionColumnWidth, value);
        }

        public int SensorsSecondDescriptionColumnWidth
        {
            get => sensorsSecondDescriptionColumnWidth;
            set => SetProperty(ref sensorsSecondDescriptionColumnWidth, value);
        }

        public string ValueColumnHorizontalTextAlignment
        {
            get => valueColumnHorizontalTextAlignment;
            set => SetProperty(ref valueColumnHorizontalTextAlignment, value);
        }

        public int GraphTuneOptionsSize
        {
            get => graphTuneOptionsSize;
            set => SetProperty(ref graphTuneOptionsSize, value);
        }

        public string DeviceConnectionImage
        {
            get => deviceConnectionImage;
            set => SetProperty(ref deviceConnectionImage, value);
        }

        public string IconIndicator
        {
            get => iconIndicator;
            set => SetProperty(ref iconIndicator, value);
        }

        public int GraphTuningModeIndex
        {
            get => graphTuningModeIndex;
            set => SetProperty(ref graphTuningModeIndex, value);
        }

        public bool ShowAllGraphLines
        {
            get => showAllGraphLines;
            set => SetProperty(ref showAllGraphLines, value);
        }

        public bool OfflineMap
        {
            get => offlineMap;
            set => SetProperty(ref offlineMap, value);
        }

        public bool ShowLoadingIndicator
        {
            get => showLoadingIndicator;
            set => SetProperty(ref showLoadingIndicator, value);
        }

        public bool ShowOptionsButtons
        {
            get => showOptionsButtons;
            set => SetProperty(ref showOptionsButtons, value);
        }

        public string LoadingIndicatorMessage
        {
            get => loadingIndicatorMessage;
            set => SetProperty(ref loadingIndicatorMessage, value);
        }

        public bool LogRealtimeData
        {
            get => logRealtimeData;
            set => SetProperty(ref logRealtimeData, value);
        }

        /// <summary>
        /// Replacing the list raises PropertyChanged for LoggedData; changing its contents in place
        /// does not.
        /// </summary>
        public List<DataLogEntry> LoggedData
        {
            get => loggedData;
            set => SetProperty(ref loggedData, value);
        }

        public int RPM
        {
            get => rpm;
            // RPMFull is assigned even when SetProperty returns false. In that case RPMFull
            // usually already equals rpm * 100 and raises nothing, but if RPMFull was set
            // directly, repeating the same RPM value brings it back in line. Example: setting RPM
            // to 42 stores 42, raises "RPM", then stores 4200 and raises "RPMFull", in that order.
            // The product is an int, so RPM values above 21474836 exceed the int range.
            set { SetProperty(ref rpm, value); RPMFull = rpm * 100; }
        }

        /// <summary>
        /// RPMFull can also be set on its own. The next change to RPM overwrites it.
        /// </summary>
        public int RPMFull
        {
            get => rpmFull;
            set => SetProperty(ref rpmFull, value);
        }

        /// <summary>
        /// Like the other readings, the stored value is whatever the caller assigns. This class
        /// applies no scaling or range check to it.
        /// </summary>
        public int TPS
        {
            get => tps;
            set => SetProperty(ref tps, value);
        }

        public decimal TPSProgressBar
        {
            get => tpsProgressBar;
            set => SetProperty(ref tpsProgressBar, value);
        }

        public int TPSRaw
        {
            get => tpsRaw;
            set => SetProperty(ref tpsRaw, value);
        }

        public double MapSensor
        {
            get => mapSensor;
            set => SetProperty(ref mapSensor, value);
        }

        public decimal MapSensorProgressBar
        {
            get => mapSensorProgressBar;
            set => SetProperty(ref mapSensorProgressBar, value);
        }

        public int MapSensorRaw
        {
            get => mapSensorRaw;
            set => SetProperty(ref mapSensorRaw, value);
        }

        public int Lambda
        {
            get => lambda;
            set => SetProperty(ref lambda, value);
        }

        public decimal LambdaProgressBar
        {
            get => lambdaProgressBar;
            set => SetProperty(ref lambdaProgressBar, value);
        }

        public double WaterTemperature
        {
            get => waterTemperature;
            set => SetProperty(ref waterTemperature, value);
        }

        public double AirTemperature
        {
            get => airTemperature;
            set => SetProperty(ref airTemperature, value);
        }

        public int POT
        {
            get => pot;
            set => SetProperty(ref pot, value);
        }

        public decimal POTProgressBar
        {
            get => potProgressBar;
            set => SetProperty(ref potProgressBar, value);
        }

        public double BatteryVolts
        {
            get => batteryVolts;
            set => SetProperty(ref batteryVolts, value);
        }

        public double Injector
        {
            get => injector;
            set => SetProperty(ref injector, value);
        }

        public decimal InjectorProgressBar
        {
            get => injectorProgressBar;
            set => SetProperty(ref injectorProgressBar, value);
        }

        public double Altitude
        {
            get => altitude;
            set => SetProperty(ref altitude, value);
        }

        public double FuelPressure
        {
            get => fuelPressure;
            set => SetProperty(ref fuelPressure, value);
        }

        public int Timing
        {
            get => timing;
            set => SetProperty(ref timing, value);
        }

        public double InjectorDuty
        {
            get => injectorDuty;
            set => SetProperty(ref injectorDuty, value);
        }

        public decimal InjectorDutyProgressBar
        {
            get => injectorDutyProgressBar;
            set => SetProperty(ref injectorDutyProgressBar, value);
        }

        /// <summary>
        /// Only assigning a new list raises a notification for RealtimeErrorList; clearing or
        /// filling the existing one does not.
        /// </summary>
        public List<RealTimeError> RealtimeErrorList
        {
            get => realtimeErrorList;
            set => SetProperty(ref realtimeErrorList, value);
        }

        /// <summary>
        /// Each overlay property follows the same rule as the other lists. A chart bound to it is
        /// told to refresh only when a new list instance is assigned.
        /// </summary>
        public List<ChartDataPoint> RPMRealtimeOverlayList
        {
            get => rpmRealtimeOverlayList;
            set => SetProperty(ref rpmRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> TPSRealtimeOverlayList
        {
            get => tpsRealtimeOverlayList;
            set => SetProperty(ref tpsRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> MAPRealtimeOverlayList
        {
            get => mapRealtimeOverlayList;
            set => SetProperty(ref mapRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> LambdaRealtimeOverlayList
        {
            get => lambdaRealtimeOverlayList;
            set => SetProperty(ref lambdaRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> WaterTempRealtimeOverlayList
        {
            get => waterTempRealtimeOverlayList;
            set => SetProperty(ref waterTempRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> AirTempRealtimeOverlayList
        {
            get => airTempRealtimeOverlayList;
            set => SetProperty(ref airTempRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> POTRealtimeOverlayList
        {
            get => potRealtimeOverlayList;
            set => SetProperty(ref potRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> BatteryRealtimeOverlayList
        {
            get => batteryRealtimeOverlayList;
            set => SetProperty(ref batteryRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> InjectorRealtimeOverlayList
        {
            get => injectorRealtimeOverlayList;
            set => SetProperty(ref injectorRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> AltitudeRealtimeOverlayList
        {
            get => altitudeRealtimeOverlayList;
            set => SetProperty(ref altitudeRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> FuelPressureRealtimeOverlayList
        {
            get => fuelPressureRealtimeOverlayList;
            set => SetProperty(ref fuelPressureRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> TimingRealtimeOverlayList
        {
            get => timingRealtimeOverlayList;
            set => SetProperty(ref timingRealtimeOverlayList, value);
        }

        public List<ChartDataPoint> InjectorDutyRealtimeOverlayList
        {
            get => injectorDutyRealtimeOverlayList;
            set => SetProperty(ref injectorDutyRealtimeOverlayList, value);
        }
        #endregion
        #region Raising INotifyPropertyChanged

        /// <summary>
        /// Every property setter funnels through this method. The return value tells the caller
        /// whether anything changed, and onChanged lets a caller run extra work after the store but
        /// before listeners are told. None of the setters in this class pass onChanged.
        /// CallerMemberName fills propertyName with the calling property's name, for example "TPS"
        /// when called from the TPS setter.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            Action onChanged = null)
        {
            // EqualityComparer<T>.Default compares ints, doubles, decimals and bools by value,
            // strings by content and lists by reference. Two nulls count as equal, so assigning
            // null to a null list raises nothing. For doubles, NaN equals NaN here, so assigning
            // NaN twice notifies only once.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            // The field is written before onChanged and the event run, so both see the new value
            // when they read the property.
            backingStore = value;
            onChanged?.Invoke();
            // Notification comes last, after any onChanged work, so listeners see the finished
            // state.
            OnPropertyChanged(propertyName);
            // True means the value was stored and PropertyChanged was raised.
            return true;
        }

        #endregion
        #region INotifyPropertyChanged

        /// <summary>
        /// Raised once per actual change, with the name of the property that changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the delegate to a local before the null check means a handler that unsubscribes
        /// between the check and the call cannot leave the invoke working on null. With no
        /// subscribers the method returns without allocating event args.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var changed = PropertyChanged;
            if (changed == null)
                return;

            // Handlers run synchronously on the thread that assigned the property, so any
            // thread-affinity needs of bound views fall on the code that sets these properties.
            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

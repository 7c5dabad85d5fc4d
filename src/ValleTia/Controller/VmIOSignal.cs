namespace ValleTia.Controller
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Threading.Tasks;
    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Diagnostics;
    using ABB.Robotics.RobotStudio.Stations;
    using ABB.Robotics.RobotStudio.Stations.Forms;
    using RobotStudio.API.Internal;
    using RobotStudio.Services.Controller;
    using RobotStudio.Services.RobApi;
    using RobotStudio.Services.RobApi.Retained;
    using RobotStudio.UI.Controller;

    /// <summary>
    /// Class used to wrap a signal of a controller.
    /// </summary>
    public class VmIOSignal : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the cached text shown in the grid; comparing new text against it decides whether
        /// PropertyChanged is raised.
        /// </summary>
        string _value;

        /// <summary>
        /// The signal's configuration; null when the controller has none for it.
        /// </summary>
        readonly RobRetainedIOSignal _config;

        uint _subscription;

        /// <summary>
        /// Initializes a new instance of the <see cref="VmIOSignal"/> class.
        /// </summary>
        /// <param name="connection">Connection of the controller.</param>
        /// <param name="signal">Signal to use.</param>
        /// <param name="config">Configuration of the signal.</param>
        /// <param name="value">Text shown until the signal is subscribed.</param>
        public VmIOSignal(RobControllerConnection connection, RobIOSignalObject signal, RobRetainedIOSignal config, string value)
        {
            this.Connection = connection;
            this.SignalObject = signal;
            this._config = config;
            this._value = value;
        }

        /// <summary>
        /// Gets the connection of the controller.
        /// </summary>
        public RobControllerConnection Connection { get; private set; }

        /// <summary>
        /// Gets the signal object.
        /// </summary>
        public RobIOSignalObject SignalObject { get; private set; }

        /// <summary>
        /// Gets the signal name.
        /// </summary>
        public string Name => this.SignalObject.Name;

        /// <summary>
        /// Gets the configured signal type as string.
        /// </summary>
        public string Type
        {
            get
            {
                // A signal without configuration, and the types the filters do not name, give an
                // empty string.
                switch (this._config?.Type)
                {
                    case RobIOSignalType.DI:
                        return "DI";
                    case RobIOSignalType.DO:
                        return "DO";
                    case RobIOSignalType.AI:
                        return "AI";
                    case RobIOSignalType.AO:
                        return "AO";
                    case RobIOSignalType.GI:
                        return "GI";
                    case RobIOSignalType.GO:
                        return "GO";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Gets the I/O unit the signal is configured on.
        /// </summary>
        public string Unit => this._config?.Unit;

        /// <summary>
        /// Gets or sets current value.
        /// </summary>
        public string Value
        {
            get
            {
                return this._value;
            }

            set
            {
                // Grid text is read with the invariant culture. Text that is no value of the
                // signal's kind, or a failed write, announces the cached text again so the cell
                // shows the last known value.
                RobIOSignalValue newValue = this.ParseValue(value);
                if (newValue == null)
                {
                    this.SetValueInternal(this._value, true);
                    return;
                }

                this.WriteValue(newValue);
            }
        }

        /// <summary>
        /// Gets a value indicating whether currently subscribed.
        /// </summary>
        public bool IsSubscribed { get; private set; }

        /// <summary>
        /// PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        internal async Task Subscribe(bool subscribe)
        {
            // A repeated call with the same state does nothing, so the signal is never subscribed
            // twice.
            if (subscribe == this.IsSubscribed)
            {
                return;
            }

            this.IsSubscribed = subscribe;
            if (subscribe)
            {
                this._subscription = await this.Connection.IO.SubscribeOnIOSignal(this.Name, false, this.OnIOSignalChanged);
                // The value is read here because changes made while unsubscribed were not tracked.
                RobIOSignalProperties properties = await this.Connection.IO.GetIOSignalProperties(this.Name);
                this.SignalObject.LogicalValue = properties.LogicalValue;
                this.SetValueInternal(this.ValueText(properties.LogicalValue), false);
            }
            else
            {
                await this.Connection.TryUnsubscribe(new[] { this._subscription });
            }
        }

        private void OnIOSignalChanged(string signal, RobIOSignalValue value, RobIOSignalLogicalState state)
        {
            this.SignalObject.LogicalValue = value;
            this.SetValueInternal(this.ValueText(value), false);
        }

        /// <summary>
        /// A simulated write is asked for DI signals of controllers at version 5.13.0 or later, as
        /// a double click in the grid does.
        /// </summary>
        private async void WriteValue(RobIOSignalValue newValue)
        {
            try
            {
                bool allowSimulation = this.Connection.CheckVersion(5, 13, 0) && this.Type == "DI";
                await this.Connection.IO.WriteIOSignal(this.Name, RobIOSignalWriteMode.LogicalValue, newValue, new RobIOSignalWriteArguments(), allowSimulation, false);
                this.SignalObject.LogicalValue = newValue;
                this.SetValueInternal(this.ValueText(newValue), false);
            }
            catch (Exception ex)
            {
                this.SetValueInternal(this._value, true);
                ApplicationLogger.LogException(ex, false);
            }
        }

        /// <summary>
        /// Analog signals take a decimal number, the others a whole number that is not negative.
        /// Returns null for any other text.
        /// </summary>
        private RobIOSignalValue ParseValue(string text)
        {
            if (this.Type == "AI" || this.Type == "AO")
            {
                double analog;
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out analog))
                {
                    return null;
                }

                return new RobIOSignalValue() { AnalogValue = (float)analog, IsDigital = false };
            }

            uint digital;
            if (!uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out digital))
            {
                return null;
            }

            return new RobIOSignalValue() { DigitalValue = digital, IsDigital = true };
        }

        private string ValueText(RobIOSignalValue value)
        {
            return value.IsDigital ? value.DigitalValue.ToString(CultureInfo.InvariantCulture) : value.AnalogValue.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Set value without propagating back to controller - used when updating from event or
        /// similar.
        /// </summary>
        /// <param name="value">Value to set.</param>
        /// <param name="alwaysNotify">Always notify.</param>
        public void SetValueInternal(string value, bool alwaysNotify = false)
        {
            if (value != this._value)
            {
                this._value = value;
                alwaysNotify = true;
            }

            if (alwaysNotify && this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Value"));
            }
        }
    }
}

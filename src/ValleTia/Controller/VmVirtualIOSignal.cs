namespace ValleTia.Controller
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using ABB.Robotics.RobotStudio;
    using ABB.Robotics.RobotStudio.Stations;
    using RobotStudio.Services.RobApi;

    /// <summary>
    /// Class used to wrap a VirtualSignal General or Specific.
    /// </summary>
    public class VmVirtualIOSignal : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the cached text shown in the grid; comparing new text against it decides whether
        /// PropertyChanged is raised.
        /// </summary>
        string _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="VmVirtualIOSignal"/> class.
        /// </summary>
        /// <param name="signal">Signal to use.</param>
        public VmVirtualIOSignal(IOSignal signal)
        {
            this.SignalObject = signal;
            // This is a snapshot; the value is kept current only while subscribed.
            this._value = signal.Value.ToString();
        }

        /// <summary>
        /// Gets the IOSignal object.
        /// </summary>
        public IOSignal SignalObject { get; private set; }

        /// <summary>
        /// Gets the signal name.
        /// </summary>
        public string Name => this.SignalObject.Name;

        /// <summary>
        /// Gets the signal IOSignalType as string.
        /// </summary>
        public string Type
        {
            get
            {
                // Other signal types give an empty string, so they match none of the type filters
                // and cannot be toggled.
                switch (this.SignalObject.SignalType)
                {
                    case IOSignalType.DigitalInput:
                       return "DI";
                    case IOSignalType.DigitalOutput:
                       return "DO";
                    case IOSignalType.AnalogInput:
                       return "AI";
                    case IOSignalType.AnalogOutput:
                       return "AO";
                    case IOSignalType.GroupInput:
                       return "GI";
                    case IOSignalType.GroupOutput:
                       return "GO";
                    default: return "";
                }
            }
        }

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
                // Grid text is converted with the invariant culture to the signal's value type. If
                // it cannot be set, the cached text is announced again so the cell shows the last
                // known value.
                object newValue;
                try
                {
                    newValue = Convert.ChangeType(value, this.SignalObject.GetValueType(), System.Globalization.CultureInfo.InvariantCulture)
                        ?? Convert.ChangeType(this.Value, this.SignalObject.GetValueType());
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                {
                    newValue = null;
                }

                if (newValue == null || !this.SignalObject.TrySetValue(newValue).Success)
                {
                    this.SetValueInternal(this._value, true);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether currently subscribed.
        /// </summary>
        public bool IsSubscribed { get; set; }

        /// <summary>
        /// PropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        internal bool Subscribe(bool subscribe)
        {
            // A repeated call with the same state does nothing, so the handler is never attached
            // twice.
            if (subscribe == this.IsSubscribed)
            {
                return true;
            }
            else
            {
                // Change events come from the parent signal set, not from the signal. A signal
                // without such a parent cannot subscribe and returns false.
                IHasIOSignals ioSet = this.SignalObject.Parent as IHasIOSignals;
                if (ioSet == null)
                {
                    return false;
                }
                
                if (subscribe)
                {
                    ioSet.IOSignalValueChanged += this.sc_IOSignalValueChanged;
                    // The value is refreshed here because changes made while unsubscribed were not
                    // tracked.
                    this.SetValueInternal(this.SignalObject.Value.ToString(), false);
                }
                else
                {
                    ioSet.IOSignalValueChanged -= this.sc_IOSignalValueChanged;
                }

                this.IsSubscribed = subscribe;
                return true;
            }
        }

        private void sc_IOSignalValueChanged(object sender, IOSignalChangedEventArgs e)
        {
            // The parent raises this event for all its signals; only this signal's changes are
            // taken.
            if (e.Signal == this.SignalObject)
            {
                this.SetValueInternal(e.Signal.Value.ToString(), false);
            }
        }

        /// <summary>
        /// Set value without propagating back to system - used when updating from event or similar.
        /// </summary>
        /// <param name="value">Value to set.</param>
        /// <param name="alwaysNotify">Always notify.</param>
        public void SetValueInternal(string value, bool alwaysNotify = false)
        {
            // Listeners are notified when the text changed or alwaysNotify is set; the latter lets
            // a rejected edit push the old text back into the cell.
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

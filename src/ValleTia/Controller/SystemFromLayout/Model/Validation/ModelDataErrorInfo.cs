/*
 * Keeps validation messages per model property in the shape of INotifyDataErrorInfo. AddError and
 * RemoveError change one property's list and raise ErrorsChanged for that property. ClearErrors
 * empties everything and raises the event once for each property that had messages. Warnings sit
 * in the same lists and are flagged in a separate set, so GetErrors and the named properties show
 * them, but HasErrors ignores them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ValleTia.Controller.SystemFromLayout.Model.Validation
{
    /// <summary>
    /// The errors and warnings that the validators report, by model property. Warnings are listed
    /// with the errors but do not count for HasErrors.
    /// </summary>
    public class ModelDataErrorInfo : IModelDataErrorInfo
    {
        /// <summary>
        /// A property has a key only while its list holds at least one message, and a message
        /// appears at most once per property.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
        /// <summary>
        /// Each entry joins the property name and the message with a newline, so the same text can
        /// be a warning on one property and an error on another.
        /// </summary>
        private readonly HashSet<string> _warnings = new HashSet<string>();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IReadOnlyList<string> SystemName => Get(nameof(SystemName));
        public IReadOnlyList<string> SystemParentPath => Get(nameof(SystemParentPath));
        public IReadOnlyList<string> RobotWareVersion => Get(nameof(RobotWareVersion));
        public IReadOnlyList<string> Mechanisms => Get(nameof(Mechanisms));
        public IReadOnlyList<string> Tasks => Get(nameof(Tasks));

        /// <summary>
        /// For example, a lone warning on Tasks gives false, and adding any plain error makes it
        /// true.
        /// </summary>
        public bool HasErrors => _errors.Any(e => e.Value.Any(msg => !_warnings.Contains(e.Key + "\n" + msg)));

        public IEnumerable GetErrors(string propertyName) => Get(propertyName ?? string.Empty);

        public void AddError(string propertyName, string error, bool isWarning = false)
        {
            if (!_errors.TryGetValue(propertyName, out var list))
            {
                _errors[propertyName] = list = new List<string>();
            }
            // A repeated message is ignored along with its flag, so a message first added as a
            // warning stays a warning and no event is raised.
            if (list.Contains(error))
            {
                return;
            }
            list.Add(error);
            if (isWarning)
            {
                _warnings.Add(propertyName + "\n" + error);
            }
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public void RemoveError(string propertyName, string error)
        {
            if (_errors.TryGetValue(propertyName, out var list) && list.Remove(error))
            {
                _warnings.Remove(propertyName + "\n" + error);
                if (list.Count == 0)
                {
                    _errors.Remove(propertyName);
                }
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Empties every list and tells each property that had entries.
        /// </summary>
        public void ClearErrors()
        {
            // The keys are copied before Clear so the events can still name them, and the events
            // fire after clearing so handlers see empty lists.
            var properties = _errors.Keys.ToList();
            _errors.Clear();
            _warnings.Clear();
            foreach (var property in properties)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(property));
            }
        }

        private IReadOnlyList<string> Get(string propertyName)
        {
            return _errors.TryGetValue(propertyName, out var list) ? list.ToList() : new List<string>();
        }
    }
}

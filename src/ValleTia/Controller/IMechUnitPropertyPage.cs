using System;
using System.Threading.Tasks;
using System.Windows;

namespace ValleTia.Controller
{
    /// <summary>
    /// Interface for implementing property pages for mechanical unit properties. 
    /// </summary>
    internal interface IMechUnitPropertyPage
    {
        /// <summary>
        /// Gets the name of the tab listfield.
        /// </summary>
        /// <value>
        /// The name of the tab.
        /// </value>
        string DisplayName { get; }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        void Reset();

        /// <summary>
        /// Indicates if a restart is required even if the Apply succeeded.
        /// </summary>
        /// <returns>True if a restart is needed.</returns>
        bool RestartRequired();

        /// <summary>
        /// Applies this instance.
        /// </summary>
        /// <returns>True on success.</returns>
        Task<bool> ApplyAsync();

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        bool IsValid { get; }

        /// <summary>
        /// Occurs when the content has changed, for instance, has new selection, or new mechanical unit active.
        /// </summary>
        event EventHandler ContentChanged;
    }
}

namespace ValleTia.Controller
{
  using Interop.LgVCHelper;

  /// <summary>
  /// Event handler delegate when a controller is added to the VCManager
  /// </summary>
  public delegate void ControllerAddedToManagerEventHandler(string systemPath);

  /// <summary>
  /// Event handler delegate when the controller execution has changed.
  /// </summary>
  public delegate void ControllerExecutionChangedEventHandler(string systemPath, LgVCExecutionState executionState);

  /// <summary>
	/// Event handler delegate when the controller mode has changed.
	/// </summary>
	public delegate void ControllerModeChangeEventHandler(string systemPath, LgVCMode vcMode);

  /// <summary>
  /// Event handler delegate when a controller is removed from the VCManager
  /// </summary>
  public delegate void ControllerRemovedFromManagerEventHandler(string systemPath);

  /// <summary>
	/// Event handler delegate when the controller background state has changed.
	/// </summary>
	public delegate void ControllerStateChangeEventHandler(string systemPath, LgVCState state);

  /// <summary>
  /// Event handler delegate for changed controller tool data in background.
  /// </summary>
  public delegate void ControllerToolDataChangedEventHandler(string systemPath, string mechUnit, string tooldata);

  /// <summary>
  /// Event handler delegate for changed controller work object in background.
  /// </summary>
  public delegate void ControllerWorkObjectChangedEventHandler(string systemPath, string mechUnit, string wobj);

  /// <summary>
  /// Event handler delegate for when a EAX helper's actuator unit has
  /// changed.
  /// </summary>
  public delegate void EaxHelperActUnitChangedEventHandler();

  /// <summary>
  /// Event handler delegate when the library thread has search results ready.
  /// </summary>
  public delegate void LibrarySearchReadyEventHandler(string systemId);

  /// <summary>
	/// Various multimove options available.
	/// </summary>
	public enum MultiMoveOption
	{
		/// <summary>
		/// No multimove.
		/// </summary>
		None = 0,
		/// <summary>
		/// Robots move together in coordinated motion.
		/// </summary>
		Coordinated = 1,
		/// <summary>
		/// Robots run their motion independently.
		/// </summary>
		Independent = 2,
	}
}

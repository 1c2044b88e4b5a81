/// <summary>
/// An enumeration for defining the persisted state of the Unibill system.
/// </summary>
public enum UnibillState {
	/// <summary>
	/// The initialisation of the Unibill state machine was successful.
	/// </summary>
    SUCCESS,
	/// <summary>
	/// The initialisation of the Unibill state machine was successful, but with errors. You may still make purchases.
	/// </summary>
	SUCCESS_WITH_ERRORS,
	/// <summary>
	/// The initialisation of the Unibill state machine failed critically, no operations are available.
	/// </summary>
	CRITICAL_ERROR
};

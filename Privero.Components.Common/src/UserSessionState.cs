namespace Privero.Components.Common
{
	/// <summary>
	/// Session state of a tracked user.
	/// </summary>
	public enum UserSessionState{
		Sleep, // not in session
		Active, // moving hand
		Silent, // hand is not moving or user's vielbility is low
		NonActive, // no active user
		Lost, // active user's hand is out of the active range
		Detected // a user is seen but has not started a session
	}
}

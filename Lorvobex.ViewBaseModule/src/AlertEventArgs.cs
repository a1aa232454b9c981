/*
 * Event arguments carrying a single IsError flag, fixed at construction.
 */
namespace Lorvobex.ViewBaseModule
{
	public class AlertEventArgs : System.EventArgs
    {
        public AlertEventArgs(bool isError) => IsError = isError;
        public bool IsError { get; }
	}
}

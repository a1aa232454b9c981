/*
 * Carries the yes-or-no answer from a confirmation popup to subscribers.
 */
using System;

namespace QuabeDex.Modules.Popup
{
	public class ConfirmationEventArgs:EventArgs
	{
		public bool IsYes { get; }
		public ConfirmationEventArgs(bool isYes)
		{
			IsYes = isYes;
		}
	}
}

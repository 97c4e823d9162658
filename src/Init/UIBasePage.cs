/*
 * Base page that gives each derived page a turnstile animation when it is navigated to or away
 * from, in both the forward and backward directions. The constructor attaches the transitions, so
 * a derived page gets them just by inheriting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Wellevio
{
	public class UIBasePage : PhoneApplicationPage
	{
		public UIBasePage()
		{
			this.AddPageSwitchAnimation();
		}

		/// <summary>
		/// Builds one in-transition and one out-transition, each with a forward and a backward
		/// turnstile mode, and registers both on this page through TransitionService.
		/// </summary>
		private void AddPageSwitchAnimation()
		{
			NavigationInTransition navigationInTransition = new NavigationInTransition();
			TurnstileTransition forwardIn = new TurnstileTransition();
			forwardIn.Mode = TurnstileTransitionMode.ForwardIn;
			navigationInTransition.Forward = forwardIn;
			TurnstileTransition backwardIn = new TurnstileTransition();
			backwardIn.Mode = TurnstileTransitionMode.BackwardIn;
			navigationInTransition.Backward = backwardIn;
			TransitionService.SetNavigationInTransition(this, navigationInTransition);
			NavigationOutTransition navigationOutTransition = new NavigationOutTransition();
			TurnstileTransition forwardOut = new TurnstileTransition();
			forwardOut.Mode = TurnstileTransitionMode.ForwardOut;
			navigationOutTransition.Forward = forwardOut;
			TurnstileTransition backwardOut = new TurnstileTransition();
			backwardOut.Mode = TurnstileTransitionMode.BackwardOut;
			navigationOutTransition.Backward = backwardOut;
			TransitionService.SetNavigationOutTransition(this, navigationOutTransition);
		}
	}
}

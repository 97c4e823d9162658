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

		private void AddPageSwitchAnimation()
		{
			NavigationInTransition navigationInTransition = new NavigationInTransition();
			if (navigationInTransition != null)
			{
				TurnstileTransition turnstileTransition = new TurnstileTransition();
				if (turnstileTransition != null)
				{
					turnstileTransition.Mode = TurnstileTransitionMode.ForwardIn;
				}
				if (turnstileTransition != null)
				{
					navigationInTransition.Forward = turnstileTransition;
				}
				TurnstileTransition turnstileTransition2 = new TurnstileTransition();
				if (turnstileTransition2 != null)
				{
					turnstileTransition2.Mode = TurnstileTransitionMode.BackwardIn;
				}
				if (turnstileTransition2 != null)
				{
					navigationInTransition.Backward = turnstileTransition2;
				}
				TransitionService.SetNavigationInTransition(this, navigationInTransition);
			}
			NavigationOutTransition navigationOutTransition = new NavigationOutTransition();
			if (navigationOutTransition != null)
			{
				TurnstileTransition turnstileTransition3 = new TurnstileTransition();
				if (turnstileTransition3 != null)
				{
					turnstileTransition3.Mode = TurnstileTransitionMode.ForwardOut;
				}
				if (turnstileTransition3 != null)
				{
					navigationOutTransition.Forward = turnstileTransition3;
				}
				TurnstileTransition turnstileTransition4 = new TurnstileTransition();
				if (turnstileTransition4 != null)
				{
					turnstileTransition4.Mode = TurnstileTransitionMode.BackwardOut;
				}
				if (turnstileTransition4 != null)
				{
					navigationOutTransition.Backward = turnstileTransition4;
				}
				TransitionService.SetNavigationOutTransition(this, navigationOutTransition);
			}
		}
	}
}

/*
 * Declares the calls a splash screen takes to show status text, opacity, visibility and progress.
 */
namespace PeldaRix
{
	internal interface FX64ISplashInterface
	{
		void SetStatusInfo(string NewStatusInfo);

		void SetOpacityValue(double NewOpacityValue);

		void SetFormVisibility(bool FormVisible);

		void SetProgressValue(int NewProgressValue);
	}
}

using MonoMac.Foundation;

namespace Telbemex
{
	[Register ("MainWindow")]
	partial class MainWindow
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}

// Stand-in for ToolboxFX's "please wait" window.
namespace HPLaserJet
{
	public class DfAPleaseWait : System.Windows.Forms.Form
	{
	}
}

using System;
using System.Windows.Forms;

namespace JalvoVo
{
	// Token: 0x020000E2 RID: 226
	public class BalloonEventArgs : EventArgs
	{
		public string Message;

		public ToolTipIcon Icon;

		// Token: 0x060006B3 RID: 1715 RVA: 0x00019D1B File Offset: 0x00017F1B
		public BalloonEventArgs()
		{
			// Message starts empty rather than null; Icon stays ToolTipIcon.None.
			Message = string.Empty;
		}
	}
}

using System.Windows.Forms;

namespace galneTra
{
	/// <summary>
	/// A Form that records why it closed, so the caller can read the code after ShowDialog returns.
	/// </summary>
	public class FormWithReturnCode : Form
	{
		private eFormRetCode formBase_ReturnCode;

		/// <summary>
		/// Every screen fills the display from its top-left corner, as on the device.
		/// </summary>
		public FormWithReturnCode()
		{
			StartPosition = FormStartPosition.Manual;
			Location = new System.Drawing.Point(0, 0);
		}

		public eFormRetCode getRetCode()
		{
			return formBase_ReturnCode;
		}

		/// <summary>
		/// The code is stored before Close, so it is already set once ShowDialog returns.
		/// </summary>
		public void closeWithRetCode(eFormRetCode c)
		{
			formBase_ReturnCode = c;
			this.Close();
		}
	}
}

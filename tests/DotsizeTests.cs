/*
 * Opens the Dotsize form and expects exactly one message with both screen dpi values.
 */
using Xunit;

namespace Tests
{
	public class DotsizeTests
	{
		[Fact]
		public void ShowsTheScreenDpi()
		{
			Ui.AnswerMessages();
			using (var f = new Dotsize.Form1())
			{
				f.Show();
				Ui.Pump();
			}
			Assert.Matches(@"^dpix=\d+\.\d\d dpiy=\d+\.\d\d$", Assert.Single(Ui.Messages));
		}
	}
}

namespace SolveTo.Utils
{
	/// <summary>
	/// Platform helper of the web players. It keeps what the page sends back to the browser query
	/// (StartBrowserQueryInternal): the page address and the browser's user agent, which the login
	/// posts. The user agent stays null until the page has answered, so the login waits for it.
	/// </summary>
	public class WebPlayerHelper : PlatformHelper
	{
		private string pageAddress;
		private string userAgent;

		public void SetPageAddress(string pageAddress) {
			this.pageAddress = pageAddress;
		}

		public void SetUserAgent(string userAgent) {
			this.userAgent = userAgent;
		}

		public override string GetPageAddress() {
			return pageAddress;
		}

		public override string GetUserAgent() {
			return userAgent;
		}
	}
}

/*
 * Declares an abstract request type deriving from IA5Request, constructible only by subclasses
 * through its protected constructor.
 */
using System.Windows.Forms;
using WelsaRex;
using A5INETServerIntegration;
using System.Security.Cryptography;

namespace A5XbasicAppServer {
	#region A5Request
	public abstract class IA5XbasicLegacyRequest : IA5Request {
		protected IA5XbasicLegacyRequest() {
		}
	}
	#endregion A5Request
}

using System.Resources;
namespace A5INETServerIntegration
{
	public partial class ServerSettings
	{
	}
}

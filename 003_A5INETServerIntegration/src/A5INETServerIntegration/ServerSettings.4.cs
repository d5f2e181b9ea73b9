using System.Resources;
using A5DotNet;
namespace A5INETServerIntegration
{
	public partial class ServerSettings
	{
	}
}

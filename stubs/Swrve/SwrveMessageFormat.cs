// Stand-in for the Swrve SDK's in-app message types (Swrve.Messaging).
using System.Collections.Generic;

namespace Swrve.Messaging
{
	public class SwrveButton
	{
		public string Action;
	}

	public class SwrveMessageFormat
	{
		public List<SwrveButton> Buttons = new List<SwrveButton>();
	}
}

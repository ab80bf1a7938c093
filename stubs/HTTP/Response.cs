// Stand-in for UnityHTTP's HTTP.Response: the status and body of a finished request.
using System.Text;

namespace HTTP
{
	public class Response
	{
		public int status;
		public byte[] bytes;

		public Response(int status, byte[] bytes)
		{
			this.status = status;
			this.bytes = bytes;
		}

		public string Text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}
	}
}
